namespace Dallanix.Elasticsearch
{
    public class DocumentESModel
    {
    }
}

namespace Dallanix.Elasticsearch
{
    public class ContactESModel
    {
    }
}

namespace Dallanix.Elasticsearch.Models
{
    public class MediaESModel
    {
    }
}

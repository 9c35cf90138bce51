namespace Dallanix.Elasticsearch.Models
{
    public class ProductESModel
    {
    }
}

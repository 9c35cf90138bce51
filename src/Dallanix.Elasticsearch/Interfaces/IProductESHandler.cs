namespace Dallanix.Elasticsearch.Interfaces
{
    public interface IProductESHandler<T>
    {
    }
}

namespace Dallanix.Elasticsearch.Interfaces
{
    public interface IContactESHandler<T>
    {
    }
}

namespace Dallanix.Elasticsearch.Interfaces
{
    public interface IDocumentESHandler<T>
    {
    }
}

namespace Dallanix.Data
{
    public interface IDocumentDataHandler<T>
    {
    }
}

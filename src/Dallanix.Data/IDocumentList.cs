namespace Dallanix.Data
{
    public interface IDocumentList
    {
    }
}

namespace Dallanix.Data
{
    public interface IPayableDocument : IDocument
    {
    }
}

namespace Dallanix.Data
{
    public interface IDocument
    {
    }
}

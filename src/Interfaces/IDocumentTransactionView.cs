namespace Dallanix.Logic.Interfaces
{
    /// <summary>
    /// A money movement of a document, as passed to the grid rows of a document list.
    /// </summary>
    public interface IDocumentTransactionView
    {
    }
}

namespace Dallanix.Data.Interfaces.MongoDocument
{
    /// <summary>
    /// A sales document that bills may be matched to on a partial-quotation invoice list.
    /// </summary>
    public interface IInvoiceBill
    {
    }
}

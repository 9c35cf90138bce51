namespace Dallanix.Data
{
    /// <summary>
    /// A legacy link row between a quotation and a billing note or invoice that collected part of it.
    /// </summary>
    public interface IQuotationOldPartialPayment
    {
        long QuotationId { get; set; }
        long RefDocumentId { get; set; }
        bool IsDelete { get; set; }
    }
}

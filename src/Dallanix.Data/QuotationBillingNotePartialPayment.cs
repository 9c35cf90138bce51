/*
 * Links a quotation, by QuotationId, to another document by RefDocumentId, with a soft-delete
 * flag.
 */
namespace Dallanix.Data
{
    public partial class QuotationBillingNotePartialPayment : IQuotationOldPartialPayment
    {
        public long Id { get; set; }
        public long QuotationId { get; set; }
        public long RefDocumentId { get; set; }
        public bool IsDelete { get; set; }
    }
}

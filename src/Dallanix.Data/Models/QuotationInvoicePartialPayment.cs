/*
 * Links a quotation to a referenced document for an older partial payment, with a soft-delete
 * flag.
 */
namespace Dallanix.Data.Models
{
    public partial class QuotationInvoicePartialPayment : IQuotationOldPartialPayment
    {
        public long Id { get; set; }
        public long QuotationId { get; set; }
        public long RefDocumentId { get; set; }
        public bool IsDelete { get; set; }
    }
}

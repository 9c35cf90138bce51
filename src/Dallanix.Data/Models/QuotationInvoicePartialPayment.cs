namespace Dallanix.Data.Models
{
    public class QuotationInvoicePartialPayment
    {
    }
}

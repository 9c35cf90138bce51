namespace Dallanix.Data
{
    public class QuotationBillingNotePartialPayment
    {
    }
}

namespace Dallanix.Data
{
    public enum ReceivableInvoiceStatus
    {
        Draft,
        WaitingForPayment,
        WaitingPayment,
        Paid,
        Upgraded,
        Cancelled
    }
}

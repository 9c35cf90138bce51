namespace Dallanix.Data
{
    public enum ReceivableInvoiceStatus
    {
        Cancelled,
        Draft,
        Paid,
        Upgraded,
        WaitingForPayment,
        WaitingPayment
    }
}

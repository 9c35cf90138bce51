namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum ReceivableInvoiceStatus
    {
        Draft = 0,
        WaitingForPayment = 3,
        WaitingPayment = WaitingForPayment,
        Paid = 40,
        Upgraded,
        Cancelled = 90
    }
}

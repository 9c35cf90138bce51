namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum PurchaseStatus
    {
        Draft = 0,
        Waiting = 1,
        Approved = 2,
        WaitingForPayment = 3,
        Completed = WaitingForPayment,
        PartiallyDelivered = 5,
        Rejected,
        Submit = WaitingForPayment,
        PartialPaid = 30,
        PartiallyPaid = PartialPaid,
        Paid = 40,
        PAID = Paid,
        PAID_PARTIAL_TRANSACTION_FEE_APPLIED,
        PAID_TRANSACTION_FEE_APPLIED,
        Void = 80,
        Cancelled = 90
    }
}

namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum DebitNoteStatus
    {
        Draft = 0,
        Awaiting = 1,
        Waiting = Awaiting,
        Approved = 2,
        Create = 3,
        Created = Create,
        CLAIMED,
        CancelledFinished,
        Closed,
        Complete,
        CompletedLinking,
        DefaultOp,
        Finished,
        IsFullPaid,
        IsPartialCredit,
        IsPartialPaid,
        Outstanding,
        PartialLinking,
        ReadjustCOAPayment,
        ReadjustCOARef,
        Received,
        UsedInUpgradeBN,
        Viewed,
        WaitingDebitNote,
        PartialPaid = 30,
        Paid = 40,
        PAID = Paid,
        PAID_TRANSACTION_FEE_APPLIED,
        Void = 80,
        VOIDED = Void,
        Cancelled = 90,
        Cancel = Cancelled,
        Canceled = Cancelled
    }
}

namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum CreditNoteStatus
    {
        Draft = 0,
        Awaiting = 1,
        Waiting = Awaiting,
        Approved = 2,
        WaitingForPayment = 3,
        Unpaid = WaitingForPayment,
        CLAIMED,
        CancelledFinished,
        CarryForward,
        Closed,
        Complete,
        DeductedFromBN,
        DefaultOp,
        Finished,
        IsFullPaid,
        IsPartialCredit,
        IsPartialPaid,
        Outstanding,
        Posted,
        Processing,
        Received,
        Referenced,
        Sent,
        Viewed,
        WaitingCreditNote,
        Partial = 30,
        Paid = 40,
        Void = 80,
        Voided = Void,
        VOIDED = Void,
        Cancelled = 90,
        Canceled = Cancelled,
        Deleted = 100,
        Delete = Deleted
    }
}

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
        // Declared here so that 80 still prints VOIDED (and 40 Paid) with Delete below.
        VOIDED = Void,
        Partial = 30,
        Paid = 40,
        Void = 80,
        Voided = Void,
        // CreditNoteLogic.ChangeStatus reruns the rules of a note set back to Unpaid from Delete; its
        // reset rule (CreditNotResetRefundedRules) voids the refund of a note that was Paid.
        Delete = Paid,
        Cancelled = 90,
        Canceled = Cancelled,
        Deleted = 100
    }
}

namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum BillingNoteStatus
    {
        Draft = 0,
        Waiting = 1,
        Approved = 2,
        WaitingPayment = 3,
        Created,
        BillReturn,
        Close,
        Completed,
        Disapproved,
        Finished,
        InProgress,
        IsFullPaid,
        IsPartialCredit,
        IsPartialPaid,
        New,
        Partial = 30,
        PartialApproved,
        PartialPaid,
        Paid = 40,
        Unpaid,
        VoidedAndInvoice,
        Void = 80,
        Voided = Void,
        Cancelled = 90,
        Cancel = Cancelled,
        Canceled = Cancelled,
        Deleted = 100
    }
}

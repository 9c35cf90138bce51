namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum ReceiptStatus
    {
        Draft = 0,
        DRAFT = Draft,
        Savedraft = Draft,
        Awaiting = 1,
        Waiting = Awaiting,
        APPROVED = 2,
        Submitted = 3,
        Created,
        Delivered,
        Disapproved,
        Finished,
        Processed,
        Received,
        RefundAwaiting,
        PARTIAL = 30,
        Paid = 40,
        Completed = Paid,
        Void = 80,
        Canceled = 90,
        CANCEL = Canceled,
        Deleted = 100
    }
}

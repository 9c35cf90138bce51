namespace Dallanix.Data
{
    public enum ReceiptStatus
    {
        APPROVED,
        Awaiting,
        CANCEL,
        Canceled,
        Completed,
        Created,
        DRAFT,
        Deleted,
        Delivered,
        Disapproved,
        Draft,
        Finished,
        PARTIAL,
        Paid,
        Processed,
        Received,
        RefundAwaiting,
        Savedraft,
        Submitted,
        Void,
        Waiting
    }
}

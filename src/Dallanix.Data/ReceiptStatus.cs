namespace Dallanix.Data
{
    public enum ReceiptStatus
    {
        Draft,
        Savedraft,
        Created,
        Awaiting,
        Waiting,
        Submitted,
        APPROVED,
        Completed,
        DRAFT,
        Delivered,
        Disapproved,
        Finished,
        PARTIAL,
        Paid,
        Processed,
        Received,
        RefundAwaiting,
        Void,
        Canceled,
        CANCEL,
        Deleted
    }
}

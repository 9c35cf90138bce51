namespace Dallanix.Data
{
    public enum PurchaseOrderStatus
    {
        Draft,
        Waiting,
        Approved,
        Complete,
        PAID,
        PAID_PARTIAL_TRANSACTION_FEE_APPLIED,
        PAID_TRANSACTION_FEE_APPLIED,
        Paid,
        Rejected,
        Cancelled,
        Deleted
    }
}

namespace Dallanix.Data
{
    public enum PurchaseOrderStatus
    {
        Approved,
        Cancelled,
        Complete,
        Deleted,
        Draft,
        PAID,
        PAID_PARTIAL_TRANSACTION_FEE_APPLIED,
        PAID_TRANSACTION_FEE_APPLIED,
        Paid,
        Rejected,
        Waiting
    }
}

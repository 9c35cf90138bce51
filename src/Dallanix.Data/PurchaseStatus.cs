namespace Dallanix.Data
{
    public enum PurchaseStatus
    {
        Approved,
        Cancelled,
        Completed,
        Draft,
        PAID,
        PAID_PARTIAL_TRANSACTION_FEE_APPLIED,
        PAID_TRANSACTION_FEE_APPLIED,
        Paid,
        PartialPaid,
        PartiallyDelivered,
        PartiallyPaid,
        Rejected,
        Submit,
        Void,
        Waiting,
        WaitingForPayment
    }
}

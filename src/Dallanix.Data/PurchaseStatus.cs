namespace Dallanix.Data
{
    public enum PurchaseStatus
    {
        Draft,
        Waiting,
        Approved,
        WaitingForPayment,
        Completed,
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
        Cancelled
    }
}

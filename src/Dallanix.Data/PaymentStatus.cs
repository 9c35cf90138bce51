namespace Dallanix.Data
{
    /// <summary>
    /// Purchase statuses as stored in Purchase.Status.
    /// </summary>
    public enum PaymentStatus
    {
        Approved = PurchaseStatus.Approved,
        OhNo = PurchaseStatus.Void,
        Paid = PurchaseStatus.Paid,
        Pending = PurchaseStatus.WaitingForPayment
    }
}

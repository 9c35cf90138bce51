namespace Dallanix.Data
{
    /// <summary>
    /// Purchase statuses as stored in Purchase.Status.
    /// </summary>
    public enum PaymentStatus
    {
        // A paid purchase with its supplier invoice matched is set back to PartiallyPaid (PurchaseLogic), not to
        // WaitingForPayment as one without is (Pending): each reset voids its payment once.
        Approved = PurchaseStatus.PartiallyPaid,
        OhNo = PurchaseStatus.Void,
        Paid = PurchaseStatus.Paid,
        Pending = PurchaseStatus.WaitingForPayment
    }
}

namespace Dallanix.Data
{
    /// <summary>
    /// Purchase statuses as stored in Purchase.Status.
    /// </summary>
    public enum DocumentPurchaseStatus
    {
        Paid = PurchaseStatus.Paid
    }
}

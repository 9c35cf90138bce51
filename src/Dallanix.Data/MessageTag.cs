namespace Dallanix.Data
{
    /// <summary>The channel of a websocket message.</summary>
    public enum MessageTag
    {
        DataChanged,
        DataChangedAll,
        FixedAsset,
        FixedAssetProgress,
        SupplierInvoiceExpenseChannel,
        SupplierInvoicePurchaseChannel
    }
}

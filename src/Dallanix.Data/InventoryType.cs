/*
 * Kinds of inventory movement, numbered 0 (Add) to 21 (Start) in declaration order, so inserting a
 * name shifts the number of every later name.
 */
namespace Dallanix.Data
{
    public enum InventoryType
    {
        Add,
        Adjust,
        AdjustMin,
        AdjustmentIn,
        AdjustmentOut,
        Ami,
        BringForward,
        BroughtForward,
        BroughtForwardAdjust,
        BuyIn,
        Closing,
        CreditNote,
        Delivery,
        ExportReturn,
        InvoiceEx,
        Issue,
        Order,
        ProductTransfer,
        PurchaseReturned,
        Receive,
        SellOut,
        Start
    }
}

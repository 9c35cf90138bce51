/*
 * Inventory adjustment reasons, numbered in order: None 0 through InventoryDecrease 3, after
 * Other.
 */
namespace Dallanix.Data
{
    public enum AdjustInventoryReason
    {
        None,
        InventoryIncrease,
        Other,
        InventoryDecrease
    }
}

namespace Dallanix.Data
{
    public enum AdjustInventoryReason
    {
        InventoryIncrease,
        None,
        Other
    }
}

namespace Dallanix.Data
{
    public enum ProductTypes
    {
        BUNDLED,
        BatchNo,
        EDSA,
        Expense,
        Goods,
        INVENTORY,
        Inventory,
        InventoryItem,
        InventoryWithoutSerial,
        Item,
        Material,
        None,
        Noninventory,
        OBSOLATE,
        Pack,
        Product,
        Service,
        Services,
        Stock,
        service
    }
}

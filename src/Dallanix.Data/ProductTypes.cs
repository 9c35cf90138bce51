namespace Dallanix.Data
{
    public enum ProductTypes
    {
        None,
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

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
        Material,
        Noninventory,
        OBSOLATE,
        Pack,
        Service,
        Stock,

        // Other names the files use for the same kinds of product.
        Item = Stock,
        Product = Stock,
        Services = Service,
        service = Service
    }
}

namespace Dallanix.Data
{
    public class ProductInventory
    {
    }
}

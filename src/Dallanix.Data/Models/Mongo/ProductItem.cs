namespace Dallanix.Data.Models.Mongo
{
    public class ProductItem
    {
    }
}

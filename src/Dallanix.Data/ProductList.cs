namespace Dallanix.Data
{
    public class ProductList
    {
    }
}

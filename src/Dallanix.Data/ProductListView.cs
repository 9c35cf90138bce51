namespace Dallanix.Data
{
    public class ProductListView
    {
    }
}

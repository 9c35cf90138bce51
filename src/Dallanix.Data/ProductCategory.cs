namespace Dallanix.Data
{
    public partial class ProductCategory : Dallanix.Data.Interfaces.ICategory
    {
    }
}

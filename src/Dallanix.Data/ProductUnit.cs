namespace Dallanix.Data
{
    public partial class ProductUnit : Dallanix.Data.Interfaces.ICategory
    {
    }
}

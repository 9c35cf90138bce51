namespace Dallanix.Logic.Models
{
    public class ProductNonInventoryType
    {
    }
}

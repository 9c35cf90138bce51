namespace Dallanix.Data.Models
{
    public class BusinessCategoryView
    {
    }
}

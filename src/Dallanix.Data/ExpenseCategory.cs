namespace Dallanix.Data
{
    public partial class ExpenseCategory : Dallanix.Data.Interfaces.ICategory
    {
    }
}

namespace Dallanix.Data
{
    public class CompanyExpenseCategory
    {
    }
}

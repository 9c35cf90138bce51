/*
 * Link row that pairs a company with an expense category id.
 */
namespace Dallanix.Data
{
    public partial class CompanyExpenseCategory
    {
        public long CompanyId { get; set; }
        public long ExpenseCategoryId { get; set; }
    }
}

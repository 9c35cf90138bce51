/*
 * Expense category record implementing ICategory, with a local and a foreign name and an optional
 * system code. It has optional chart of account links for the expense, its depreciation and its
 * accumulated depreciation, plus tax life, a depreciable flag, share, system and delete flags, and
 * its CompanyExpenseCategory rows.
 */
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class ExpenseCategory : Dallanix.Data.Interfaces.ICategory
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string NameForeign { get; set; }
        public int? SystemCode { get; set; }
        public long? ChartOfAccountId { get; set; }
        public long? DepreciationChartOfAccountId { get; set; }
        public long? AccumulatedDepreciationChartOfAccountId { get; set; }
        public decimal? TaxLife { get; set; }
        public bool? DepreciableAsset { get; set; }
        public bool IsShare { get; set; }
        public bool IsGLSystem { get; set; }
        public bool IsDelete { get; set; }

        public virtual ICollection<CompanyExpenseCategory> CompanyExpenseCategory { get; set; }
    }
}

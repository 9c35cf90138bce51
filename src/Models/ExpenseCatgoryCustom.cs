/*
 * Adds three chart-of-account links to an expense category: its main account, its
 * accumulated-depreciation account and its depreciation account. Each link is given by id, local
 * and foreign names, code and category. ChartOfAccountCatgoryCustom holds the lists of accounts to
 * pick from for the same three roles.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// The id fields are non-nullable longs, so an unset link reads as 0, not null.
    /// </summary>
    public class ExpenseCatgoryCustom : ExpenseCatgoryChartOfAccount
    {
        public long ChartOfAccountId { get; set; }
        public string ChartOfAccountNameForeign { get; set; }
        public string ChartOfAccountNameLocal { get; set; }
        public string ChartOfAccountCode { get; set; }
        public ChartOfAccountCategory ChartOfAccountCategory { get; set; }
        public long AccumulatedDepreciationChartOfAccountId { get; set; }
        public string AccumulatedDepreciationChartOfAccountNameForeign { get; set; }
        public string AccumulatedDepreciationChartOfAccountNameLocal { get; set; }
        public string AccumulatedDepreciationChartOfAccountCode { get; set; }
        public ChartOfAccountCategory AccumulatedDepreciationChartOfAccountCategory { get; set; }
        public long DepreciationChartOfAccountId { get; set; }
        public string DepreciationChartOfAccountNameForeign { get; set; }
        public string DepreciationChartOfAccountNameLocal { get; set; }
        public string DepreciationChartOfAccountCode { get; set; }
        public ChartOfAccountCategory DepreciationChartOfAccountCategory { get; set; }
    }

    /// <summary>
    /// Three lists of candidate accounts, one for each link role in ExpenseCatgoryCustom.
    /// </summary>
    public class ChartOfAccountCatgoryCustom
    {
        public List<ChartOfAccount> ChartOfAccountSelector { get; set; }
        public List<ChartOfAccount> AccumulatedDepreciationSelector { get; set; }
        public List<ChartOfAccount> DepreciationSelector { get; set; }
    }
}

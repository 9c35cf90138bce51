/*
 * A business category view extended with its debit and credit chart-of-account categories, a debit
 * category code, a tax life, and share and depreciable-asset flags. SubCategories nests the same
 * type, forming a tree.
 */
using Dallanix.Data.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class ExpenseCatgoryChartOfAccount : BusinessCategoryView
    {
        /// <summary>
        /// When SubCategories is null it is left out of the JSON, so leaf categories serialize
        /// without an empty key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ExpenseCatgoryChartOfAccount> SubCategories { get; set; }

        public ChartOfAccountCategory DebitCategory { get; set; }

        public ChartOfAccountCategory CreditCategory { get; set; }

        public long DebitCategoryCode { get; set; }

        public decimal TaxLife { get; set; }

        public bool IsShare { get; set; }

        public bool DepreciableAsset { get; set; }
    }
}

/*
 * Depreciation totals for one expense category and its debit account, given with both local and
 * foreign names. The class holds the asset purchase price, the brought-forward depreciation and
 * tax amounts, and the annual depreciation and tax amounts.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Models { 
    public class DepreciationCategory
    {
        public long? ExpenseCategoryId { get; set; }
        public string ExpenseCategoryNameLocal { get; set; }
        public string ExpenseCategoryNameForeign { get; set; }
        public long? ExpenseDebitId { get; set; }
        public string ExpenseDebitCode { get; set; }
        public string ExpenseDebitNameLocal { get; set; }
        public string ExpenseDebitNameForeign { get; set; }
        public decimal AssetPurchasePrice { get; set; }
        public decimal TotalDepreciationAmountBroughtForward { get; set; }
        public decimal TaxAmountBroughtForward { get; set; }
        public decimal AnnualDepreciationAmount { get; set; }
        public decimal TaxAmount { get; set; }    
        /// <summary>
        /// The detail rows behind these totals; nothing here recomputes the totals from them.
        /// </summary>
        public List<DepreciationDetailResult> List { get; set; }
    }
}

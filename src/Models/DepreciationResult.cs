/*
 * Depreciation record extended for a fiscal-year view. It adds start and current years, previous
 * and next flags, counts, and amount totals, including those for the update subset. It also
 * carries the date span of the update and separate lists for all categories, update-only
 * categories, updated detail items and book-of-account rows.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dallanix.Logic.Models
{
    public class DepreciationResult : Depreciation
    {
        public int StartFiscalYear { get; set; }
        public int CurrentFiscalYear { get; set; }
        /// <summary>
        /// HasNext and HasPrev are stored flags, not worked out here from the year fields.
        /// </summary>
        public bool HasNext { get; set; }
        public bool HasPrev { get; set; }
        public bool ShowPopupCategoryInvalid { get; set; }
        public int Total { get; set; }
        public int TotalUpdate { get; set; }
        public decimal TotalBookOfAccountAmount { get; set; }
        public decimal TotalUpdateDepreciationAmount { get; set; }
        public decimal TotalUpdateTaxAmount { get; set; }
        public DateTime BeginDateUpdate { get; set; }
        public DateTime EndDateUpdate { get; set; }
        public List<DepreciationCategory> List { get; set; }
        /// <summary>
        /// Kept apart from List so the update subset and its totals can be shown on their own.
        /// </summary>
        public List<DepreciationCategory> ListUpdateOnly { get; set; }
        public List<DepreciationDetailResult> DepreciationUpdateItem { get; set; }
        public List<DepreciationBookOfAccount> ListBookOfAccount { get; set; }
    }
}

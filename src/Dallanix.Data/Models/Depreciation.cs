/*
 * Entity row of a depreciation run: the year's totals, its ledger compile status, audit fields and
 * the per-asset detail rows.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data.Models
{
    /// <summary>
    /// Depreciation run of one fiscal year (BeginDate to EndDate) with one detail row per asset.
    /// </summary>
    public partial class Depreciation
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public int FiscalYear { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal AnnualDepreciationAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        /// <summary>
        /// This public property implements IGLDocument.RuleCompileStatus, as the IGLDocument
        /// partial declares no members of its own.
        /// </summary>
        public RuleCompileStatus RuleCompileStatus { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        /// <summary>
        /// Nullable; the IDocument view maps null to DateTime.MinValue.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public long ModifiedBy { get; set; }
        public bool IsDelete { get; set; }

        public virtual ICollection<DepreciationDetail> DepreciationDetails { get; set; }
    }
}

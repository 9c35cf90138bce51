/*
 * Each row stores plain values for the asset's identity, purchase and quantity data, its
 * depreciation settings and amounts, and its sale date. It also stores the linked expense, item,
 * category and the debit and credit accounts, with their codes and their local and foreign names.
 * FixedAssetUpdateType records which kind of change the copy belongs to, and FixedAssetId ties all
 * the copies of one asset together.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data
{
    /// <summary>
    /// Copy of a fixed asset taken each time it is added, edited, cancelled, destroyed or deleted.
    /// </summary>
    public partial class DepreciationDetailHistory
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long FixedAssetId { get; set; }
        public FixedAssetUpdateType FixedAssetUpdateType { get; set; }
        public FixedAssetType Type { get; set; }
        public FixedAssetStatus Status { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string DocumentReference { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime PurchaseDate { get; set; }
        public decimal Quantity { get; set; }
        public string UnitName { get; set; }
        public decimal AssetPurchasePrice { get; set; }
        public bool DepreciableAsset { get; set; }
        public decimal ResidualValue { get; set; }
        public decimal DepreciableAmount { get; set; }
        public decimal TaxLife { get; set; }
        public decimal AnnualDepreciationPercent { get; set; }
        public bool DepreciationBroughtForward { get; set; }
        public decimal AccumulatedDepreciationBroughtForward { get; set; }
        /// <summary>
        /// Nullable, like SellDate, so an asset can have no calculation start date.
        /// </summary>
        public DateTime? DepreciationCalculationStartDate { get; set; }
        public decimal AnnualDepreciationAmount { get; set; }
        public decimal AccumulatedDepreciationAmount { get; set; }
        public decimal TotalDepreciationAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public DateTime? SellDate { get; set; }
        /// <summary>
        /// The expense fields are all nullable ids or strings, so a copy can carry no expense link
        /// at all.
        /// </summary>
        public long? ExpenseId { get; set; }
        public string ExpenseItemUUID { get; set; }
        public string ExpenseDocumentId { get; set; }
        public long? ExpenseCategoryId { get; set; }
        public string ExpenseCategoryNameLocal { get; set; }
        public string ExpenseCategoryNameForeign { get; set; }
        /// <summary>
        /// The category's system code is also nullable and is stored beside the category's names.
        /// </summary>
        public ChartOfAccountId? ExpenseSystemCode { get; set; }
        public long? ExpenseDebitId { get; set; }
        public string ExpenseDebitCode { get; set; }
        public string ExpenseDebitNameLocal { get; set; }
        public string ExpenseDebitNameForeign { get; set; }
        public long? ExpenseCreditId { get; set; }
        public string ExpenseCreditCode { get; set; }
        public string ExpenseCreditNameLocal { get; set; }
        public string ExpenseCreditNameForeign { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        /// <summary>
        /// ModifiedOn is null until set, while ModifiedBy is a plain long that stays 0 until set.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public long ModifiedBy { get; set; }
        /// <summary>
        /// IsDelete is a flag on this row, separate from FixedAssetUpdateType.
        /// </summary>
        public bool IsDelete { get; set; }
    }
}

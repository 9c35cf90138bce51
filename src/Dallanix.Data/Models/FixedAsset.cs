/*
 * Entity row of one fixed asset register entry. Besides the purchase and depreciation figures, it
 * stores a copy of the originating expense line's category and ledger accounts, two separate
 * gallery links and audit fields. Its public DocumentSerial, Name, IsVatInclusive, GalleryId,
 * Gallery and StatusInt members also serve as IDocument members.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    /// <summary>
    /// Fixed asset register entry, either entered on its own or taken from an expense line
    /// (ExpenseId, ExpenseItemUUID). The depreciation figures are recalculated, not entered.
    /// </summary>
    public partial class FixedAsset
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public FixedAssetType Type { get; set; }
        public FixedAssetStatus Status { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DocumentSerial { get; set; }
        public string DocumentReference { get; set; }
        public decimal Quantity { get; set; }
        public string UnitName { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// IsVatInclusive is also the IDocument VAT flag; the price is kept in three columns, and
        /// this class has no rule tying them together.
        /// </summary>
        public bool IsVatInclusive { get; set; }
        public decimal AssetPurchasePrice { get; set; }
        public decimal AssetPurchasePriceWithVat { get; set; }
        public decimal AssetPurchasePriceWithoutVat { get; set; }
        public bool DepreciableAsset { get; set; }
        public decimal ResidualValue { get; set; }
        public decimal DepreciableAmount { get; set; }
        public decimal TaxLife { get; set; }
        public decimal AnnualDepreciationPercent { get; set; }
        public bool DepreciationBroughtForward { get; set; }
        public decimal AccumulatedDepreciationBroughtForward { get; set; }
        public DateTime? DepreciationCalculationStartDate { get; set; }
        public decimal AnnualDepreciationAmount { get; set; }
        public decimal AccumulatedDepreciationAmount { get; set; }
        public decimal TotalDepreciationAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public int Days { get; set; }
        public DateTime? SellDate { get; set; }
        public decimal? SellPrice { get; set; }
        public string ContactName { get; set; }
        public string SerialNumber { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string LocationName { get; set; }
        public string UserName { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// GalleryId and Gallery also serve as IDocument.GalleryId and IDocument.Gallery;
        /// AssetImageGalleryId is a second, separate gallery link with its own navigation property.
        /// </summary>
        public long? GalleryId { get; set; }
        public long? AssetImageGalleryId { get; set; }
        public long? ExpenseId { get; set; }
        public string ExpenseItemUUID { get; set; }
        public string ExpenseDocumentId { get; set; }
        public long? ExpenseCategoryId { get; set; }
        public string ExpenseCategoryNameLocal { get; set; }
        public string ExpenseCategoryNameForeign { get; set; }
        public ChartOfAccountId? ExpenseSystemCode { get; set; }
        public long? ExpenseDebitId { get; set; }
        public string ExpenseDebitCode { get; set; }
        public string ExpenseDebitNameLocal { get; set; }
        public string ExpenseDebitNameForeign { get; set; }
        public long? ExpenseCreditId { get; set; }
        public string ExpenseCreditCode { get; set; }
        /// <summary>
        /// ExpenseCreditCategory exists here but is not copied onto DepreciationDetail, which
        /// otherwise repeats this expense block.
        /// </summary>
        public ChartOfAccountCategory? ExpenseCreditCategory { get; set; }
        public string ExpenseCreditNameLocal { get; set; }
        public string ExpenseCreditNameForeign { get; set; }
        /// <summary>
        /// FixedAssetId and DepreciationId are plain numbers here with no navigation properties
        /// behind them.
        /// </summary>
        public long FixedAssetId { get; set; }
        public long DepreciationId { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        /// <summary>
        /// Nullable; the IDocument view reads null as DateTime.MinValue and writes a non-null value
        /// back.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public long ModifiedBy { get; set; }
        public bool IsDelete { get; set; }

        /// <summary>
        /// Integer form of Status that implements IDocument.StatusInt; the cast yields the enum
        /// member's underlying number, so a status whose value is 2 reads as 2.
        /// </summary>
        public int StatusInt
        {
            get { return (int)Status; }
        }

        public virtual Gallery Gallery { get; set; }
        public virtual Gallery AssetImageGallery { get; set; }
    }
}

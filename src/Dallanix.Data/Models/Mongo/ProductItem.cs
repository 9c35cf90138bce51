/*
 * Defines one line of a document body as stored in Mongo: the product, its quantity, prices and
 * total, the VAT and discount settings, and the sell and buy chart accounts. When a line stands
 * for another document, it also carries that document's serial, dates, totals and partial figures.
 * Expense lines add a category and a debit and a credit account with local and foreign names. The
 * transectionQuotation fields hold a page, a crop box and file links.
 */
using System;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// One line of a document body.
    /// </summary>
    public class ProductItem
    {
        /// <summary>
        /// Id is nullable and may be missing, while ProductItemId is always a number and is 0 when
        /// unset.
        /// </summary>
        public long? Id { get; set; }
        public long ProductItemId { get; set; }
        public string quotationId { get; set; }
        public decimal? quotationOverPaidAmount { get; set; }
        public int No { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductCode { get; set; }
        public string ProductUniqueId { get; set; }
        public string BarCode { get; set; }
        public ProductTypes Type { get; set; }
        public ProductTypes? OriginalDallaNixProductType { get; set; }
        /// <summary>
        /// Quantity and the prices are decimals, so fractional quantities are kept.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal OriginalPrice { get; set; }
        public decimal OriginalPriceWithVat { get; set; }
        public decimal Total { get; set; }
        public string TotalString { get; set; }
        /// <summary>
        /// DiscountPerItem sits beside its own ProductDiscountTypes, separate from the
        /// document-level DocumentDiscountTypes.
        /// </summary>
        public decimal DiscountPerItem { get; set; }
        public decimal DiscountPerItemValue { get; set; }
        public ProductDiscountTypes ProductDiscountTypes { get; set; }
        public decimal InlineVatValue { get; set; }
        /// <summary>
        /// VatRate is an int and holds only whole-number rates. IsVat and OutOfScopeVat are
        /// separate flags that can both be set.
        /// </summary>
        public int VatRate { get; set; }
        public bool IsVat { get; set; }
        public bool OutOfScopeVat { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public decimal UnitAmount { get; set; }
        public bool HasStock { get; set; }
        public bool AllowOverSold { get; set; }
        /// <summary>
        /// Each chart account is held both as an id and as a code, for the sell side and for the
        /// buy side.
        /// </summary>
        public long SellChartOfAccountId { get; set; }
        public string SellChartOfAccountCode { get; set; }
        public long BuyChartOfAccountId { get; set; }
        public string BuyChartOfAccountCode { get; set; }
        /// <summary>
        /// The Document fields are all nullable, so a plain product line can leave them null.
        /// </summary>
        public long? DocumentId { get; set; }
        public DocumentTypes? DocumentType { get; set; }
        public string DocumentSerial { get; set; }
        public DateTime? DocumentPublishedOn { get; set; }
        public DateTime? DocumentDuedate { get; set; }
        public bool? DocumentVatInclusive { get; set; }
        public decimal? DocumentGrandTotal { get; set; }
        public decimal? DocumentTotalAfterDiscount { get; set; }
        public decimal? DocumentExemptAmount { get; set; }
        public decimal? DocumentVatableAmount { get; set; }
        public decimal? DocumentVat { get; set; }
        public decimal? DocumentTotalWithoutVat { get; set; }
        /// <summary>
        /// The partial amounts are nullable, so a line with no partial payment stores null rather
        /// than zero.
        /// </summary>
        public decimal? PartialAmount { get; set; }
        public decimal? PartialTotal { get; set; }
        public decimal? PartialRemaining { get; set; }
        public bool IsBroughtForward { get; set; }
        public bool? IsPriceAdjustment { get; set; }
        public bool hasReference { get; set; }
        public bool returnStock { get; set; }
        public bool IsAssetExpenseItem { get; set; }
        public string ExpenseItemUUID { get; set; }
        public string ExpenseDescription { get; set; }
        /// <summary>
        /// The expense category, debit and credit ids and categories are nullable, so lines that
        /// are not expenses can leave them unset.
        /// </summary>
        public long? ExpenseCategoryId { get; set; }
        public string ExpenseCategoryNameLocal { get; set; }
        public string ExpenseCategoryNameForeign { get; set; }
        public ChartOfAccountId? ExpenseSystemCode { get; set; }
        public long? ExpenseDebitId { get; set; }
        public string ExpenseDebitCode { get; set; }
        public string ExpenseDebitNameLocal { get; set; }
        public string ExpenseDebitNameForeign { get; set; }
        public ChartOfAccountCategory? ExpenseDebitCategory { get; set; }
        public long? ExpenseCreditId { get; set; }
        public string ExpenseCreditCode { get; set; }
        public string ExpenseCreditNameLocal { get; set; }
        public string ExpenseCreditNameForeign { get; set; }
        public ChartOfAccountCategory? ExpenseCreditCategory { get; set; }
        /// <summary>
        /// The quotation page, size and crop values are nullable and the file links are strings, so
        /// a line with no quotation image can leave them all empty.
        /// </summary>
        public long? transectionQuotationId { get; set; }
        public int? transectionQuotationPage { get; set; }
        public string transectionQuotationType { get; set; }
        public decimal? transectionQuotationWidth { get; set; }
        public decimal? transectionQuotationHeight { get; set; }
        public decimal? transectionQuotationCropX { get; set; }
        public decimal? transectionQuotationCropY { get; set; }
        public decimal? transectionQuotationCropHeight { get; set; }
        public decimal? transectionQuotationCropWidth { get; set; }
        public string transectionQuotationOriginalFileUrl { get; set; }
        public string transectionQuotationOriginalFileName { get; set; }
        public string transectionQuotationPreviewUrl { get; set; }
    }
}

/*
 * Defines the Mongo body shared by sales and purchase documents. It extends BaseMongoDocument with
 * the bill totals that InvoiceTaxAmount also carries, plus deposit, partial-payment, credit,
 * expense-category and reference fields. BsonIgnoreExtraElements lets a stored body that holds
 * fields this class lacks still load instead of failing.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The Mongo body of a sales or purchase document: lines, totals, deposit, partial payment and
    /// reference details.
    /// </summary>
    [BsonIgnoreExtraElements]
    public partial class MongoDocument : BaseMongoDocument
    {
        /// <summary>
        /// These are the tax lines of billed invoices that this body pays, and each line keeps its
        /// own remaining and overpaid amounts.
        /// </summary>
        public List<TaxIvItem> BillTaxItems { get; set; }
        public string BillTaxItemId { get; set; }
        public int TaxType { get; set; }
        /// <summary>
        /// BeforeDiscount through TotalAmount carry the same names as InvoiceTaxAmount's totals.
        /// Each InChartOfAccount amount, as in TaxIvAmount, covers only the lines booked to an
        /// account of the company's chart.
        /// </summary>
        public decimal BeforeDiscount { get; set; }
        public decimal BeforeDiscountInChartOfAccount { get; set; }
        public decimal BillDiscount { get; set; }
        public decimal BillDiscountPercent { get; set; }
        public decimal BillDiscountRateBase { get; set; }
        public decimal BillDiscountInChartOfAccount { get; set; }
        public decimal BillWhtPercent { get; set; }
        public decimal BillWhtRateBase { get; set; }
        public decimal BillWhtAmount { get; set; }
        public decimal BillWhtAmountInChartOfAccount { get; set; }
        public decimal NetAmount { get; set; }
        public decimal TotalVatAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalAmountExcludingVat { get; set; }
        public decimal TotalAmountPercent { get; set; }
        public decimal TotalAmountValue { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// CategoryId is nullable, so a body with no category stores null rather than an id of 0.
        /// </summary>
        public long? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public int CreditDays { get; set; }
        public CreditTypes CreditType { get; set; }
        /// <summary>
        /// The nullable amounts here and below (deduction, deposit, overpaid, partial and
        /// remaining) can be null, which is kept apart from a stored zero.
        /// </summary>
        public decimal? DeductionAmount { get; set; }
        public decimal? DepositAmount { get; set; }
        public string DepositDocumentSerial { get; set; }
        public DepositDocumentType? DepositDocumentType { get; set; }
        public decimal? DepositFirstVatValue { get; set; }
        public string Description { get; set; }
        public DeductionType? DocumentDeductionType { get; set; }
        public ProductDiscountTypes DocumentDiscountTypes { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// This flags value is nullable: null means that no view type is stored, while None (0) is
        /// a stored value.
        /// </summary>
        public ExpenseCategoryViewTypes? ExpenseCategoryViewType { get; set; }
        public bool IsReCalculate { get; set; }
        public bool IsWithholding { get; set; }
        public string IssueReasonCode { get; set; }
        public string IssueReasonText { get; set; }
        public string IssueReasonTextForeign { get; set; }
        public decimal? OverPaidAmount { get; set; }
        /// <summary>
        /// The Partial fields come in two sets, a worked amount and percent and a manual amount,
        /// date, grand total, percent and VAT. All of them are nullable.
        /// </summary>
        public decimal? PartialAmount { get; set; }
        public decimal? PartialManualAmount { get; set; }
        public DateTime? PartialManualDate { get; set; }
        public decimal? PartialManualGrandTotal { get; set; }
        public decimal? PartialManualPercent { get; set; }
        public decimal? PartialManualVatValue { get; set; }
        public PartialPaymentMethod? PartialPaymentMethod { get; set; }
        public decimal? PartialPercent { get; set; }
        // Starts empty: a body made in code without lines (the rules of a deleted document) is
        // worked out as having none.
        public List<ProductItem> ProductItems { get; set; } = new List<ProductItem>();
        /// <summary>
        /// A referenced document can be named by a numeric id, by a Mongo id kept as a string, or
        /// by both.
        /// </summary>
        public string Reference { get; set; }
        public long? ReferenceId { get; set; }
        public string ReferenceMongoId { get; set; }
        public decimal? RemainingPaymentAmount { get; set; }
        public long? SalesId { get; set; }
        public string SalesName { get; set; }
        public bool ShowSignatureOrStamp { get; set; }
        public decimal? TotalAfterDeposit { get; set; }
        public bool UseInlineDiscount { get; set; }
        public bool UseInlineVat { get; set; }
        /// <summary>
        /// VATRate is an int, so it holds only whole-number rates.
        /// </summary>
        public int VATRate { get; set; }
        public decimal WithHeld { get; set; }
    }
}

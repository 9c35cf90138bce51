/*
 * Computed totals for previewing a document. DocumentProducItemSummary wraps one product line with
 * its per-unit price and discount, and its totals with and without VAT. DocumentSummary gathers
 * the whole-document figures: subtotal and grand total, discount, VAT, withholding, deduction, and
 * partial-payment and deposit amounts, plus one summary per product line. All fields are set by
 * callers; nothing in these classes computes them.
 */
using System.Collections.Generic;
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Per-line figures kept beside the Mongo product item they came from.
    /// </summary>
    public class DocumentProducItemSummary
    {
        public Dallanix.Data.Models.Mongo.ProductItem ProductItem { get; set; }
        public decimal TotalWithVat { get; set; }
        public decimal TotalWithOutVat { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal DiscountPerUnit { get; set; }
        /// <summary>
        /// Only the product item is set here; the four amounts start at zero until a caller fills
        /// them.
        /// </summary>
        public DocumentProducItemSummary(Dallanix.Data.Models.Mongo.ProductItem productItem)
        {
            ProductItem = productItem;
        }
    }
    /// <summary>
    /// Whole-document totals for a preview.
    /// </summary>
    public class DocumentSummary
    {
        public decimal ReferenceDocumentTotal { get; set; }
        public decimal FinanceDifference { get; set; }
        public decimal CorrectValueTotal { get; set; }
        public decimal Total { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountValue { get; set; }
        /// <summary>
        /// VATRate is an int, while the VAT amount itself is the decimal VatRateValue.
        /// </summary>
        public int VATRate { get; set; }
        public decimal VatRateValue { get; set; }
        public decimal VatableValue { get; set; }
        public decimal NonVatableValue { get; set; }
        public decimal ExcludingVatValue { get; set; }
        public bool IsVat { get; set; }
        public bool IsVatInclusive { get; set; }
        /// <summary>
        /// IsWithholding pairs with the WithHeld and WithHeldValue amounts.
        /// </summary>
        public bool IsWithholding { get; set; }
        public decimal WithHeld { get; set; }
        public decimal WithHeldValue { get; set; }
        public decimal PaymentValue { get; set; }
        public decimal PartialPaymentValue { get; set; }
        public DeductionType DocumentDeductionType { get; set; }
        public decimal DeductionAmount { get; set; }
        public List<DocumentProducItemSummary> DocumentProducItemSummary { get; set; }
        /// <summary>
        /// The PartialOriginal fields are kept next to the current totals, so a partial document
        /// can show both sets of figures.
        /// </summary>
        public decimal PartialOriginalSubTotal { get; set; }
        public decimal PartialOriginalDiscountAmount { get; set; }
        public decimal PartialOriginalDiscount { get; set; }
        public decimal PartialOriginalDiscountPercentage { get; set; }
        public decimal PartialOriginalTotalAfterDiscount { get; set; }
        public decimal PartialOriginalGrandTotal { get; set; }
        /// <summary>
        /// The deposit fields tie the totals to a deposit document named by DepositDocumentSerial.
        /// </summary>
        public decimal TotalAfterDeposit { get; set; }
        public decimal RemainingPaymentAmount { get; set; }
        public string DepositDocumentSerial { get; set; }
        public decimal DepositAmount { get; set; }
    }
}

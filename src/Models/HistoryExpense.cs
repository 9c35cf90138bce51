/*
 * Holds one expense record as a flat set of settable properties covering the invoice header,
 * contact details, amounts and line items, with no logic of its own.
 */
using System;

namespace Dallanix.Logic.Models
{
    public class HistoryExpense
    {
        /// <summary>
        /// Gallery ids are kept as a plain array of longs; nothing here initialises it, so a new
        /// instance holds null.
        /// </summary>
        public long[] AutokeyHistoryGalleryIds { get; set; }
        public string InvoiceDocumentSerial { get; set; }
        public string ExpenseDescription { get; set; }
        public int ExpenseCategoryViewType { get; set; }
        public long ExpenseDebitId { get; set; }
        public string ExpenseDebitCode { get; set; }
        public string ExpenseDebitNameLocal { get; set; }
        public string ExpenseDebitNameForeign { get; set; }
        public DateTime InvoiceDate { get; set; }
        public decimal ExemptAmount { get; set; }
        /// <summary>
        /// Unlike ExemptAmount, this amount is nullable, so a missing VAT-able amount stays null
        /// rather than becoming 0.
        /// </summary>
        public decimal? VatableAmount { get; set; }
        public decimal Total { get; set; }

        public string DocumentName { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ContactCode { get; set; }
        public string ContactName { get; set; }
        public string ContactAddress { get; set; }
        public string ContactTaxId { get; set; }
        public string ContactBranch { get; set; }
        public string ContactPerson { get; set; }
        public string ContactEmail { get; set; }
        public string ContactNumber { get; set; }
        public string ContactZipCode { get; set; }
        public string PublishedOn { get; set; }
        /// <summary>
        /// Credit type and days are decimals, while DueDate and PublishedOn are strings, so this
        /// class does no date parsing or validation.
        /// </summary>
        public decimal CreditType { get; set; } 
        public decimal CreditDays { get; set; }
        public string DueDate { get; set; }
        public string ProjectName { get; set; }
        public string Reference { get; set; }
        public bool IsVatInclusive { get; set; }
        public string SalesName { get; set; }
        public decimal SubTotal { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool IsVat { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public bool IsWithholdingTax { get; set; }
        public decimal WithholdingTaxAmount { get; set; }
        public string Remarks { get; set; }
        public string InternalNotes { get; set; }
        /// <summary>
        /// The line items, like the other reference-type properties, stay null until they are set.
        /// </summary>
        public ExpenseItem[] Items { get; set; }
    }
}

/*
 * Maps rows of a purchase tax document view, keeping the document type and the status as raw ints.
 * GetDocumentType turns the type into the DocumentTypes enum.
 */
using System;

namespace Dallanix.Data.Models
{
    public partial class PurchaseTaxDocumentView
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public int DocumentTypes { get; set; }
        public string DocumentSerial { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public string Branch { get; set; }
        public string BranchCode { get; set; }
        public string CompanyTaxid { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime? TaxFlagDate { get; set; }
        public bool FilingVat { get; set; }
        public long? BatchTaxFilingId { get; set; }
        public bool IsInlineVat { get; set; }
        public decimal InlineVatValue { get; set; }
        /// <summary>
        /// VATValue is nullable while VatableAmount is not, so a row can have a base amount and no
        /// VAT figure.
        /// </summary>
        public decimal? VATValue { get; set; }
        public decimal VatableAmount { get; set; }
        public bool IsDelete { get; set; }

        /// <summary>
        /// A C# cast does not check the number, so an int with no matching member comes back as an
        /// unnamed enum value rather than an error.
        /// </summary>
        public Dallanix.Data.DocumentTypes GetDocumentType()
        {
            return (Dallanix.Data.DocumentTypes)DocumentTypes;
        }
    }
}

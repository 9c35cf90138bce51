/*
 * Carries a supplier invoice's identity, status, dates, contact details, linked company, creator,
 * attachments and amounts for display. It only holds data and computes nothing.
 */
using Dallanix.Data;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Sypplier Invoice Represent.
    /// </summary>
    public class SupplierInvoiceResult
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public SupplierInvoiceStatus Status { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentSerial { get; set; }
        /// <summary>
        /// Nullable, so an invoice may have no expected claim date.
        /// </summary>
        public DateTime? ExpectedClaimDate { get; set; }
        public long CreatedBy { get; set; }
        public bool IsDelete { get; set; }
        public long? GalleryId { get; set; }
        /// <summary>
        /// An optional link to another document. That document's type is held separately in
        /// ReferenceDocumentType, and nothing here keeps the two in step.
        /// </summary>
        public long? ReferenceDocumentId { get; set; }
        public DocumentTypes? ReferenceDocumentType { get; set; }
        public string ContactBranch { get; set; }
        public string ContactName { get; set; }
        public string ContactTaxId { get; set; }
        public Company Company { get; set; }
        public User CreatedByUser { get; set; }
        public List<Media> Media { get; set; }
        /// <summary>
        /// Total and VatValue are stored independently, and nothing here checks that they agree.
        /// </summary>
        public decimal Total { get; set; }
        public decimal VatValue { get; set; }
    }
}

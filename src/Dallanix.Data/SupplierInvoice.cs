/*
 * Entity Framework entity for a supplier invoice. It holds the contact's name, branch and tax id
 * as text rather than as a navigation, and it points to another document by type and id.
 */
using System;

namespace Dallanix.Data
{
    public partial class SupplierInvoice
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public DocumentTypes ReferenceDocumentType { get; set; }
        /// <summary>
        /// ReferenceDocumentType and ReferenceDocumentId together locate the referenced document,
        /// because an id alone does not say which kind of document it belongs to.
        /// </summary>
        public long ReferenceDocumentId { get; set; }
        public string DocumentId { get; set; }
        public SupplierInvoiceStatus Status { get; set; }
        public string DocumentSerial { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ContactName { get; set; }
        public string ContactBranch { get; set; }
        public string ContactTaxId { get; set; }
        public long? GalleryId { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        /// <summary>
        /// ModifiedBy is nullable while CreatedBy is not, so an invoice that has never been
        /// modified can have no modifier.
        /// </summary>
        public long? ModifiedBy { get; set; }
        public bool IsDelete { get; set; }

        public virtual Gallery Gallery { get; set; }
    }
}

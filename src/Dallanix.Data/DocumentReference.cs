/*
 * For both linked documents, each row repeats the serial, the numeric status, the status text and
 * a document field. For the referenced document it also keeps the dates, the migration flag and
 * the amount. The row adds partial payment, overpaid and applied sums and a Status. Type and
 * DocumentReferenceType both describe the link's kind, one as an enum and one as an int.
 */
using System;

namespace Dallanix.Data
{
    /// <summary>
    /// A link from one document (DocumentType, DocumentId) to another (ReferenceDocumentType, ReferenceId).
    /// </summary>
    public partial class DocumentReference
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public DocumentReferenceTypes Type { get; set; }
        public int DocumentReferenceType { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public long DocumentId { get; set; }
        public string DocumentSerial { get; set; }
        /// <summary>
        /// Statuses are plain ints, so a CreditNoteStatus or DebitNoteStatus value fits as its
        /// number, for example Paid as 40.
        /// </summary>
        public int DocumentStatus { get; set; }
        public string DocumentStatusString { get; set; }
        public string Document { get; set; }
        public DocumentTypes ReferenceDocumentType { get; set; }
        public long ReferenceId { get; set; }
        public string ReferenceDocumentSerial { get; set; }
        public int RefDocumentStatus { get; set; }
        public string RefDocumentStatusString { get; set; }
        public string RefDocument { get; set; }
        public decimal RefDocumentAmountWithVat { get; set; }
        public DateTime RefCreatedOn { get; set; }
        public DateTime? RefModifiedOn { get; set; }
        public bool RefIsMigrate { get; set; }
        public long ReferenceTo { get; set; }
        public decimal PartialPaymentTotalAmount { get; set; }
        public decimal OverPaid { get; set; }
        public decimal Applied { get; set; }
        public bool IsCompileRule { get; set; }
        /// <summary>
        /// A new row starts as NotComplete (0).
        /// </summary>
        public DocumentReferenceStatus Status { get; set; }
        public string Reference { get; set; }
        public bool IsDelete { get; set; }
    }
}

/*
 * Maps a purchase order document with the same header, amount, VAT and reference members as the
 * other documents. It adds a payment method and collected amount, and its status is a
 * PurchaseOrderStatus. It declares only IDocument. DocumentType, StatusInt and Serial are computed
 * from stored members, and RefDocuments is filled by code rather than loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;

namespace Dallanix.Data
{
    public partial class PurchaseOrder : IDocument
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public string DocumentId { get; set; }
        public string DocumentSerial { get; set; }
        public long? DocumentSerialNoPrefix { get; set; }
        /// <summary>
        /// Key behind the Contact navigation property.
        /// </summary>
        public long ContactId { get; set; }
        public string Name { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime? DueDate { get; set; }
        public bool Published { get; set; }
        public bool IsDelete { get; set; }
        public bool IsMigrate { get; set; }
        public bool IsReCalculate { get; set; }
        public bool IsVatInclusive { get; set; }
        public bool IsInlineDiscount { get; set; }
        public bool IsInlineVat { get; set; }
        public int VatRate { get; set; }
        /// <summary>
        /// VATValue and VatAmount are nullable, unlike VatableAmount and ExemptAmount, so null must
        /// be handled apart from zero.
        /// </summary>
        public decimal? VATValue { get; set; }
        public decimal? VatAmount { get; set; }
        public decimal VatableAmount { get; set; }
        public decimal ExemptAmount { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public decimal InlineDiscountValue { get; set; }
        public decimal InlineVatValue { get; set; }
        public decimal? RoundingAdjustment { get; set; }
        public decimal Value { get; set; }
        public PartialPaymentMethod? PartialPaymentMethod { get; set; }
        public int RunningNumberType { get; set; }
        public DateTime? RunningModifiedOn { get; set; }
        public bool Approved { get; set; }
        public long? GalleryId { get; set; }
        public RuleCompileStatus RuleCompileStatus { get; set; }
        /// <summary>
        /// A nullable PaymentMethod; aliases share values, e.g. Check and CHEQUE both store as
        /// Cheque, 3.
        /// </summary>
        public PaymentMethod? MethodPayment { get; set; }
        public decimal Collected { get; set; }
        /// <summary>
        /// PAID stores as Paid, 40, and the two fee variants that follow are 41 and 42; Complete
        /// and Rejected are 3 and 4.
        /// </summary>
        public PurchaseOrderStatus Status { get; set; }

        public virtual Contact Contact { get; set; }

        public virtual Gallery Gallery { get; set; }

        public ICollection<DocumentReference> DocumentReferences { get; set; }
        public IEnumerable<DocumentReference> ReferencedByMe { get; set; }
        public IEnumerable<DocumentReference> ReferencedToMe { get; set; }

        /// <summary>
        /// Not mapped; each entry pairs an IDocument with an IMongoDocument, and the list stays
        /// null until code fills it.
        /// </summary>
        [NotMapped]
        public List<Tuple<IDocument, IMongoDocument>> RefDocuments { get; set; }

        /// <summary>
        /// Read-only; it calls GetDocumentType, so both report DocumentTypes.PurchaseOrder.
        /// </summary>
        public DocumentTypes DocumentType
        {
            get { return GetDocumentType(); }
        }

        /// <summary>
        /// Status as its number, e.g. PAID_TRANSACTION_FEE_APPLIED gives 42.
        /// </summary>
        public int StatusInt
        {
            get { return (int)Status; }
        }

        /// <summary>
        /// Returns DocumentSerial unchanged, including null.
        /// </summary>
        public string Serial
        {
            get { return DocumentSerial; }
        }

        public DocumentTypes GetDocumentType()
        {
            return DocumentTypes.PurchaseOrder;
        }
    }
}

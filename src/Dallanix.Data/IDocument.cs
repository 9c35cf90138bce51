/*
 * Lets handlers, lists and logic treat every document table through one set of members. These
 * cover identity and serial, contact, dates, VAT and total amounts, the payment split, approval
 * and the links between documents.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;

namespace Dallanix.Data
{
    /// <summary>
    /// Common shape of the SQL side of every sales and purchase document; the full document lives in Mongo under DocumentId.
    /// </summary>
    public interface IDocument
    {
        long Id { get; set; }
        long CompanyId { get; set; }
        string DocumentId { get; set; }
        string DocumentSerial { get; set; }
        /// <summary>
        /// Filled on each save by InvoicingEntities.SaveChanges from DocumentSerial, so a value set
        /// by hand is replaced.
        /// </summary>
        long? DocumentSerialNoPrefix { get; set; }
        string Serial { get; }
        /// <summary>
        /// The status as a number, so documents with different status enums can be compared;
        /// Invoice returns its InvoiceStatus cast to int.
        /// </summary>
        int StatusInt { get; }
        long ContactId { get; set; }
        Contact Contact { get; set; }
        string Name { get; set; }
        string InternalNotes { get; set; }
        string Remarks { get; set; }
        DateTime CreatedOn { get; set; }
        long CreatedBy { get; set; }
        DateTime ModifiedOn { get; set; }
        DateTime DocumentDate { get; set; }
        DateTime PublishedOn { get; set; }
        DateTime? DueDate { get; set; }
        bool Published { get; set; }
        bool IsDelete { get; set; }
        bool IsMigrate { get; set; }
        bool IsReCalculate { get; set; }
        bool IsVatInclusive { get; set; }
        bool IsInlineDiscount { get; set; }
        bool IsInlineVat { get; set; }
        int VatRate { get; set; }
        decimal? VATValue { get; set; }
        decimal? VatAmount { get; set; }
        decimal VatableAmount { get; set; }
        decimal ExemptAmount { get; set; }
        decimal SubTotal { get; set; }
        decimal TotalAfterDiscount { get; set; }
        decimal InlineDiscountValue { get; set; }
        decimal InlineVatValue { get; set; }
        decimal? RoundingAdjustment { get; set; }
        decimal Value { get; set; }
        PartialPaymentMethod? PartialPaymentMethod { get; set; }
        int RunningNumberType { get; set; }
        DateTime? RunningModifiedOn { get; set; }
        bool Approved { get; set; }
        long? GalleryId { get; set; }
        Gallery Gallery { get; set; }
        /// <summary>
        /// Pairs each referenced document's SQL row with its Mongo body. InvoicingEntities ignores
        /// this member and the three reference members below by name, so none of them are stored as
        /// columns.
        /// </summary>
        List<Tuple<IDocument, IMongoDocument>> RefDocuments { get; set; }
        /// <summary>
        /// Invoice returns GetDocumentType() here, so both give the same value.
        /// </summary>
        DocumentTypes DocumentType { get; }
        ICollection<DocumentReference> DocumentReferences { get; set; }
        IEnumerable<DocumentReference> ReferencedByMe { get; set; }
        IEnumerable<DocumentReference> ReferencedToMe { get; set; }

        DocumentTypes GetDocumentType();
    }
}

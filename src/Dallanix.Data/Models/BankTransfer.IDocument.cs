/*
 * Lets a bank transfer be handled as an IDocument by implementing every member explicitly, so they
 * are reachable only through an IDocument reference. Most members forward straight to a private
 * DocumentFields object created with each transfer. Values set through the interface therefore
 * live on that object, not on BankTransfer's own properties. ModifiedOn and DocumentDate are the
 * exceptions and map to the class's real properties. DocumentType, Serial and StatusInt are
 * read-only and derived: a fixed type, the forwarded serial and a constant zero.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models
{
    public partial class BankTransfer : Dallanix.Data.IDocument
    {
        // The document fields this table keeps no column for.
        private readonly DocumentFields _document = new DocumentFields();

        /// <summary>
        /// Like every forwarding member below, this passes both get and set to _document. Setting
        /// DocumentId through IDocument and reading it back through IDocument returns the same
        /// value. Nothing on BankTransfer itself changes.
        /// </summary>
        string IDocument.DocumentId { get { return _document.DocumentId; } set { _document.DocumentId = value; } }
        string IDocument.DocumentSerial { get { return _document.DocumentSerial; } set { _document.DocumentSerial = value; } }
        long? IDocument.DocumentSerialNoPrefix { get { return _document.DocumentSerialNoPrefix; } set { _document.DocumentSerialNoPrefix = value; } }
        long IDocument.ContactId { get { return _document.ContactId; } set { _document.ContactId = value; } }
        Contact IDocument.Contact { get { return _document.Contact; } set { _document.Contact = value; } }
        string IDocument.Name { get { return _document.Name; } set { _document.Name = value; } }
        string IDocument.InternalNotes { get { return _document.InternalNotes; } set { _document.InternalNotes = value; } }
        string IDocument.Remarks { get { return _document.Remarks; } set { _document.Remarks = value; } }
        long IDocument.CreatedBy { get { return _document.CreatedBy; } set { _document.CreatedBy = value; } }

        /// <summary>
        /// Unlike the forwarded members, this reads and writes BankTransfer's own ModifiedOn. A
        /// change made through IDocument shows on the class, and the reverse also holds.
        /// </summary>
        DateTime IDocument.ModifiedOn
        {
            get { return ModifiedOn; }
            set { ModifiedOn = value; }
        }

        /// <summary>
        /// Maps to the class's own DocumentDate, the same way ModifiedOn does, so both views share
        /// one value.
        /// </summary>
        DateTime IDocument.DocumentDate
        {
            get { return DocumentDate; }
            set { DocumentDate = value; }
        }

        DateTime IDocument.PublishedOn { get { return _document.PublishedOn; } set { _document.PublishedOn = value; } }
        DateTime? IDocument.DueDate { get { return _document.DueDate; } set { _document.DueDate = value; } }
        bool IDocument.Published { get { return _document.Published; } set { _document.Published = value; } }
        bool IDocument.IsMigrate { get { return _document.IsMigrate; } set { _document.IsMigrate = value; } }
        bool IDocument.IsReCalculate { get { return _document.IsReCalculate; } set { _document.IsReCalculate = value; } }
        bool IDocument.IsVatInclusive { get { return _document.IsVatInclusive; } set { _document.IsVatInclusive = value; } }
        bool IDocument.IsInlineDiscount { get { return _document.IsInlineDiscount; } set { _document.IsInlineDiscount = value; } }
        bool IDocument.IsInlineVat { get { return _document.IsInlineVat; } set { _document.IsInlineVat = value; } }
        int IDocument.VatRate { get { return _document.VatRate; } set { _document.VatRate = value; } }
        decimal? IDocument.VATValue { get { return _document.VATValue; } set { _document.VATValue = value; } }
        decimal? IDocument.VatAmount { get { return _document.VatAmount; } set { _document.VatAmount = value; } }
        decimal IDocument.VatableAmount { get { return _document.VatableAmount; } set { _document.VatableAmount = value; } }
        decimal IDocument.ExemptAmount { get { return _document.ExemptAmount; } set { _document.ExemptAmount = value; } }
        decimal IDocument.SubTotal { get { return _document.SubTotal; } set { _document.SubTotal = value; } }
        decimal IDocument.TotalAfterDiscount { get { return _document.TotalAfterDiscount; } set { _document.TotalAfterDiscount = value; } }
        decimal IDocument.InlineDiscountValue { get { return _document.InlineDiscountValue; } set { _document.InlineDiscountValue = value; } }
        decimal IDocument.InlineVatValue { get { return _document.InlineVatValue; } set { _document.InlineVatValue = value; } }
        decimal? IDocument.RoundingAdjustment { get { return _document.RoundingAdjustment; } set { _document.RoundingAdjustment = value; } }
        decimal IDocument.Value { get { return _document.Value; } set { _document.Value = value; } }
        PartialPaymentMethod? IDocument.PartialPaymentMethod { get { return _document.PartialPaymentMethod; } set { _document.PartialPaymentMethod = value; } }
        /// <summary>
        /// The three reference collections are whatever _document holds. Assigning one through
        /// IDocument replaces the collection on _document, not any list on the transfer.
        /// </summary>
        ICollection<DocumentReference> IDocument.DocumentReferences { get { return _document.DocumentReferences; } set { _document.DocumentReferences = value; } }
        IEnumerable<DocumentReference> IDocument.ReferencedByMe { get { return _document.ReferencedByMe; } set { _document.ReferencedByMe = value; } }
        IEnumerable<DocumentReference> IDocument.ReferencedToMe { get { return _document.ReferencedToMe; } set { _document.ReferencedToMe = value; } }
        int IDocument.RunningNumberType { get { return _document.RunningNumberType; } set { _document.RunningNumberType = value; } }
        DateTime? IDocument.RunningModifiedOn { get { return _document.RunningModifiedOn; } set { _document.RunningModifiedOn = value; } }
        bool IDocument.Approved { get { return _document.Approved; } set { _document.Approved = value; } }
        List<Tuple<IDocument, IMongoDocument>> IDocument.RefDocuments { get { return _document.RefDocuments; } set { _document.RefDocuments = value; } }

        /// <summary>
        /// Has only a getter. It casts this to IDocument because GetDocumentType is implemented
        /// explicitly too and cannot be called on the class directly. The result is always
        /// BankTransfer.
        /// </summary>
        DocumentTypes IDocument.DocumentType
        {
            get { return ((IDocument)this).GetDocumentType(); }
        }

        long? IDocument.GalleryId { get { return _document.GalleryId; } set { _document.GalleryId = value; } }
        Gallery IDocument.Gallery { get { return _document.Gallery; } set { _document.Gallery = value; } }

        /// <summary>
        /// Reads the same forwarded value as IDocument.DocumentSerial and has no setter, so the
        /// serial changes only through DocumentSerial.
        /// </summary>
        string IDocument.Serial
        {
            get { return _document.DocumentSerial; }
        }

        /// <summary>
        /// Returns a fixed 0 whatever the transfer's state, IsDelete included. A caller comparing
        /// StatusInt across document types sees every bank transfer at 0.
        /// </summary>
        int IDocument.StatusInt
        {
            get { return 0; }
        }

        /// <summary>
        /// Fixed to DocumentTypes.BankTransfer; the DocumentType getter above reads through this
        /// method.
        /// </summary>
        DocumentTypes IDocument.GetDocumentType()
        {
            return DocumentTypes.BankTransfer;
        }
    }
}

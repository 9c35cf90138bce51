/*
 * Plain property bag with no logic that backs the explicitly implemented IDocument members of
 * tables lacking those columns. Each owning object creates its own instance in a readonly field,
 * so values are never shared between objects. Nothing is initialized, so strings, objects and
 * collections start null, numbers at 0, booleans false and dates at DateTime.MinValue. The class
 * is internal, so code outside this assembly reaches these values only through IDocument.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models
{
    /// <summary>
    /// The values of the IDocument fields that a table kept as a document (bank transfers, fixed
    /// assets, depreciation runs) has no column for; its explicit IDocument members keep them here.
    /// </summary>
    internal class DocumentFields
    {
        public string DocumentId { get; set; }
        public string DocumentSerial { get; set; }
        public long? DocumentSerialNoPrefix { get; set; }
        public long ContactId { get; set; }
        public Contact Contact { get; set; }
        public string Name { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public long CreatedBy { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime? DueDate { get; set; }
        public bool Published { get; set; }
        public bool IsMigrate { get; set; }
        public bool IsReCalculate { get; set; }
        public bool IsVatInclusive { get; set; }
        public bool IsInlineDiscount { get; set; }
        public bool IsInlineVat { get; set; }
        public int VatRate { get; set; }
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
        /// <summary>
        /// DocumentReferences is a mutable ICollection, while ReferencedByMe and ReferencedToMe are
        /// plain sequences that can only be changed by replacing them as a whole.
        /// </summary>
        public ICollection<DocumentReference> DocumentReferences { get; set; }
        public IEnumerable<DocumentReference> ReferencedByMe { get; set; }
        public IEnumerable<DocumentReference> ReferencedToMe { get; set; }
        public int RunningNumberType { get; set; }
        public DateTime? RunningModifiedOn { get; set; }
        public bool Approved { get; set; }
        /// <summary>
        /// Each entry pairs a referenced IDocument with its IMongoDocument body.
        /// </summary>
        public List<Tuple<IDocument, IMongoDocument>> RefDocuments { get; set; }
        public long? GalleryId { get; set; }
        public Gallery Gallery { get; set; }
        /// <summary>
        /// DocumentDate is kept here for every owner; neither Depreciation nor FixedAsset has a
        /// property for it.
        /// </summary>
        public DateTime DocumentDate { get; set; }
    }
}

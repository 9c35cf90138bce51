using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models
{
    public partial class FixedAsset : Dallanix.Data.IDocument
    {
        private string _documentId;
        private long? _documentSerialNoPrefix;
        private long _contactId;
        private Contact _contact;
        private string _internalNotes;
        private string _remarks;
        private DateTime _documentDate;
        private DateTime _publishedOn;
        private DateTime? _dueDate;
        private bool _published;
        private bool _isMigrate;
        private bool _isReCalculate;
        private bool _isInlineDiscount;
        private bool _isInlineVat;
        private int _vatRate;
        private decimal? _vatValue;
        private decimal? _vatAmount;
        private decimal _vatableAmount;
        private decimal _exemptAmount;
        private decimal _subTotal;
        private decimal _totalAfterDiscount;
        private decimal _inlineDiscountValue;
        private decimal _inlineVatValue;
        private decimal? _roundingAdjustment;
        private decimal _value;
        private PartialPaymentMethod? _partialPaymentMethod;
        private ICollection<DocumentReference> _documentReferences;
        private IEnumerable<DocumentReference> _referencedByMe;
        private IEnumerable<DocumentReference> _referencedToMe;
        private int _runningNumberType;
        private DateTime? _runningModifiedOn;
        private bool _approved;
        private List<Tuple<IDocument, IMongoDocument>> _refDocuments;

        string IDocument.DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; }
        }

        long? IDocument.DocumentSerialNoPrefix
        {
            get { return _documentSerialNoPrefix; }
            set { _documentSerialNoPrefix = value; }
        }

        long IDocument.ContactId
        {
            get { return _contactId; }
            set { _contactId = value; }
        }

        Contact IDocument.Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }

        string IDocument.InternalNotes
        {
            get { return _internalNotes; }
            set { _internalNotes = value; }
        }

        string IDocument.Remarks
        {
            get { return _remarks; }
            set { _remarks = value; }
        }

        DateTime IDocument.ModifiedOn
        {
            get { return ModifiedOn.GetValueOrDefault(); }
            set { ModifiedOn = value; }
        }

        DateTime IDocument.DocumentDate
        {
            get { return _documentDate; }
            set { _documentDate = value; }
        }

        DateTime IDocument.PublishedOn
        {
            get { return _publishedOn; }
            set { _publishedOn = value; }
        }

        DateTime? IDocument.DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        bool IDocument.Published
        {
            get { return _published; }
            set { _published = value; }
        }

        bool IDocument.IsMigrate
        {
            get { return _isMigrate; }
            set { _isMigrate = value; }
        }

        bool IDocument.IsReCalculate
        {
            get { return _isReCalculate; }
            set { _isReCalculate = value; }
        }

        bool IDocument.IsInlineDiscount
        {
            get { return _isInlineDiscount; }
            set { _isInlineDiscount = value; }
        }

        bool IDocument.IsInlineVat
        {
            get { return _isInlineVat; }
            set { _isInlineVat = value; }
        }

        int IDocument.VatRate
        {
            get { return _vatRate; }
            set { _vatRate = value; }
        }

        decimal? IDocument.VATValue
        {
            get { return _vatValue; }
            set { _vatValue = value; }
        }

        decimal? IDocument.VatAmount
        {
            get { return _vatAmount; }
            set { _vatAmount = value; }
        }

        decimal IDocument.VatableAmount
        {
            get { return _vatableAmount; }
            set { _vatableAmount = value; }
        }

        decimal IDocument.ExemptAmount
        {
            get { return _exemptAmount; }
            set { _exemptAmount = value; }
        }

        decimal IDocument.SubTotal
        {
            get { return _subTotal; }
            set { _subTotal = value; }
        }

        decimal IDocument.TotalAfterDiscount
        {
            get { return _totalAfterDiscount; }
            set { _totalAfterDiscount = value; }
        }

        decimal IDocument.InlineDiscountValue
        {
            get { return _inlineDiscountValue; }
            set { _inlineDiscountValue = value; }
        }

        decimal IDocument.InlineVatValue
        {
            get { return _inlineVatValue; }
            set { _inlineVatValue = value; }
        }

        decimal? IDocument.RoundingAdjustment
        {
            get { return _roundingAdjustment; }
            set { _roundingAdjustment = value; }
        }

        decimal IDocument.Value
        {
            get { return _value; }
            set { _value = value; }
        }

        PartialPaymentMethod? IDocument.PartialPaymentMethod
        {
            get { return _partialPaymentMethod; }
            set { _partialPaymentMethod = value; }
        }

        ICollection<DocumentReference> IDocument.DocumentReferences
        {
            get { return _documentReferences; }
            set { _documentReferences = value; }
        }

        IEnumerable<DocumentReference> IDocument.ReferencedByMe
        {
            get { return _referencedByMe; }
            set { _referencedByMe = value; }
        }

        IEnumerable<DocumentReference> IDocument.ReferencedToMe
        {
            get { return _referencedToMe; }
            set { _referencedToMe = value; }
        }

        int IDocument.RunningNumberType
        {
            get { return _runningNumberType; }
            set { _runningNumberType = value; }
        }

        DateTime? IDocument.RunningModifiedOn
        {
            get { return _runningModifiedOn; }
            set { _runningModifiedOn = value; }
        }

        bool IDocument.Approved
        {
            get { return _approved; }
            set { _approved = value; }
        }

        List<Tuple<IDocument, IMongoDocument>> IDocument.RefDocuments
        {
            get { return _refDocuments; }
            set { _refDocuments = value; }
        }

        DocumentTypes IDocument.DocumentType
        {
            get { return ((IDocument)this).GetDocumentType(); }
        }

        string IDocument.Serial
        {
            get { return DocumentSerial; }
        }

        DocumentTypes IDocument.GetDocumentType()
        {
            return DocumentTypes.FixedAsset;
        }
    }
}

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
        public int DocumentStatus { get; set; }
        public string DocumentStatusString { get; set; }
        public string Document { get; set; }
        public DocumentTypes ReferenceDocumentType { get; set; }
        public long ReferenceId { get; set; }
        public string ReferenceDocumentSerial { get; set; }
        public int RefDocumentStatus { get; set; }
        public string Reference { get; set; }
        public bool IsDelete { get; set; }
    }
}

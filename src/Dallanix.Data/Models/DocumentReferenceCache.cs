/*
 * Flat form of a document reference that holds only ids, serials and type enums for both ends,
 * with no navigation objects, so reading it needs no related rows.
 */
namespace Dallanix.Data.Models
{
    /// <summary>
    /// The cached (Redis) form of a DocumentReference.
    /// </summary>
    public class DocumentReferenceCache
    {
        public long Id { get; set; }
        public DocumentReferenceTypes Type { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public long DocumentId { get; set; }
        public string DocumentSerial { get; set; }
        public DocumentTypes ReferenceDocumentType { get; set; }
        public long ReferenceId { get; set; }
        public string ReferenceDocumentSerial { get; set; }
    }
}

using System;

namespace Dallanix.Data
{
    public partial class AuditLog
    {
        /// <summary>
        /// Each of the four step states below has its own ModifiedOn time, so every step's progress
        /// is timed separately.
        /// </summary>
        public string Guid { get; set; }
        public long CompanyId { get; set; }
        public long CreatedById { get; set; }
        /// <summary>
        /// The DateTime fields are non-nullable, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreatedOn { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public CreateUpdateMode DocumentAction { get; set; }
        public long DocumentId { get; set; }
        public string DocumentIdStr { get; set; }
        public string FailedReason { get; set; }
        public AuditState AuditState { get; set; }
        public DateTime AuditStateModifiedOn { get; set; }
        public DocumentCreateUpdateState DocumentCreateUpdateState { get; set; }
        public DateTime DocumentCreateUpdateStateModifiedOn { get; set; }
        public DocumentElasticsearchState DocumentElasticsearchState { get; set; }
        public DateTime DocumentElasticsearchStateModifiedOn { get; set; }
        public DocumentReferenceRedisState DocumentReferenceRedisState { get; set; }
        public DateTime DocumentReferenceRedisStateModifiedOn { get; set; }
        public DocumentChangeStatusState DocumentChangeStatusState { get; set; }
        public DateTime DocumentChangeStatusStateModifiedOn { get; set; }
        public SourceDocument SourceDocument { get; set; }
    }
}

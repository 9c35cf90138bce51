/*
 * Holds one journal voucher's header. It covers document type, serial with an optional numeric
 * prefix and running number type, date, status, rule compile status, template type, free texts,
 * contact, and stamps for creation, change, approval and voiding. Its line list is carried beside
 * it in memory rather than inside the stored entry.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// Journal voucher. Its lines are BookOfAccount records kept in Mongo; a system entry points
    /// at the business document it was posted for through ReferenceId and ReferenceDocumentType.
    /// </summary>
    public partial class JournalEntry
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public string DocumentSerial { get; set; }
        /// <summary>
        /// The prefix and the running number type are nullable, so an entry may have a serial
        /// string with neither set.
        /// </summary>
        public long? DocumentSerialNoPrefix { get; set; }
        public RunningNumberType? RunningNumberType { get; set; }
        public DateTime DocumentDate { get; set; }
        public JournalEntryStatus Status { get; set; }
        public RuleCompileStatus RuleCompileStatus { get; set; }
        public JournalEntryTemplateType TemplateType { get; set; }
        public long? TransactionNo { get; set; }
        public string Description { get; set; }
        public string DescriptionForeign { get; set; }
        public string Remarks { get; set; }
        public string Note { get; set; }
        public string Reference { get; set; }
        public bool IsSystemDocument { get; set; }
        public long? ReferenceId { get; set; }
        public DocumentTypes? ReferenceDocumentType { get; set; }
        public long? ContactId { get; set; }
        public string ContactName { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public long ModifiedBy { get; set; }
        /// <summary>
        /// The approval and void stamps are nullable, and nothing in this class ties them to
        /// Status.
        /// </summary>
        public DateTime? ApprovedOn { get; set; }
        public long? ApprovedBy { get; set; }
        public DateTime? VoidedOn { get; set; }
        public long? VoidedBy { get; set; }
        public string VoidDescription { get; set; }

        public virtual Contact Contact { get; set; }
        /// <summary>
        /// BsonIgnore makes the MongoDB serializer skip BookOfAccounts, so saving this entry
        /// through the driver leaves its lines out; they need their own reads and writes.
        /// </summary>
        [BsonIgnore]
        public List<BookOfAccount> BookOfAccounts { get; set; }
    }
}

/*
 * Search-index shape of a document, keyed by text ids. It holds the serial, share link, contact
 * and project names in several text variants, notes, and a delete flag.
 */
using System;

namespace Dallanix.Elasticsearch
{
    /// <summary>A document as it is indexed for full-text search.</summary>
    public class DocumentESModel
    {
        public string Id { get; set; }
        /// <summary>
        /// Every id here, including CompanyId and CreatedBy, is stored as text, so numeric ids must
        /// be converted before comparing them.
        /// </summary>
        public string CompanyId { get; set; }
        public string MongoDocumentId { get; set; }
        public string ShareLink { get; set; }
        public string DocumentSerial { get; set; }
        public bool IsDelete { get; set; }
        public string CreatedBy { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// Nullable, so a document can be indexed without a PublishedOn date.
        /// </summary>
        public DateTime? PublishedOn { get; set; }
        public string ContactName { get; set; }
        public string ContactNameICU { get; set; }
        public string ContactNameStandard { get; set; }
        public string Project { get; set; }
        public string ProjectICU { get; set; }
        public string ProjectStandard { get; set; }
        public string Remarks { get; set; }
        public string InternalNotes { get; set; }
    }
}

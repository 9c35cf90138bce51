using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data
{
    /// <summary>
    /// Snapshot of a document carried by an audit log record.
    /// </summary>
    public class SourceDocument
    {
        public string DocumentId { get; set; }
        public List<ProductItem> ProductItems { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;

namespace Dallanix.Data
{
    /// <summary>
    /// One page of documents found by a list query.
    /// </summary>
    public interface IDocumentList
    {
        IEnumerable<DocumentModel<IDocument, IMongoDocument>> List { get; set; }
        IQueryable<IDocument> Query { get; set; }
        int Total { get; set; }
        int CurrentPage { get; set; }
        decimal TotalValue { get; set; }
    }
}

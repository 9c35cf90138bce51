/*
 * One listing page: loaded documents paired with their Mongo bodies, the source query, total
 * count, current page and a summed value.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models.DocumentModels
{
    public class DocumentList : IDocumentList
    {
        public IEnumerable<DocumentModel<IDocument, IMongoDocument>> List { get; set; }
        public IQueryable<IDocument> Query { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal TotalValue { get; set; }
    }
}

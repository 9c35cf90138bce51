using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;

namespace Dallanix.Data
{
    /// <summary>
    /// The data handler of a document table, with the company-scoped list queries of the
    /// document screens.
    /// </summary>
    public interface IDocumentDataHandler<T> : IDataHandler<T> where T : class, IDocument
    {
        /// <summary>
        /// Like Save, except that Delete only marks the documents deleted.
        /// </summary>
        int SaveDocument(CreateUpdateMode mode, params T[] documents);

        /// <summary>
        /// The company's documents that match the query, created by createBy when it is given.
        /// </summary>
        IQueryable<T> GetDocumentQueryable(Company company, DocumentQuery query, long? createBy);

        /// <summary>
        /// The company's documents among the given ids that match the query.
        /// </summary>
        IQueryable<T> GetDocumentQueryable(Company company, long[] ids, DocumentQuery query);

        IDocumentList GetList(Company company, DocumentQuery query, long? createBy, int? currentPage, int? pageSize);

        IDocumentList GetList(Company company, long[] ids, DocumentQuery query, int? currentPage, int? pageSize);

        /// <summary>
        /// The Mongo ids of the company's documents in the given status that match the query.
        /// </summary>
        List<ObjectId> FindByGetKeys(Company company, int documentStatus, DocumentQuery query);

        /// <summary>
        /// The company's documents with the given ids as models holding only the SQL row.
        /// </summary>
        IEnumerable<DocumentModel<IDocument, TaxDocument>> GetDocumentListIdsModels(long companyId, List<long> ids, DocumentQuery query);
    }
}

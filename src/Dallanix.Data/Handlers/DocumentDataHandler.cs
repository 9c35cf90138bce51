using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using MongoDB.Bson;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// The data handler of a document table. The list queries are limited to one company and
    /// take the column filters and sort options of the document query.
    /// </summary>
    public class DocumentDataHandler<T> : DataHandler<T>, IDocumentDataHandler<T> where T : class, IDocument
    {
        public DocumentDataHandler(InvoicingEntities context)
            : base(context)
        {
        }

        public int SaveDocument(CreateUpdateMode mode, params T[] documents)
        {
            if (mode == CreateUpdateMode.Delete || mode == CreateUpdateMode.DELETE)
            {
                foreach (var document in documents)
                {
                    document.IsDelete = true;
                }
                return Save(CreateUpdateMode.Update, documents);
            }
            return Save(mode, documents);
        }

        public IQueryable<T> GetDocumentQueryable(Company company, DocumentQuery query, long? createBy)
        {
            var companyId = company.Id;
            var documents = _context.Set<T>().Where(d => d.CompanyId == companyId);
            if (createBy.HasValue)
            {
                var creator = createBy.Value;
                documents = documents.Where(d => d.CreatedBy == creator);
            }
            // A range narrows the list to the documents published in it, as the search index path
            // does (BaseDocumentLogic.GetElasicSearchFilter).
            if (query.Range > 0)
            {
                var range = Dallanix.Logic.Extensions.SimpleQueryExtensions.ToDateRange(query);
                var from = range.Item1;
                var to = range.Item2;
                documents = documents.Where(d => d.PublishedOn >= from && d.PublishedOn <= to);
            }
            return query.Filter(WithoutDeleted(documents, query));
        }

        public IQueryable<T> GetDocumentQueryable(Company company, long[] ids, DocumentQuery query)
        {
            var companyId = company.Id;
            var idList = ids.ToList();
            var documents = _context.Set<T>().Where(d => d.CompanyId == companyId && idList.Contains(d.Id));
            return query.Filter(WithoutDeleted(documents, query));
        }

        /// <summary>
        /// A list leaves deleted documents out (as the search index does) unless its query filters
        /// on IsDelete itself.
        /// </summary>
        private static IQueryable<T> WithoutDeleted(IQueryable<T> documents, DocumentQuery query)
        {
            var named = query.Filter != null && query.Filter.Any(f => string.Equals(f.ColumnName, "IsDelete", StringComparison.OrdinalIgnoreCase));
            return named ? documents : documents.Where(d => !d.IsDelete);
        }

        public IDocumentList GetList(Company company, DocumentQuery query, long? createBy, int? currentPage, int? pageSize)
        {
            return ToDocumentList(GetDocumentQueryable(company, query, createBy), currentPage, pageSize);
        }

        public IDocumentList GetList(Company company, long[] ids, DocumentQuery query, int? currentPage, int? pageSize)
        {
            return ToDocumentList(GetDocumentQueryable(company, ids, query), currentPage, pageSize);
        }

        public List<ObjectId> FindByGetKeys(Company company, int documentStatus, DocumentQuery query)
        {
            var documents = SimpleQueryExtensions.WhereEqual(GetDocumentQueryable(company, query, null), "Status", documentStatus);
            return documents.Select(d => d.DocumentId).ToList().Select(id => new ObjectId(id)).ToList();
        }

        public IEnumerable<DocumentModel<IDocument, TaxDocument>> GetDocumentListIdsModels(long companyId, List<long> ids, DocumentQuery query)
        {
            return _context.Set<T>()
                .Where(d => d.CompanyId == companyId && ids.Contains(d.Id))
                .ToList()
                .Select(d => new DocumentModel<IDocument, TaxDocument> { Current = d });
        }

        /// <summary>
        /// The requested page of the documents, with the count of all of them (the logic totals their value). Without a
        /// page number or size every document is listed as page 1.
        /// </summary>
        private IDocumentList ToDocumentList(IQueryable<T> documents, int? currentPage, int? pageSize)
        {
            IDocumentList result = new DocumentList();
            result.Query = documents;
            result.Total = documents.Count();
            result.CurrentPage = currentPage ?? 1;
            // The attachments are loaded with the rows: the list shows them.
            var rows = currentPage.HasValue && pageSize.HasValue
                ? documents.Skip((currentPage.Value - 1) * pageSize.Value).Take(pageSize.Value).Include("Gallery.Media").ToList()
                : documents.Include("Gallery.Media").ToList();
            result.List = rows.Select(d => new DocumentModel<IDocument, IMongoDocument> { Current = d }).ToList();
            return result;
        }
    }
}

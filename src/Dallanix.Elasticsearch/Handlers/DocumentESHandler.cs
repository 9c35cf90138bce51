/*
 * Indexes document bodies into one index per document type and searches them. Add names the index
 * from a DocumentTypes value, while SearchDocument names it from the class name of TDocument, so
 * both reach the same index only when those names match ignoring case. Searches always filter on
 * company and delete flag, optionally on creator and a publishedOn range, then match free text
 * across six fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Elasticsearch.Interfaces;
using Nest;

namespace Dallanix.Elasticsearch.Handlers
{
    /// <summary>
    /// Keeps documents in one index per document type ("document-{type}"), filtered by the
    /// current company.
    /// </summary>
    public class DocumentESHandler : IDocumentESHandler<DocumentESModel>
    {
        private readonly ICurrentProfile _currentProfile;

        public DocumentESHandler(ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
        }

        public bool IsTakeEs()
        {
            return ElasticsearchSettings.IsEnabled();
        }

        public void Add(DocumentTypes documentType, DocumentESModel model)
        {
            ElasticsearchSettings.CreateClient().Index(model, i => i.Index(IndexName(documentType.ToString())).Id(model.Id));
        }

        public IEnumerable<TDocument> SearchDocument<TDocument>(bool isDelete, string searchText, long? createBy, DateTime? startDate, DateTime? endDate, int size) where TDocument : class
        {
            // The company id is sent as text here, whereas the contact and product handlers send
            // it as a number.
            var companyId = _currentProfile.Company.Id.ToString();
            var filters = new List<Func<QueryContainerDescriptor<TDocument>, QueryContainer>>
            {
                q => q.Term("companyId", companyId),
                q => q.Term("isDelete", isDelete)
            };
            if (createBy.HasValue)
            {
                filters.Add(q => q.Term("createdBy", createBy.Value.ToString()));
            }
            // With only one date given, the other bound is null and NEST leaves that side of the
            // range open; e.g. only startDate finds everything published on or after it.
            if (startDate.HasValue || endDate.HasValue)
            {
                filters.Add(q => q.DateRange(r => r.Field("publishedOn").GreaterThanOrEquals(startDate).LessThanOrEquals(endDate)));
            }
            // Blank text matches every document that passes the filters; otherwise a default
            // multi_match over the six listed fields is scored by relevance and at most size hits
            // return.
            var response = ElasticsearchSettings.CreateClient().Search<TDocument>(s => s
                .Index(IndexName(typeof(TDocument).Name))
                .Size(size)
                .Query(q => q.Bool(b => b
                    .Filter(filters)
                    .Must(m => string.IsNullOrWhiteSpace(searchText)
                        ? m.MatchAll()
                        : m.MultiMatch(mm => mm
                            .Fields(f => f.Field("documentSerial").Field("contactName").Field("project").Field("reference").Field("remarks").Field("internalNotes"))
                            .Query(searchText))))));
            return response.Documents.ToList();
        }

        private static string IndexName(string documentType)
        {
            // Elasticsearch index names must be lowercase; e.g. a type named "SalesOrder" gives
            // "document-salesorder".
            return "document-" + documentType.ToLowerInvariant();
        }
    }
}

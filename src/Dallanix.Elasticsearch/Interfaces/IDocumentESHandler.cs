using System;
using System.Collections.Generic;
using Dallanix.Data;

namespace Dallanix.Elasticsearch.Interfaces
{
    public interface IDocumentESHandler<T> where T : class
    {
        /// <summary>True when the search index is switched on (setting "ElasticsearchEnabled").</summary>
        bool IsTakeEs();

        void Add(DocumentTypes documentType, T model);

        /// <summary>
        /// The documents of the current company of type TDocument that match the text, at most size.
        /// </summary>
        IEnumerable<TDocument> SearchDocument<TDocument>(bool isDelete, string searchText, long? createBy, DateTime? startDate, DateTime? endDate, int size) where TDocument : class;
    }
}

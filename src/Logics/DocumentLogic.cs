using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// The base of a logic kept over one document table T: it tells the company's websocket
    /// clients of a changed or deleted document, as the document logics do (DataChanged and
    /// DataChangedAll, Base64 of camelCase JSON), and builds the list query of a set of ids.
    /// </summary>
    public abstract class DocumentLogic<T> where T : class, IDocument
    {
        protected ICurrentProfile _currentProfile;
        protected IWebSocket _webSocket;

        /// <summary>
        /// Sends the document's list row. A failed send is logged; the saved change stands.
        /// </summary>
        public void EnqueueMessage(object document, MessageMode messageMode)
        {
            try
            {
                var json = JsonConvert.SerializeObject(document, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
                var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                var companyId = _currentProfile.Company.Id.ToString();
                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, companyId, MessageTag.DataChanged, messageMode, data).Wait();
                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, companyId, MessageTag.DataChangedAll, messageMode, data).Wait();
            }
            catch (Exception e)
            {
                Logger.Write("Document saved but can't refresh on ui.");
                Logger.Write(e);
            }
        }

        /// <summary>
        /// Sends only the id and type, as a deleted document can no longer be listed.
        /// </summary>
        public void EnqueueMessage(long documentId, MessageMode messageMode)
        {
            EnqueueMessage(new { documentId, docType = typeof(T).GetDocumentType() }, messageMode);
        }

        /// <summary>
        /// A list query whose rows are the documents of the given ids.
        /// </summary>
        protected DocumentQuery _getDocumentQuery(IEnumerable<long> ids)
        {
            var query = new DocumentQuery { Filter = new List<FilterOptions>(), SortBy = new List<SortOptions>() };
            query.Filter.Add(new FilterOptions { ColumnName = "bracketstart", ColumnPredicateOperator = PredicateOperator.OR });
            query.Filter.AddRange(ids.Select(id => new FilterOptions { ColumnName = "Id", ObjectValue = id, ColumnPredicateOperator = PredicateOperator.Equal }));
            query.Filter.Add(new FilterOptions { ColumnName = "bracketend", ColumnPredicateOperator = PredicateOperator.OR });
            return query;
        }
    }
}

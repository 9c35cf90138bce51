/*
 * Declares document logic in two layers. The non-generic IDocumentLogic deletes by ids, changes
 * statuses, reads starting number, month, year and prefix values, and enqueues messages.
 * IDocumentLogic<T> adds create, update, upgrade, queries, contact lookup, serial numbering and
 * success callbacks for documents of type T. Several calls pair a synchronous method with a
 * Task-returning one.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentLogic
    {
        bool Delete(List<long> ids);

        Task<bool> DeleteAsync(List<long> ids);

        /// <summary>
        /// Keys are long ids and values are typed as System.Enum, so a value of any enum type is
        /// accepted.
        /// </summary>
        bool ChangeStatus(Dictionary<long, Enum> _statuses);

        Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses);

        bool BatchChangeStatus(DocumentTypes documentType, List<IDocument> document, Dictionary<long, Enum> _statuses);

        DateTime? GetRunningNumberModifiedOn();

        long GetStartingNumber();

        /// <summary>
        /// Starting month and year are nullable ints, so callers must handle null.
        /// </summary>
        int? GetStartingMonth();

        int? GetStartingYear();

        string GetPrefix();

        /// <summary>
        /// isRef defaults to false. The other overload takes the IDocument itself instead of an id.
        /// </summary>
        IDocumentResult EnqueueMessage(long documentId, MessageMode messageMode, DocumentTypes docType, bool isRef = false);

        IDocumentResult EnqueueMessage(IDocument document, MessageMode messageMode, DocumentTypes docType);
    }
    public interface IDocumentLogic<T> : IDocumentLogic
    {
        bool CreateUpdate(CreateUpdateMode _mode, T _document, bool updateElasticSearch = true);
        Task<bool> CreateUpdateAsync(CreateUpdateMode _mode, T _document, bool updateElasticSearch = true);

        Contact GetContactById(long contactId);

        Task<Contact> GetContactByIdAsync(long contactId);

        void OnCreateUpdateSuccess(CreateUpdateMode _mode, T _document);

        bool Upgrade(T _document);

        Task<bool> UpgradeAsync(T _document);

        void OnUpgradeSuccess(T _document, DocumentTypes _toDocumentType);

        /// <summary>
        /// Only document and previousStatus are required. createUpdateMode defaults to Update and
        /// oldDocument defaults to null.
        /// </summary>
        void OnChangeStatusSuccess(IDocument document, int previousStatus, CreateUpdateMode createUpdateMode = CreateUpdateMode.Update, IDocument oldDocument = null);

        /// <summary>
        /// A supplied IQueryable&lt;IDocument&gt; stays deferred, so filters applied to it run only
        /// when it is enumerated.
        /// </summary>
        IDocumentList FindBy(DocumentQuery _searchQuery, IQueryable<IDocument> _queryable = null, bool useReadUncommit = false);

        IDocumentListResult FindResultBy(DocumentQuery _searchQuery, IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false);

        Task<IDocumentListResult> FindResultByAsync(DocumentQuery _searchQuery, IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false);

        Task<IDocumentListResult> SearchResultByAsync(DocumentQuery _searchQuery, IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false);

        Task<decimal> FindTotalBy(DocumentQuery _searchQuery);

        IList<T> FindByContact(long id, DocumentQuery _searchQuery);

        /// <summary>
        /// documentDate is passed by ref, so the implementation can reassign it and the caller sees
        /// the new value.
        /// </summary>
        string GetLastDocumentSerial(ref DateTime documentDate);

        Task<string> GetLastDocumentSerialAsync(ref DateTime documentDate);
        List<StockCard> OverSoldProduct
        {
            get; set;
        }
        bool CompileRules
        {
            get; set;
        }
    }
}

/*
 * Pairs relational document rows with their Mongo JSON bodies for querying, and gathers
 * payment-related references. FindBy builds a page of documents, either from a caller-supplied
 * queryable or from the data handler, inside a transaction scope. GetMongoDocument then attaches
 * each row's JSON by matching DocumentId to the Mongo Id. FindPartialPaymentsRef collects
 * partial-payment and deposit references in both directions, following a second hop through the
 * reference service. The remaining methods filter by id and company, rebuild a model for
 * accounting rules, or wrap deletion in a finished task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Transactions;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using Dallanix.Logic.Interfaces;
using Core.Interface;
using Core;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson> where T : class, IDocument where TJson : class, IMongoDocument, new()
    {
        #region "FindBy"
        /// <summary>
        /// When a queryable is given, _searchQuery is not read, so filtering comes only from the
        /// queryable. Otherwise _searchQuery must be non-null, since its page fields are passed on.
        /// </summary>
        public virtual IDocumentList FindBy(DocumentQuery _searchQuery, IQueryable<IDocument> _queryable = null, bool useReadUncommit = false)
        {
            long? _createBy;
            IDocumentList _documentList;
            _createBy = GetCreateBy();
            // Isolation is ReadUncommitted only when useReadUncommit is true; every other call
            // reads at ReadCommitted.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, new System.Transactions.TransactionOptions() { IsolationLevel = (useReadUncommit) ? IsolationLevel.ReadUncommitted : IsolationLevel.ReadCommitted }))
            {
                if (_queryable != null)
                {
                    _documentList = new DocumentList();
                    _documentList.Query = _queryable;
                    // Count and ToList each enumerate the queryable, so it is evaluated twice.
                    // Total is the full count, CurrentPage is fixed at 1 and all rows are loaded,
                    // with no paging.
                    _documentList.Total = _queryable.Count();
                    _documentList.CurrentPage = 1;
                    List<DocumentModel<IDocument, IMongoDocument>> _innerDocList = new List<DocumentModel<IDocument, IMongoDocument>>();
                    _innerDocList.AddRange(_queryable.ToList().Select(a => new DocumentModel<IDocument, IMongoDocument>() { Current = a }));
                    _documentList.List = _innerDocList; 
                }
                else
                {
                    _documentList = _documentDataHandler.GetList(_currentProfile.Company, _searchQuery, _createBy, _searchQuery.CurrentPage, _searchQuery.PageSize);
                }
            }

            // The JSON bodies are attached after the transaction scope has been disposed, so the
            // Mongo read happens outside it.
            return GetMongoDocument(_documentList);
        }

        private IDocumentList GetMongoDocument(IDocumentList _documentListModel)
        {
            
            // new ObjectId throws on any DocumentId that is not a valid 24-character hex string,
            // so one bad id fails the whole list.
            var _objList = _documentListModel.List.Select(d => new ObjectId(d.Current.DocumentId)).ToList();
            IList<TJson> _mongoList = _mongoHandler.FindDocuments(_objList);

            _documentListModel.List.ToList().ForEach(doc =>
            {
                // The match compares the Mongo Id as a string with DocumentId. A row with no match
                // keeps CurrentJson unchanged, and the list is scanned twice for each row: once to
                // test, then once to take the match.
                if (_mongoList.Where(m => m.Id.ToString() == doc.Current.DocumentId).FirstOrDefault() != null)
                {
                    doc.CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.Current.DocumentId).First();
                }
            });

            return _documentListModel;
        }

        /// <summary>
        /// Combines references pointing to this document that are partial payments or deposits with
        /// references reached through documents this one points to.
        /// </summary>
        private List<DocumentReference> FindPartialPaymentsRef(bool isPartialQT, InvoicingEntities context, List<DocumentReference> docRefToMe, List<DocumentReference> docRefByMe)
        {
            List<DocumentTypes> _docBLINVCINVTypes = new List<DocumentTypes>()
            {
                DocumentTypes.INVOICE2,
                DocumentTypes.INVOICE,
                DocumentTypes.QUOTATION
            };

            Func<DocumentReference, bool> docIsPartialRefQT = c => {
                // For example, with _documentType RECEIVE, a PARTIAL_PAYMENT reference from an
                // INVOICE qualifies. For any other document type it qualifies only when
                // isPartialQT is true.
                return (_documentType == DocumentTypes.RECEIVE || isPartialQT)
                                    && (c.Type == DocumentReferenceTypes.PARTIAL_PAYMENT && _docBLINVCINVTypes.Contains(c.DocumentType));
            };
            Func<DocumentReference, bool> docIsPartialRefINV = c => {
                return c.Type == DocumentReferenceTypes.PARTIAL_PAYMENT_2 && c.DocumentType == DocumentTypes.INVOICE2RECEIVE;
            };
            Func<DocumentReference, bool> docIsDepositRef = c => {
                return (c.Type == DocumentReferenceTypes.DEPOSIT || c.Type == DocumentReferenceTypes.DEPOSIT_2) && _docBLINVCINVTypes.Contains(c.DocumentType);
            };

            var result = docRefToMe.Where(c => docIsPartialRefQT(c) || docIsPartialRefINV(c) || docIsDepositRef(c)).ToList();

            // This is the second hop: for each PARTIAL_PAYMENT reference this document makes to a
            // RECEIVE, fetch the references those receives hold toward this document's type.
            var filteredDocRefByMe = docRefByMe.Where(c => c.Type == DocumentReferenceTypes.PARTIAL_PAYMENT && c.ReferenceDocumentType == DocumentTypes.RECEIVE).ToList();
            if (filteredDocRefByMe != null && filteredDocRefByMe.Count() > 0)
            {
                long[] referenceIdFromInvoiceArray = filteredDocRefByMe.Select(d => d.ReferenceId).ToArray();
                List<DocumentReference> refToMeFromInvoice = _documentReferenceService.GetRefDocs(referenceIdFromInvoiceArray, DocumentTypes.RECEIVE, this._documentType).ToList();
                result.AddRange(refToMeFromInvoice);
            }

            // This is the same second hop for PARTIAL_PAYMENT_2 references to INVOICE documents.
            // Results are appended without removing duplicates of direct references.
            filteredDocRefByMe = docRefByMe.Where(c => c.Type == DocumentReferenceTypes.PARTIAL_PAYMENT_2 && c.ReferenceDocumentType == DocumentTypes.INVOICE).ToList();
            if (filteredDocRefByMe != null && filteredDocRefByMe.Count() > 0)
            {
                long[] referenceIdFromInvoiceArray = filteredDocRefByMe.Select(d => d.ReferenceId).ToArray();
                List<DocumentReference> refToMeFromInvoice = _documentReferenceService.GetRefDocs(referenceIdFromInvoiceArray, DocumentTypes.INVOICE, this._documentType).ToList();
                result.AddRange(refToMeFromInvoice);
            }
            return result;
        }
        private static bool _IsPartialFromINV(DocumentTypes _docType)
        {
            return _docType == DocumentTypes.INVOICE2RECEIVE;
        }

        private static bool _IsPartialFromQT(IDocumentModel<IDocument,IMongoDocument> _doc, DocumentTypes _docType)
        {
            // Only _docType decides the result. It accepts the same three types the deposit and
            // partial-payment filters above accept.
            return (_docType == DocumentTypes.INVOICE || _docType == DocumentTypes.INVOICE2 || _docType == DocumentTypes.QUOTATION);
        }

        #endregion

        #region "Find"
        public List<T> Find(List<long> ids)
        {
            // Returns only ids that are not deleted and belong to the current company. Unknown ids
            // are dropped silently, and the result's order comes from the data handler, not from
            // ids.
            return _documentDataHandler.FindList(c => ids.Contains(c.Id) && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id).ToList();
        }

        #endregion

        #region "OnChangeStatusSuccess"
        public void OnChangeStatusSuccess(IDocument _document, int previousStatus, CreateUpdateMode createUpdateMode = CreateUpdateMode.DRAFT | CreateUpdateMode.VALIDATED, IDocument oldDocument = null)
        {
            // The cast to T below throws InvalidCastException if _document is a different
            // IDocument implementation.
            var _jsonDoc = _mongoHandler.FindDocument(new ObjectId(_document.DocumentId));

            var _documentModel = new DocumentModel<T, TJson>() { Current = (T)_document , CurrentJson = _jsonDoc };
            // Document and JsonDocument mirror Current and CurrentJson, so the accounting rules
            // see the same objects through either pair.
            _documentModel.Document = _documentModel.Current;
            _documentModel.JsonDocument = _documentModel.CurrentJson;
            _handleAccountingRules(createUpdateMode, _documentModel, previousStatus);
        }

        #endregion

        #region DeleteDocuments
        public Task<bool> DeleteAsync(List<long> ids)
        {
            // Delete runs synchronously on the calling thread. The task is already complete when
            // returned, and an exception from Delete is thrown directly rather than stored in the
            // task.
            return Task.FromResult(Delete(ids));
        }
        #endregion
    }
}

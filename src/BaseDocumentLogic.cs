/*
 * Serves list searches and status totals for one document type, combining a SQL data handler, a
 * Mongo store and an optional Elasticsearch handler. Subclasses choose one of two constructors:
 * the longer one wires the inventory, ledger, socket and full-text handlers, and the shorter one
 * leaves them unset. FindResultByAsync sends a query to FindResultByElasticSearch when the
 * full-text handler is present and enabled and a "name" filter exists. That path falls back to
 * FindResultBy when its filters give it nothing to search on. Both paths finish in PrepareDocument
 * and differ in the _isDB flag they pass. FindTotalBy sums Mongo totals, but only for statuses the
 * subclass lists in StatusIntFoCalTotalSum.
 */
using System;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.CurrentProfile;
using Dallanix.Logic.Interfaces.Service;
using System.Collections.Generic;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.GeneralLedger;
using System.Threading.Tasks;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Core.Interface;
using System.Linq;
using Dallanix.Logic.Helpers;
using MongoDB.Driver;
using Dallanix.Logic.Models;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Exceptions;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.WebSocket;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch;

namespace Dallanix.Logic
{
    /// <summary>
    /// abstract base class for serving logic of document entities,
    /// base class handling DI of data handlers and common logic entity like product and contact
    /// </summary>
    /// <typeparam name="T">IDocument implementation like RequestForQuotation</typeparam>
    /// <typeparam name="TJson">IMongoDocument implementation</typeparam>
    public abstract partial class BaseDocumentLogic<T, TJson> where T : class, IDocument where TJson : class, IMongoDocument, new()
    {
        #region Member Declaration

        public List<StockCard> OverSoldProduct { get; set; }

        protected DocumentTypes _documentType;
        protected IDocumentDataHandler<T> _documentDataHandler;
        protected IMongoDataHandler<TJson, IMongoDBContext> _mongoHandler;
        protected ICurrentProfile _currentProfile;
        protected IDocumentSerialService<T> _documentSerialService;
        protected IDataHandler<CompanyUser> _companyUserHandler;
        protected IProductService _productService;
        protected IContactService _contactService;
        protected IInventoryAdapter _inventoryAdapter;
        protected IDocumentReferenceService _documentReferenceService;
        protected IRulesComplierService<T, TJson> _rulesComplierService;
        protected IProductInventoryLogic _productInventoryLogic;
        protected ChartOfAccountLogic _chartOfAccountLogic;
        public bool CompileRules { get; set; }
        protected IWebSocket _webSocket;
        /// <summary>
        /// Stays null under the shorter constructor, which is why FindResultByAsync checks it
        /// before choosing the full-text path.
        /// </summary>
        protected IDocumentESHandler<DocumentESModel> _documentESHandler;
        protected IRedisDashboardsService _redisDashboardsService;
        protected IDocumentLogic<IDocumentModel<T, TJson>> _documentLogic;
        #endregion

        #region Constructors

        /// <summary>
        /// DI constructor
        /// </summary>
        /// <param name="currentProfile"></param>
        /// <param name="documentType"></param>
        /// <param name="dataHandler"></param>
        /// <param name="mongoHandler"></param>
        /// <param name="documentSerialService"></param>
        /// <param name="companyUserHandler"></param>
        /// <param name="rulesComplierService"></param>
        /// <param name="contactService"></param>
        /// <param name="productService"></param>
        /// <param name="productInventoryLogic"></param>
        /// <param name="documentReferenceService"></param>
        /// <param name="inventoryAdapter"></param>
        public BaseDocumentLogic(
            ICurrentProfile currentProfile,
            DocumentTypes documentType,
            IDocumentDataHandler<T> dataHandler,
            IMongoDataHandler<TJson, IMongoDBContext> mongoHandler,
            IDocumentSerialService<T> documentSerialService,
            IDataHandler<CompanyUser> companyUserHandler,
            IProductService productService,
            IContactService contactService,
            IDocumentReferenceService documentReferenceService,
            IInventoryAdapter inventoryAdapter,
            IRulesComplierService<T, TJson> rulesComplierService,
            IProductInventoryLogic productInventoryLogic,
            ChartOfAccountLogic chartOfAccountLogic,
            IWebSocket webSocket,
            IDocumentESHandler<DocumentESModel> documentESHandler,
            IRedisDashboardsService redisDashboardsService)
        {
            // Both constructors start with rule compilation switched on; callers can turn it off
            // later through the public setter.
            CompileRules = true;
            _documentType = documentType;
            _currentProfile = currentProfile;
            _documentDataHandler = dataHandler;
            _chartOfAccountLogic = chartOfAccountLogic;
            _mongoHandler = mongoHandler;
            _documentSerialService = documentSerialService;
            _companyUserHandler = companyUserHandler;
            _productService = productService;
            _contactService = contactService;
            _inventoryAdapter = inventoryAdapter;
            _documentReferenceService = documentReferenceService;
            _rulesComplierService = rulesComplierService;
            _productInventoryLogic = productInventoryLogic;
            _webSocket = webSocket;
            _documentESHandler = documentESHandler;
            _redisDashboardsService = redisDashboardsService;
        }

        /// <summary>
        /// Shorter constructor for documents without inventory, ledger, socket or full-text
        /// features; those fields stay null, so members using them fail for such subclasses,
        /// while FindResultByAsync searches SQL.
        /// </summary>
        public BaseDocumentLogic(
            ICurrentProfile currentProfile,
            DocumentTypes documentType,
            IDocumentDataHandler<T> dataHandler,
            IMongoDataHandler<TJson, IMongoDBContext> mongoHandler,
            IDocumentSerialService<T> documentSerialService,
            IDataHandler<CompanyUser> companyUserHandler,
            IProductService productService,
            IContactService contactService,
            IDocumentReferenceService documentReferenceService,
            IRedisDashboardsService redisDashboardsService)
        {
            // Besides the inventory, ledger, socket and full-text fields, _rulesComplierService
            // and _chartOfAccountLogic are not assigned here either.
            CompileRules = true;
            _documentType = documentType;
            _currentProfile = currentProfile;
            _documentDataHandler = dataHandler;
            _mongoHandler = mongoHandler;
            _documentSerialService = documentSerialService;
            _companyUserHandler = companyUserHandler;
            _productService = productService;
            _contactService = contactService;
            _documentReferenceService = documentReferenceService;
            _redisDashboardsService = redisDashboardsService;
        }
        #endregion

        /// <summary>
        /// convert int to string status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public abstract string GetStatusString(int status);

        /// <summary>
        /// A/R , A/P
        /// </summary>
        /// <returns></returns>
        protected abstract List<int> StatusIntFoCalTotalSum();

        #region Public Method

        /// <summary>
        /// FindResultByAsync is method for choose using ES serach or SQL using in screen ListDocumentViewModel and DocumentLinkedModal 
        /// </summary>
        /// <param name="_searchQuery">simplequery</param>
        /// <param name="_queryableDoc">IQueryable IDocument</param>
        /// <returns>Task<IDocumentListResult></returns>
        public Task<IDocumentListResult> FindResultByAsync(DocumentQuery _searchQuery,
            IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false)
        {

            // The null check makes this false for subclasses built with the shorter constructor,
            // so they always take the SQL path.
            bool isTakeEs = _documentESHandler != null && _documentESHandler.IsTakeEs();
            bool isHaveEsColumn = false;
            if (_searchQuery.Filter != null && _searchQuery.Filter.Count > 0)
            {
                // This match is case-sensitive, unlike GetElasicSearchFilter, which lowercases
                // column names; a filter on "Name" therefore routes to SQL here.
                isHaveEsColumn = _searchQuery.Filter.Where(a => a.ColumnName == "name").Count() > 0;
            }

            // Both branches run synchronously on the caller's thread; Task.FromResult only wraps
            // the finished result, so the returned task is already complete.
            if (isTakeEs && isHaveEsColumn)
                return Task.FromResult(FindResultByElasticSearch(_searchQuery, _queryableDoc, isPartialQT, useReadUncommit));
            else
                return Task.FromResult(FindResultBy(_searchQuery, _queryableDoc, isPartialQT, useReadUncommit));
        }

        /// <summary>
        /// Always searches SQL, whatever the full-text settings or filters, so callers can bypass
        /// the Elasticsearch routing.
        /// </summary>
        public Task<IDocumentListResult> SearchResultByAsync(DocumentQuery _searchQuery,
            IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false)
        {

            return Task.FromResult(FindResultBy(_searchQuery, _queryableDoc, isPartialQT, useReadUncommit));
        }

        /// <summary>
        /// FindBy document in documentlistcontroller use to sum totals
        /// </summary>
        /// <param name="_searchQuery"></param>
        /// <returns></returns>
        public Task<decimal> FindTotalBy(DocumentQuery _searchQuery)
        {
            // Task.Run moves the SQL key lookup and the Mongo aggregation onto the thread pool, so
            // the caller gets a pending task.
            return Task.Run(() =>
            {
                var _statuss = StatusIntFoCalTotalSum();
                // The status is cast to byte and then widened to int for Contains; a status that
                // the subclass does not list returns 0 without touching either store.
                var status = (byte)_searchQuery.DocumentStatus;
                decimal result = 0;
                if (_statuss.Contains(status))
                {
                    // SQL supplies only the keys of documents matching the company, status and
                    // query; the amounts themselves are read from Mongo next.
                    var docsId = _documentDataHandler.FindByGetKeys(_currentProfile.Company, _searchQuery.DocumentStatus, _searchQuery);

                    // Grouping by CompanyId and taking the first group gives one sum; e.g.
                    // documents with totals 100, 250 and 50 give 400, and no documents leave the
                    // group null.
                    var sumhere = _mongoHandler.FindDocuments(docsId).GroupBy(c => c.CompanyId).Select(c => new { amount = c.Sum(v => v.Total) }).FirstOrDefault();

                    if (sumhere != null)
                    {
                        result = sumhere.amount;
                    }
                }
                return result;

            });
        }

        /// <summary>
        /// FindResultByElasticSearch same as FindResultBy but firness the search in ES system first
        /// </summary>
        /// <param name="_searchQuery"></param>
        /// <param name="_queryableDoc"></param>
        /// <param name="isPartialQT"></param>
        /// <returns></returns>
        public virtual IDocumentListResult FindResultByElasticSearch(DocumentQuery _searchQuery,
            IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false, bool useReadUncommit = false)
        {
            if (_searchQuery != null)
            {
                bool isdelete = false;
                string searchText = string.Empty;
                DateTime? startDate = null;
                DateTime? endDate = null;
                // The helper fills the delete flag, search text and date window, and it returns
                // true once at least one of them was given.
                var isCanSearchWithEs = GetElasicSearchFilter(_searchQuery, out isdelete, out searchText, out startDate, out endDate);
                if (isCanSearchWithEs)
                {
                    long? createBy = GetCreateBy();
                    // Hits are capped at 500, and each hit's Id is converted to long so it can be
                    // used as a SQL key; the creator filter comes from the subclass.
                    var _ids = _documentESHandler.SearchDocument<T>(isdelete, searchText, createBy, startDate, endDate, 500).Select(a => Convert.ToInt64(a.Id)).ToArray();

                    // SQL reloads the matched ids for the current company and applies paging via
                    // CurrentPage and PageSize, so paging happens after the 500-hit cap.
                    var eslist = _documentDataHandler.GetList(_currentProfile.Company, _ids, _searchQuery, _searchQuery.CurrentPage, _searchQuery.PageSize);
                    // Merges the Mongo-held details into the SQL rows before the list is prepared
                    // for display.
                    eslist = GetMongoDocument(eslist);
                    // Unlike the SQL path, this passes false for _isDB.
                    return PrepareDocument(eslist, _searchQuery, false, _queryableDoc, isPartialQT);
                }
            }
            // Reached when the query is null or carries no name, delete or date filter, so the
            // plain SQL search serves it instead.
            return this.FindResultBy(_searchQuery, _queryableDoc, isPartialQT, useReadUncommit);
        }

        private bool GetElasicSearchFilter(DocumentQuery _searchQuery, out bool isdelete, out string searchText, out DateTime? startDate, out DateTime? endDate)
        {
            isdelete = false;
            searchText = string.Empty;
            startDate = null;
            endDate = null;
            if (_searchQuery != null)
            {
                bool isCanSearch = false;
                var createBy = GetCreateBy();
                if (_searchQuery.Filter != null)
                {
                    // Column names are compared in lower case here, so "Name" and "NAME" both
                    // match; only the first matching filter is used.
                    var _nameTagqueryOptions = _searchQuery.Filter.Where(a => a.ColumnName.ToLower() == "name").FirstOrDefault();
                    var _isdeleteqQueryOptions = _searchQuery.Filter.Where(a => a.ColumnName.ToLower() == "isdelete").FirstOrDefault();
                    
                    if (_isdeleteqQueryOptions != null)
                    {
                        // Only the exact string "true" sets the flag; "True" or "1" leave isdelete
                        // false, but the filter still enables the search.
                        isdelete = _isdeleteqQueryOptions.ColumnValue == "true" ? true : false;
                        isCanSearch = true;
                    }

                    // The name value becomes the full-text search string as given; an empty value
                    // still enables the search, with empty text.
                    if (_nameTagqueryOptions != null)
                    {
                        searchText = _nameTagqueryOptions.ColumnValue;

                        isCanSearch = true;
                    }

                }
                // A positive Range turns into a start and end date via ToDateRange; e.g. a query
                // with only a range and no filters still searches Elasticsearch with empty text.
                if (_searchQuery.Range > 0)
                {
                    var dataRange = _searchQuery.ToDateRange();
                    startDate = dataRange.Item1;
                    endDate = dataRange.Item2;
                    isCanSearch = true;
                }

                return isCanSearch;
            }
            return false;
        }
        /// <summary>
        /// Find a list of Document in SQL  
        /// </summary>
        /// <param name="_searchQuery"></param>
        /// <param name="_queryableDoc"></param>
        /// <returns></returns>
        public virtual IDocumentListResult FindResultBy(DocumentQuery _searchQuery,
            IQueryable<IDocument> _queryableDoc = null,
            bool isPartialQT = false
            , bool useReadUncommit = false)
        {
            // FindBy runs the SQL query and receives useReadUncommit; that flag does not reach the
            // Elasticsearch path's SQL reload.
            IDocumentList _documentsList = this.FindBy(_searchQuery, _queryableDoc, useReadUncommit);
            // The SQL path marks the result as read from the database, which the full-text path does not.
            return PrepareDocument(_documentsList, _searchQuery, _isDB: true, _queryableDoc, isPartialQT);
        }
        #endregion

        /// <summary>
        /// The value is passed to the Elasticsearch search as a creator filter; null is allowed by
        /// the signature.
        /// </summary>
        protected abstract long? GetCreateBy();
        public abstract DateTime? GetRunningNumberModifiedOn();
    }
}

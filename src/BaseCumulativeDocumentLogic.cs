/*
 * Base logic for documents that gather other documents (tax invoices, credit notes, debit notes)
 * into one batch. CreateUpdateBatchDocument runs the whole save. It first reads the references
 * that already point at this document. It then runs the shared base handlers in a fixed order and
 * builds new references from the saved product items. From the old and new references it works out
 * which gathered documents were kept and which were dropped. Derived classes supply the abstract
 * hooks that apply partial-payment rules and change the status of the gathered documents.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Core.Extensions;
using Core.Interface;

namespace Dallanix.Logic
{
    public abstract class BaseCumulativeDocumentLogic<T, TJson> : BaseDocumentLogic<T, TJson> where T : class, IDocument where TJson : class, Dallanix.Data.Mongo.IMongoDocument, new()
    {
        /// <summary>
        /// Implementations must assign refItems, because it is an out parameter. The caller skips
        /// null entries in refItems and sends an update message for every other entry. The "all"
        /// lists are the included ids followed by the excluded ids, with duplicates removed.
        /// </summary>
        protected abstract void ChangeCumulativeReferenceStatus(out List<IDocument> refItems, IDocumentModel<T, TJson> document, List<long> allRefInvIds, List<long> allRefCnIds, List<long> allRefDnIds, List<long> includedRefInvIds,  List<long> excludedRefInvIds);


        public abstract bool UpgradeBatchDocument(IDocumentModel<T, TJson> _document);
        public abstract System.Threading.Tasks.Task<bool> UpgradeBatchDocumentAsync(IDocumentModel<T, TJson> _document);

        /// <summary>
        /// Called only on Update when the document uses cumulative partial payment. It runs before
        /// the new references are written, and allRefInvIds includes invoices dropped from the
        /// batch.
        /// </summary>
        public abstract void HandleBatchPartial(CreateUpdateMode mode, T receipt, List<long> allRefInvIds);
        /// <summary>
        /// Called only on Create with cumulative partial payment, before any of the base handlers
        /// have run.
        /// </summary>
        public abstract void HandleCreateBatchPartial(IDocumentModel<T, TJson> _document);

        public BaseCumulativeDocumentLogic(ICurrentProfile currentProfile, DocumentTypes documentType, IDocumentDataHandler<T> dataHandler, IMongoDataHandler<TJson, IMongoDBContext> mongoHandler, IDocumentSerialService<T> documentSerialService, IDataHandler<CompanyUser> companyUserHandler, IProductService productService, IContactService contactService, IDocumentReferenceService documentReferenceService, IInventoryAdapter inventoryAdapter, IRulesComplierService<T, TJson> rulesComplierService, ProductInventoryLogic productInventoryLogic, ChartOfAccountLogic chartOfAccountLogic, IWebSocket webSocket, IDocumentESHandler<DocumentESModel> documentESHandler, IRedisDashboardsService redisDashboardsService)
           : base( currentProfile,  documentType, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService,  inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESHandler, redisDashboardsService)
        {
        }

        /// <summary>
        /// Lighter overload that passes the base class no inventory adapter, rules compiler,
        /// product inventory, chart of accounts, web socket or search handler.
        /// </summary>
        public BaseCumulativeDocumentLogic(ICurrentProfile currentProfile, DocumentTypes documentType, IDocumentDataHandler<T> dataHandler, IMongoDataHandler<TJson, IMongoDBContext> mongoHandler, IDocumentSerialService<T> documentSerialService, IDataHandler<CompanyUser> companyUserHandler, IProductService productService, IContactService contactService, IDocumentReferenceService documentReferenceService,  IRedisDashboardsService redisDashboardsService)
           : base(currentProfile, documentType, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, redisDashboardsService)
        {

        }

        /// <summary>
        /// The work runs synchronously and the result is wrapped, so the task is already complete
        /// when returned. An exception from the save is thrown to the caller directly rather than
        /// placed in the task.
        /// </summary>
        public virtual Task<bool> CreateUpdateBatchDocumentAsync(CreateUpdateMode _mode, IDocumentModel<T, TJson> _document,bool updateElasticSearch = true)
        {
            return Task.FromResult(CreateUpdateBatchDocument(_mode, _document, updateElasticSearch));
        }

        public virtual bool CreateUpdateBatchDocument(CreateUpdateMode _mode, IDocumentModel<T, TJson> document,bool updateElasticSearch = true)
        {
            var refmeDoc = _documentReferenceService.GetReferringToMe(document.Current).ToList();

            List<DocumentReference> allRefInv = null;
            List<DocumentReference> allRefCn = null;
            List<DocumentReference> allRefDn = null;

            if (_mode == CreateUpdateMode.Update)
            {
                // Throws FlowAdvanceException when a linked record blocks the update, so nothing
                // below runs.
                IsUpgradable(document);
            }

            if (refmeDoc.Count() > 0)
            {
                allRefInv = refmeDoc.Where(c => c.Type == DocumentReferenceTypes.Create && c.ReferenceDocumentType == DocumentTypes.TaxInvoice).ToList();
                allRefCn = refmeDoc.Where(c => c.Type == DocumentReferenceTypes.Create && c.ReferenceDocumentType == DocumentTypes.CreditNote).ToList();

                allRefDn = refmeDoc.Where(c => c.Type == DocumentReferenceTypes.Create && c.ReferenceDocumentType == DocumentTypes.DebitNote).ToList();
            }

            if (_mode == CreateUpdateMode.Create)
            {
                var partialPayment = document.Current.PartialPaymentMethod;
                if (partialPayment == PartialPaymentMethod.CumulativePartialPayment)
                {
                    HandleCreateBatchPartial(document);
                }
            }


            // Stays false unless the current document implements ICumulativeDocument; the flag
            // only affects the Mongo handler.
            var isBatchMode = false;

            if (document.Current is ICumulativeDocument)
            {
                isBatchMode = ((ICumulativeDocument)document.Current).IsBatchDocument;
            }


            // Each handler returns the model that the next one takes, so the order matters. The
            // serial is assigned only after the SQL handler, and only for Create and PreSave.
            document = _handleSalesName(_mode, document);
            document = _handleContact(_mode, document);

            document = _handleRefDocumentItem(_mode, document);

            document = _handleMongoDocument(_mode, document, isBatchMode);

            document = _handleAttachment(_mode, document);

            document = _handleSqlDocument(_mode, document);

            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.PreSave)
            {
                document = _handleUpdateDocumentSerial(document);
            }

            var mongoDoc = document.CurrentJson as MongoDocument;
            var newDocRefs = new List<DocumentReference>();

            //  เนื่องจาก Invoice refer PO ได้แค่ตัวเดียว บิลเก่า ๆ refType เลยเป็น Reference เสมอ
            var partial = document.Current.PartialPaymentMethod;
            // For example, a document using CumulativePartialPayment links its items as
            // PartialCumulativePayment; any other method links them as Reference.
            var refType = partial == PartialPaymentMethod.CumulativePartialPayment ? DocumentReferenceTypes.PartialCumulativePayment : DocumentReferenceTypes.Reference;

            // One link per product item, so two items from the same invoice give two links.
            // DocumentId and DocumentType are read with .Value, so every item must carry them. A
            // missing PartialAmount is stored as 0.
            mongoDoc.ProductItems.ForEach(item =>
            {
                var newDocRef = new DocumentReference()
                {
                    ReferenceId = item.DocumentId.Value,
                    ReferenceDocumentSerial = item.DocumentSerial,
                    ReferenceDocumentType = item.DocumentType.Value,
                    DocumentId = document.Current.Id,
                    DocumentSerial = document.Current.DocumentSerial,
                    DocumentType = document.Current.GetDocumentType(),
                    CompanyId = _currentProfile.Company.Id,
                    Type = refType,
                    PartialPaymentTotalAmount = item.PartialAmount.GetValueOrDefault(0)
                };

                newDocRefs.Add(newDocRef);
            });

            var includedRefInvIds = newDocRefs.Where(x => x.ReferenceDocumentType == DocumentTypes.TaxInvoice).Select(s => s.ReferenceId).ToList();
            var includedRefCnIds = newDocRefs.Where(x => x.ReferenceDocumentType == DocumentTypes.CreditNote).Select(s => s.ReferenceId).ToList();
            var includedRefDnIds = newDocRefs.Where(x => x.ReferenceDocumentType == DocumentTypes.DebitNote).Select(s => s.ReferenceId).ToList();

            // Excluded ids were linked before this save but have no item now. For example, old
            // links to invoices 1, 2 and 3 with new items from 2, 3 and 4 give included [2,3,4]
            // and excluded [1].
            var excludedRefInvIds = allRefInv == null ? new List<long>() : allRefInv.Where(c => !includedRefInvIds.Contains(c.ReferenceId)).Select(s => s.ReferenceId).ToList();
            var excludedRefCnIds = allRefCn == null ? new List<long>() : allRefCn.Where(c => !includedRefCnIds.Contains(c.ReferenceId)).Select(s => s.ReferenceId).ToList();
            var excludedRefDnIds = allRefDn == null ? new List<long>() : allRefDn.Where(c => !includedRefDnIds.Contains(c.ReferenceId)).Select(s => s.ReferenceId).ToList();

            // Continuing the example, the result is [2,3,4,1]: included ids first, then excluded
            // ones, with no repeats.
            var allRefInvIds = includedRefInvIds.Union(excludedRefInvIds).ToList(); //invoiceTables
            var allRefCnIds = includedRefCnIds.Union(excludedRefCnIds).ToList();
            var allRefDnIds = includedRefDnIds.Union(excludedRefDnIds).ToList();

            if (_mode == CreateUpdateMode.Update)
            {
                if (document.Current.PartialPaymentMethod == PartialPaymentMethod.CumulativePartialPayment)
                {
                    HandleBatchPartial(_mode, document.Current, allRefInvIds);
                }
            }

            // The new links are written only after the old snapshot and the included and excluded
            // sets have been worked out.
            _documentReferenceService.Add(document.Current, newDocRefs, refType);

            // The current entity is detached before the gathered documents are changed through the
            // same data handler's context.
            _documentDataHandler.Detached(document.Current);

            // The status hook runs only when at least one tax invoice is involved. A batch of only
            // credit or debit notes never reaches ChangeCumulativeReferenceStatus.
            if (allRefInvIds.Count() > 0)
            {
                //  handle cumulative receipt
                var ctx = _documentDataHandler.Context();

                List<IDocument> refItems;
                ChangeCumulativeReferenceStatus(out refItems, document, allRefInvIds, allRefCnIds, allRefDnIds, includedRefInvIds, excludedRefInvIds);

                foreach (var i in refItems)
                {
                    // Null entries returned by the hook are skipped. Each other entry is queued as
                    // an update under its own document type.
                    if (i is null == false)
                    {
                        EnqueueMessage(i, MessageMode.Update, i.GetDocumentType());
                    }
                }
            }



            // PreSave does not count as success, so the success hook runs only for Create and
            // Update.
            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.Update)
            {
                OnCreateUpdateSuccess(_mode, document);
            }


            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.PreSave)
            {
                if (_documentESHandler.IsTakeEs())
                {
                    DocumentESModel documentESModel = MapElasticModel(document.Current, document.CurrentJson);

                    _documentESHandler.Add(_documentType, documentESModel);
                }
            }


            // The single & gives the same result as && here, because both sides are plain
            // booleans. Passing updateElasticSearch as false skips the sync for this update.
            if ((_mode == CreateUpdateMode.Update) & updateElasticSearch)
            {
                SendMessageUpdateES(document.Current, document.CurrentJson);
            }

            // Always returns true; a failure is reported only by an exception.
            return true;
        }

        /// <summary>
        /// Only items typed PurchaseOrder are checked. Their ids are looked up in this company's
        /// undeleted Invoice records, read without tracking. An item list with no such items
        /// passes.
        /// </summary>
        private void IsUpgradable(IDocumentModel<T, TJson> upgradableDocument)
        {
            var isUpgradable = true;

            var mongoDoc = upgradableDocument.CurrentJson as MongoDocument;

            var newDocRefs = new List<long>();
            mongoDoc.ProductItems.ForEach(item =>
            {
                if (item.DocumentType.Value == DocumentTypes.PurchaseOrder)
                {
                    newDocRefs.Add(item.DocumentId.Value);
                }
            });

            foreach (var item in _documentDataHandler.Context().Invoice.AsNoTracking().Where(c =>
                    c.CompanyId == _currentProfile.Company.Id &&
                    newDocRefs.Contains(c.Id) &&
                    c.IsDelete == false
                ).ToList())
            {
                // Any Void, Cancelled or RejectByApprover record blocks the update; the loop still
                // finishes before the throw.
                if (item.Status == InvoiceStatus.Void || item.Status == InvoiceStatus.Cancelled || item.Status == InvoiceStatus.RejectByApprover)
                {
                    isUpgradable = false;
                }
                else if (item.Status == InvoiceStatus.Completed)
                {
                    // A Completed record blocks the update only when this document is a TaxInvoice
                    // and the record already has a ReferenceWithBalance link of TaxInvoice type.
                    var mode = upgradableDocument.Current.GetDocumentType();

                    var refItems = _documentReferenceService.GetReferringByMe(item).ToList();

                    if (mode == DocumentTypes.TaxInvoice)
                    {
                        if (refItems.Where(d => d.Type == DocumentReferenceTypes.ReferenceWithBalance && d.DocumentType == DocumentTypes.TaxInvoice).Count() > 0)
                        {
                            isUpgradable = false;
                        }
                    }
                }
            }

            if (isUpgradable == false)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentIsNotUpgradable, MessageTypes.Error, "This documet was in read only status, it cannot be created.", null, null);
            }
        }

        /// <summary>
        /// Returns null by default, so callers must handle null unless a derived class overrides
        /// this.
        /// </summary>
        public virtual IBatchDocumentService<TDocument, TDocument2> GetBatchDocumentService<TDocument, TDocument2>()
            where TDocument : class, IDocument
            where TDocument2 : class, IDocument
            => null;


    }
}

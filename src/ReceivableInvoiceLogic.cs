/*
 * Manages receivable invoices on top of a shared document base class, where each invoice row is
 * paired with a MongoDB JSON document. Status changes load each invoice and, for cancellations,
 * run the accounting rules. The changed invoices are then saved in one batch, an edit message is
 * queued per invoice, and the dashboard cache is cleared. Upgrades pick their path from the
 * invoice's first document reference and may hand off to a quotation upgrade service.
 * Running-number settings are read from the current company's preferences.
 */
using AutoMapper;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    public class ReceivableInvoiceLogic : BaseDocumentLogic<ReceivableInvoice, MongoDocument>
        , IDocumentLogic<IDocumentModel<ReceivableInvoice, MongoDocument>>
    {
        /// <summary>
        /// Upgrade uses this only when the invoice's first reference is a Quotation.
        /// </summary>
        private IUpgradeDocumentService<ReceivableInvoice, Quotation, MongoDocument, MongoDocument> _upgradeReceivableInvoiceByQuotation;

        /// <summary>
        /// Tags the base logic with DocumentTypes.ReceivableInvoice and keeps the quotation upgrade
        /// service for Upgrade.
        /// </summary>
        public ReceivableInvoiceLogic(
            ICurrentProfile currentProfile
            , IDocumentDataHandler<ReceivableInvoice> dataHandler
            , IProductService productService
            , IDocumentReferenceService documentReferenceService
            , IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler
            , IDataHandler<CompanyUser> companyUserHandler
            , IDocumentSerialService<ReceivableInvoice> documentSerialService
            , IContactService contactService
            , IDataHandler<ReceivableInvoice> ReceivableInvoiceHandler
            , IUpgradeDocumentService<ReceivableInvoice, Quotation, MongoDocument, MongoDocument> upgradeReceivableInvoiceByQuotation
            , IInventoryAdapter inventoryAdapter
            , IRulesComplierService<ReceivableInvoice, MongoDocument> rulesComplierService
            , ProductInventoryLogic productInventoryLogic
            , ChartOfAccountLogic chartOfAccountLogic
            , IWebSocket webSocket
            , IDocumentESHandler<DocumentESModel> documentESModel
            , IRedisDashboardsService redisDashboardsService
            )
          : base(currentProfile, DocumentTypes.ReceivableInvoice, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService
                , inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            _upgradeReceivableInvoiceByQuotation = upgradeReceivableInvoiceByQuotation;
        }

        /// <summary>
        /// Does all the work synchronously in ChangeStatus and returns an already completed task
        /// holding its result.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        /// <summary>
        /// Save runs only after every id has been found, so an unknown or deleted id throws before
        /// anything is saved. Returns true only when the saved count equals the number of
        /// dictionary entries; for example, three ids with two rows saved gives false.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> _statuses)
        {
            var document = new List<ReceivableInvoice>();
            _statuses.ToList().ForEach(pair =>
            {
                // Deleted invoices count as missing here.
                var doc = _documentDataHandler.Find(c => c.Id == pair.Key && !c.IsDelete);

                if (doc == null)
                {
                    throw new Exception("Document does not exists.");
                }

                doc.Status = (ReceivableInvoiceStatus)pair.Value;

                _setDeletePartialReference((ReceivableInvoiceStatus)pair.Value, ref doc);

                // Only a change to Cancelled triggers the accounting rules, in Modify mode, with
                // an empty MongoDocument as the JSON part and the invoice's creator as the user.
                if (doc.Status == ReceivableInvoiceStatus.Cancelled)
                {
                    var _currentJsonDocument = new MongoDocument();
                    _handleAccountingRules(CreateUpdateMode.Modify, new DocumentModel<ReceivableInvoice, MongoDocument>() { Current = doc, CurrentJson = _currentJsonDocument }, doc.CreateBy);
                }

                document.Add(doc);
            });

            // Saves all changed invoices in a single call rather than one at a time.
            int result = _documentDataHandler.Save(CreateUpdateMode.Modify, document.ToArray());

            document.ForEach(doc =>
            {
                // Messages are queued only after the save, so each describes the stored state.
                EnqueueMessage(doc, MessageMode.Edit, DocumentTypes.ReceivableInvoice);
            });

            // Clears the cached dashboard data, since status changes can alter dashboard figures.
            _redisDashboardsService.Remove();

            return result == _statuses.Count;
        }

        private void _setDeletePartialReference(ReceivableInvoiceStatus status, ref ReceivableInvoice item)
        {
            
        }

        /// <summary>
        /// Loads the contact with its ReceivableInvoice navigation, fetches all their Mongo
        /// documents in one query, then pairs each invoice with the document whose Id string equals
        /// its DocumentId.
        /// </summary>
        public IList<IDocumentModel<ReceivableInvoice, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var documents = _contactService.GetContact(id, nav => nav.ReceivableInvoice).ReceivableInvoice.ToList();
            var _result = new List<IDocumentModel<ReceivableInvoice, MongoDocument>>();
            // Each DocumentId must be a valid ObjectId string, or the ObjectId constructor throws.
            var _mongoList = _mongoHandler.FindDocuments(documents.Select(d => new ObjectId(d.DocumentId)).ToList());
            documents.ForEach(doc =>
            {
                _result.Add(new DocumentModel<ReceivableInvoice, MongoDocument>
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });

            return _result;
        }

        public bool Duplicate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This getter and the four after it read the invoice running-number settings from the
        /// current company's preferences.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.ReceivableInvoiceRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.ReceivableInvoiceStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.ReceivableInvoiceStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.ReceivableInvoiceStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.ReceivableInvoicePrefix;
        }

        /// <summary>
        /// A number with no matching ReceivableInvoiceStatus member comes back as its digits, for
        /// example "99".
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((ReceivableInvoiceStatus)status).ToString();
        }

        /// <summary>
        /// Marks the source invoice Upgraded through ChangeStatus, which also saves it, queues a
        /// message and clears the dashboard cache. Throws when the saved count does not match.
        /// </summary>
        public void OnUpgradeSuccess(IDocumentModel<ReceivableInvoice, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            if (!ChangeStatus(new Dictionary<long, Enum> { { _document.Current.Id, ReceivableInvoiceStatus.Upgraded } }))
            {
                throw new Exception("Document cannot change status.");
            }
        }

        /// <summary>
        /// Runs Upgrade synchronously and wraps its result in a completed task.
        /// </summary>
        public Task<bool> UpgradeAsync(IDocumentModel<ReceivableInvoice, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        /// <summary>
        /// Chooses the path from the first entry in DocumentReferences. It always returns true, and
        /// for reference types not listed it leaves the status unchanged.
        /// </summary>
        public bool Upgrade(IDocumentModel<ReceivableInvoice, MongoDocument> _document)
        {
            var _upgradeSource = _document.Current.DocumentReferences.FirstOrDefault();
            switch (_upgradeSource.ReferenceDocumentType)
            {
                case DocumentTypes.Quotation:
                    _document.Current.Status = ReceivableInvoiceStatus.WaitingForPayment;
                    // Sets the status before the call, so the upgrade service gets an invoice
                    // already in WaitingForPayment.
                    _upgradeReceivableInvoiceByQuotation.CreateUpgrade(this, _document);
                    break;
                case DocumentTypes.DeliveryNoteWithoutTax:
                    _document.Current.Status = ReceivableInvoiceStatus.WaitingForPayment;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns the user's id only when the user may see their own invoices but not all of them.
        /// With CanAccessAll set, or with neither permission, it returns null.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var _permissions = _currentProfile.GetPermissions();
            var createBy = (long?)_currentProfile.User.Id;

            if (_permissions[ModulePermissionAdvance.ReceivableInvoice_CanAccessAllDocument] ||
                !_permissions[ModulePermissionAdvance.ReceivableInvoice_CanAccessSelfDocument])
            {
                createBy = null;
            }

            return createBy;
        }

        /// <summary>
        /// Lists every ReceivableInvoiceStatus value as an int except Cancelled, so cancelled
        /// invoices are left out of the status list used for total sums.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(ReceivableInvoiceStatus))
                       .Cast<int>()
                       .Where(c => c != (int)ReceivableInvoiceStatus.Cancelled).ToList();
        }
    }
}

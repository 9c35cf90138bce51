/*
 * Manages purchase-order documents on top of BaseDocumentLogic: batch status changes, a contact's
 * orders paired with their Mongo bodies, numbering settings read from company preferences, and
 * upgrade from a quotation. ChangeStatus loads each order within the current company, saves the
 * whole batch in one call, clears the dashboard cache and enqueues one update message per order.
 * Upgrade hands the order to the quotation upgrade service only when its first reference is a
 * quotation, and OnUpgradeSuccess marks the order Complete through ChangeStatus. GetCreateBy and
 * StatusIntFoCalTotalSum give the base class a creator filter from view permissions and the status
 * values other than Deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.WebSocket;
using MongoDB.Bson;
using DocumentReference = Dallanix.Data.DocumentReference;
using Dallanix.CurrentProfile;
using Core.Interface;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Dallanix.Data.Models;

namespace Dallanix.Logic
{
    /// <summary>
    /// Each order is a relational PurchaseOrder row plus a MongoDocument body, linked by the row's
    /// DocumentId, which holds the Mongo ObjectId as a string.
    /// </summary>
    public class PurchaseOrderLogic : BaseDocumentLogic<PurchaseOrder, MongoDocument>,
        IDocumentLogic<IDocumentModel<PurchaseOrder, MongoDocument>>
    {
        private IUpgradeDocumentService<PurchaseOrder, Data.Quotation, MongoDocument, MongoDocument> _upgradePurchaseOrderByQuotation;

        /// <summary>
        /// Passes null in the base constructor's rules-compiler slot, where WithholdingTaxLogic
        /// passes its IRulesComplierService.
        /// </summary>
        public PurchaseOrderLogic(ICurrentProfile currentProfile
            , IDocumentDataHandler<PurchaseOrder> dataHandler
            , IProductService productService
            , IDocumentReferenceService documentReferenceService
            , Data.Interfaces.MongoDocument.IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler
            , IDataHandler<CompanyUser> companyUserHandler
            , IDocumentSerialService<PurchaseOrder> documentSerialService
            , IContactService contactService
            , IInventoryAdapter inventoryAdapter
            , IUpgradeDocumentService<PurchaseOrder, Data.Quotation, MongoDocument, MongoDocument> upgradePurchaseOrderByQuotation
            , ProductInventoryLogic productInventoryLogic
            , ChartOfAccountLogic chartOfAccountLogic
            , IWebSocket webSocket
            , IDocumentESHandler<DocumentESModel> documentESModel
            , IRedisDashboardsService redisDashboardsService
            ) : base(currentProfile, DocumentTypes.PurchaseOrder, dataHandler, mongoHandler, documentSerialService,
            companyUserHandler
            , productService, contactService, documentReferenceService, inventoryAdapter, null, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            this._documentReferenceService = documentReferenceService;
            this._upgradePurchaseOrderByQuotation = upgradePurchaseOrderByQuotation;
        }

        /// <summary>
        /// ChangeStatus runs synchronously before the task is built, so a missing document throws
        /// from this call itself rather than from the returned task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }
        public bool ChangeStatus(Dictionary<long, Enum> _statuses)
        {
            List<PurchaseOrder> document = new List<PurchaseOrder>();
            _statuses.ToList().ForEach(pair =>
            {
                // The lookup is limited to the current company and skips soft-deleted rows; one
                // unknown id throws before Save runs, so this method saves none of the batch.
                var purchaseOrder = _documentDataHandler.Find(c => c.Id == pair.Key && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);
                if (purchaseOrder == null)
                {
                    throw new Exception("Document does not exists.");
                }

                purchaseOrder.Status = (PurchaseOrderStatus)pair.Value;
                _setDeletePartialReference((PurchaseOrderStatus)pair.Value, ref purchaseOrder);
                document.Add(purchaseOrder);
            });

            // All updated orders go to the data handler in a single Save call, and the dashboard
            // cache is cleared and the update messages queued only after it returns.
            var ret = _documentDataHandler.Save(CreateUpdateMode.Update, document.ToArray());
            _redisDashboardsService.Remove();
            document.ForEach(doc => EnqueueMessage(doc, MessageMode.Update, DocumentTypes.PurchaseOrder));
            // True only when Save reports one result per requested id; for two ids and a return of
            // 1 this gives false, and the saved row stays saved.
            return ret == _statuses.Count;

        }

        private void _setDeletePartialReference(PurchaseOrderStatus status, ref PurchaseOrder item)
        {
        }
        public IList<IDocumentModel<PurchaseOrder, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            List<PurchaseOrder> referenceDoc = _contactService.GetContact(id, nav => nav.PurchaseOrder).PurchaseOrder.ToList();
            List<IDocumentModel<PurchaseOrder, MongoDocument>> _result = new List<IDocumentModel<PurchaseOrder, MongoDocument>>();
            // Fetches all Mongo bodies in one query by turning each DocumentId string into an
            // ObjectId; a DocumentId that is not a valid ObjectId string makes that constructor
            // throw.
            var _mongoList = _mongoHandler.FindDocuments(referenceDoc.Select(d => new ObjectId(d.DocumentId)).ToList());

            referenceDoc.ForEach(doc =>
            {
                // Each row is paired with the fetched body whose Id text equals its DocumentId;
                // First throws if no fetched body matches.
                _result.Add(new DocumentModel<PurchaseOrder, MongoDocument>
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });
            return _result;
        }

        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseOrderRunningNumberModifiedOn;
        }
        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseOrderStartingNumber;
        }
        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseOrderStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseOrderStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseOrderPrefix;
        }

        /// <summary>
        /// An int outside PurchaseOrderStatus still casts, and ToString then gives the number
        /// itself, so an undefined value such as 99 returns "99".
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((PurchaseOrderStatus)status).ToString();
        }

        public void OnUpgradeSuccess(IDocumentModel<PurchaseOrder, MongoDocument> _document
            , DocumentTypes _toDocumentType)
        {
            //Mark Document to Complete (means this document is upgrading)
            var statusResult = ChangeStatus(new Dictionary<long, Enum> { { _document.Current.Id, PurchaseOrderStatus.Complete } });
            if (!statusResult)
            {
                throw new Exception("Document cannot change status.");
            }
        }

        public Task<bool> UpgradeAsync(IDocumentModel<PurchaseOrder, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }
        /// <summary>
        /// FirstOrDefault gives null when there are no references, and the upgrade is then
        /// skipped. Only a quotation as the first reference triggers an upgrade; any
        /// other type still returns true.
        /// </summary>
        public bool Upgrade(IDocumentModel<PurchaseOrder, MongoDocument> _document)
        {
            // The ?. operators make a null DocumentReferences list act like an empty one, so
            // neither case throws.
            var referenceDoc = _document.Current.DocumentReferences?.FirstOrDefault();

            if (referenceDoc?.ReferenceDocumentType == DocumentTypes.Quotation)
            {
                _upgradePurchaseOrderByQuotation.CreateUpgrade(this, _document);
            }

            return true;
        }
        /// <summary>
        /// Returns the user's id only when the own-records permission is set and the full-view
        /// permission is not: VIEW_PURCHASEORDER true gives null; false with VIEW_PURCHASEORDER_OWN
        /// true gives the id; both false also gives null.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var permissions = _currentProfile.GetPermissions();
            long? createByUserId = _currentProfile.User.Id;

            if (permissions[ModulePermissionAdvance.VIEW_PURCHASEORDER])
            {
                return null;
            }
            else if (permissions[ModulePermissionAdvance.VIEW_PURCHASEORDER_OWN] == false)
            {
                return null;
            }
            return createByUserId;
        }

        /// <summary>
        /// Lists every PurchaseOrderStatus value as an int except Deleted; Cast&lt;int&gt; on the
        /// boxed values works only while the enum's underlying type is int.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(PurchaseOrderStatus)).Cast<int>().Where(c => c != (int)PurchaseOrderStatus.Deleted).ToList();
        }
    }
}

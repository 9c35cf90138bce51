/*
 * Handles purchase documents for the current company: changing their status, listing those tied to
 * a contact, upgrading them from a supplier-invoice reference and supplying numbering and filter
 * settings to the shared document base class. A status change reads the stored record, may swap
 * the requested status depending on existing supplier invoices, and checks inventory before
 * saving. After a successful save it applies inventory changes and raises the base-class
 * status-change hook. It then clears the dashboard cache and queues a sync message. The record and
 * its JSON counterpart are paired through the record's DocumentId.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.WebSocket;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    public class PurchaseLogic : BaseDocumentLogic<Purchase, MongoDocument>, IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>, IDocumentLogic
    {
        /// <summary>
        /// Used only by Upgrade, which passes this logic and the purchase model to it.
        /// </summary>
        private IUpgradeDocumentService<Purchase, PurchaseOrder, MongoDocument, MongoDocument> _upgradePurchaseByPurchaseOrder;
        /// <summary>
        /// Queried in ChangeStatus to learn whether a supplier invoice already references the
        /// purchase.
        /// </summary>
        private IDataHandler<SupplierInvoice> _dataHandlerSupplierInvoice;
        /// <summary>
        /// Used to return the collected amount to a petty cash fund when a petty-cash purchase's
        /// payment details are cleared.
        /// </summary>
        private IBankTransferService _bankTransferService;
        public PurchaseLogic(ICurrentProfile currentProfile, IDocumentDataHandler<Purchase> dataHandler, IProductService productService, IDocumentReferenceService documentReferenceService, IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler, IDataHandler<CompanyUser> companyUserHandler, Interfaces.Service.IDocumentSerialService<Purchase> documentSerialService, IContactService contactService, IInventoryAdapter inventoryAdapter, IUpgradeDocumentService<Purchase, PurchaseOrder, MongoDocument, MongoDocument> upgradePurchaseByPurchaseOrder, GeneralLedger.IRulesComplierService<Purchase, MongoDocument> rulesComplierService, ProductInventoryLogic productInventoryLogic, ChartOfAccountLogic chartOfAccountLogic, IWebSocket webSocket, IDocumentESHandler<DocumentESModel> documentESModel, IDataHandler<SupplierInvoice> dataHandlerSupplierInvoice, IRedisDashboardsService redisDashboardsService, IBankTransferService bankTransferService)
            : base(currentProfile, DocumentTypes.Purchase, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            _upgradePurchaseByPurchaseOrder = upgradePurchaseByPurchaseOrder;
            _dataHandlerSupplierInvoice = dataHandlerSupplierInvoice;
            _bankTransferService = bankTransferService;
        }

        /// <summary>
        /// Runs synchronously and wraps the result in an already completed task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            // Only the first record returned is changed below, yet every returned record is passed
            // to Save.
            var documentIds = statusList.Select(s => s.Key).ToList();
            var listDb = Find(documentIds);
            var document = listDb.FirstOrDefault();

            // Fails when none of the requested ids match a stored purchase.
            if (document == null)
                throw new Exception("Document does not exists.");

            // Value
            var statusValue = statusList
                .Where(c => c.Key == document.Id)
                .Select(s => (PurchaseStatus)s.Value)
                .FirstOrDefault();
            //chunck supplierInvoice
            if (statusValue == PurchaseStatus.Completed || statusValue == PurchaseStatus.PartiallyDelivered)
            {
                // Looks for a live supplier invoice of the current company whose reference points
                // at this purchase.
                var duplicateBillDocument = _dataHandlerSupplierInvoice.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ReferenceDocumentId == document.Id && c.ReferenceDocumentType == DocumentTypes.Purchase);

                // With an invoice present, Completed is stored as PartiallyPaid, while
                // PartiallyDelivered is refused with a display-only error.
                if (statusValue == PurchaseStatus.Completed && duplicateBillDocument != null)
                {
                    statusValue = PurchaseStatus.PartiallyPaid;
                }
                else if (statusValue == PurchaseStatus.PartiallyDelivered && duplicateBillDocument != null)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentHasRefSuplierInvoice, MessageTypes.OnlyDisplay, ExceptionCode.DocumentHasRefSuplierInvoice.ToString());
                }
            }

            // The old status is kept because later branches depend on the transition, not only on
            // the new value.
            var previousStatus = document.Status;
            document.Status = statusValue;

            // Filled only on the inventory paths, with the same record and JSON as both current
            // and document views.
            var _document = new DocumentModel<Purchase, MongoDocument>();
            IList<MongoProductInventory> inventoryList = null;
            // Inventory is touched when entering PartiallyDelivered, or when going from
            // PartiallyDelivered to Completed.
            if (statusValue == PurchaseStatus.PartiallyDelivered || (statusValue == PurchaseStatus.Completed && previousStatus == PurchaseStatus.PartiallyDelivered))
            {
                var jsonDocument = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));

                _document.Current = document;
                _document.CurrentJson = jsonDocument;
                _document.Document = _document.Current;
                _document.JsonDocument = _document.CurrentJson;

                if (statusValue == PurchaseStatus.PartiallyDelivered)
                {
                    // Inventory is checked before the save, but it is applied only after the save
                    // succeeds.
                    inventoryList = _handleCheckInventory(CreateUpdateMode.Reject, _document);
                }
                else
                {
                    inventoryList = _handleCheckInventory(CreateUpdateMode.Create, _document);
                }
            }
            // จ่ายเงินแล้ว
            if (statusValue == PurchaseStatus.Completed || statusValue == PurchaseStatus.PartiallyPaid && previousStatus == PurchaseStatus.Paid)
            {
                if (document.MethodPayment == PaymentMethod.PettyCash)
                {
                    // A null PettyCashId is sent as 0 together with the collected amount.
                    _bankTransferService.ReceivePaymentPettyCash(document.PettyCashId != null ? (long)document.PettyCashId : 0, document.Collected);
                }
                //พอแสดงค่าแล้ว ต้องลบ เพราะถ้าพิมพ์ในเอกสาร selectbox จะเพิ่ม
                document.MethodPayment = null;
                // Every payment field is reset so the record no longer carries payment details;
                // numeric amounts become 0 and the rest become null.
                document.DatePayment = null;
                document.Charge = null;
                document.Tax = null;
                document.Collected = 0;
                document.PaymentWithHeld = 0;
                document.Remarks = null;
                document.CheckNumber = null;
                document.CheckBankId = null;
                document.TransferBankId = null;
                document.CheckDatePaid = null;
                document.BankAccountNumber = null;
            }
            // Success means Save reported at least one record written.
            bool result = _documentDataHandler.Save(CreateUpdateMode.Update, listDb.ToArray()) > 0;
            // Leaving Paid calls the hook with the old status in Reject mode. By precedence, the
            // PartiallyPaid half of this check does not test result.
            if (result && document.Status == PurchaseStatus.Completed && previousStatus == PurchaseStatus.Paid ||
                (document.Status == PurchaseStatus.PartiallyPaid && previousStatus == PurchaseStatus.Paid))
            {
                OnChangeStatusSuccess(document, (int)previousStatus, CreateUpdateMode.Reject);
            }
            else if (result)
            {
                // The status is passed as its own previous one, so a purchase approved (or set back from void)
                // has its payable posted as one saved approved does.
                if (document.Status == PurchaseStatus.PartiallyDelivered || document.Status == PurchaseStatus.Completed)
                {
                    // Example: a save to Completed from PartiallyDelivered calls the hook with
                    // Completed as both the new and the previous status, in Update mode.
                    OnChangeStatusSuccess(document, (int)document.Status, CreateUpdateMode.Update);
                }
            }

            if (result && inventoryList != null)
            {
                // PartiallyDelivered deletes this purchase's inventory rows. Completed writes the
                // list produced by the earlier check.
                if (statusValue == PurchaseStatus.PartiallyDelivered)
                {
                    _productInventoryLogic.DeleteProductInventory(document.Id, _documentType);
                }
                else
                {
                    _handleUpdateInventory(CreateUpdateMode.Create, _document, inventoryList.ToArray());
                }

            }
            // Runs whether or not the save succeeded.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.WorkerUpdateRemoveSync, DocumentTypes.Purchase);
            return result;
        }

        private void _setDeletePartialReference(PurchaseStatus status, ref Purchase item)
        {

        }

        public IList<IDocumentModel<Purchase, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            // Loads the contact with its purchases navigation and pairs each purchase with its
            // JSON document, fetched in a single batch call.
            var contact = _contactService.GetContact(id, nav => nav.Purchase).Purchase;
            var _dataList = contact.ToList();

            var _result = new List<IDocumentModel<Purchase, MongoDocument>>();

            var _mongoList = _mongoHandler.FindDocuments(_dataList.Select(d => new ObjectId(d.DocumentId)).ToList());

            _dataList.ForEach(doc =>
            {
                _result.Add(new DocumentModel<Purchase, MongoDocument>()
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });

            return _result;
        }

        /// <summary>
        /// These getters read the purchase running-number settings straight from the current
        /// company's preferences.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.PurchaseStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.PurchasePrefix;
        }

        public override string GetStatusString(int status)
        {
            // Casts the stored integer to PurchaseStatus, so an undefined value yields its number
            // as text.
            return ((PurchaseStatus)status).ToString();
        }

        public void OnUpgradeSuccess(IDocumentModel<Purchase, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
        }

        public Task<bool> UpgradeAsync(IDocumentModel<Purchase, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        /// <summary>
        /// Uses only the first reference. When it is a supplier invoice, the purchase is set
        /// Completed before the upgrade service is called. The method always returns true.
        /// </summary>
        public bool Upgrade(IDocumentModel<Purchase, MongoDocument> _document)
        {
            var ReferenceDocument = _document.Current.DocumentReferences.FirstOrDefault();

            if (ReferenceDocument.ReferenceDocumentType == DocumentTypes.SupplierInvoice)
            {
                _document.Current.Status = PurchaseStatus.Completed;
                _upgradePurchaseByPurchaseOrder.CreateUpgrade(this, _document);
            }
            return true;
        }

        protected override long? GetCreateBy()
        {
            var permissions = _currentProfile.GetPermissions();
            var createBy = (long?)_currentProfile.User.Id;

            // Administrators, and users without document management, get null; everyone else gets
            // their own user id.
            if (permissions[ModulePermissionAdvance.DocumentManagementAdministration] || !permissions[ModulePermissionAdvance.DocumentManagement])
                createBy = null;
            return createBy;
        }

        protected override List<int> StatusIntFoCalTotalSum()
        {
            // Returns every PurchaseStatus value except PartiallyDelivered as integers, so those
            // purchases are left out of the total sum.
            return Enum.GetValues(typeof(PurchaseStatus)).Cast<int>().Where(c => c != (int)PurchaseStatus.PartiallyDelivered).ToList();
        }
    }
}

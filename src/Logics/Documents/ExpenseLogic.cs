/*
 * Manages expense documents on top of the shared document logic, where each expense pairs a
 * relational row with a Mongo JSON document, and adds expense-specific steps around the base save,
 * status and delete flows. Saves through the overridden CreateUpdate run the base save and then a
 * fixed-asset step, and _handleExpenseItem adds the matching asset step before Add and Edit.
 * ChangeStatus works on the first loaded document of the request: it may switch a pending status
 * to its supplier-invoice variant, clears payment fields when an expense goes back to pending,
 * saves, then runs the success hook, the asset update, the dashboard cache removal and a queued
 * message, in that order. Numbering settings are read from the current company's preferences.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch;
using Dallanix.Logic.Interfaces.Document;

namespace Dallanix.Logic.Logics.Documents
{
    public class ExpenseLogic : BaseDocumentLogic<ExpenseList, MongoDocument>, IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>, IDocumentLogic, IExpenseLogic
    {
        /// <summary>
        /// Used only by Upgrade, when the expense's first reference is a purchase order.
        /// </summary>
        private IUpgradeDocumentService<ExpenseList, PurchaseOrder, Data.Models.Mongo.MongoDocument, Data.Models.Mongo.MongoDocument> _upgradeExpenseByPurchaseOrder;
        private ICategoryService<ExpenseCategory> _categoryService;
        /// <summary>
        /// Queried in ChangeStatus for a supplier invoice that points back to the expense.
        /// </summary>
        private IDataHandler<SupplierInvoice> _dataHandlerSupplierInvoice;
        /// <summary>
        /// Called before create and edit through _handleExpenseItem, after create and edit through
        /// handleFixedAsset, after a saved status change and after a delete.
        /// </summary>
        private ExpenseHandleFixedAssetService _expenseHandleFixedAssetService;
        private IBankTransferService _bankTransferService;

        public ExpenseLogic(ICurrentProfile currentProfile
            , IDocumentDataHandler<ExpenseList> dataHandler
            , IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler
            , IDataHandler<CompanyUser> companyUserHandler
            , IProductService productService
            , IContactService contactService
            , ICategoryService<ExpenseCategory> categoryService
            , IDocumentSerialService<ExpenseList> documentSerialService
            , IDocumentReferenceService documentReferenceService
            , IUpgradeDocumentService<ExpenseList, PurchaseOrder, Data.Models.Mongo.MongoDocument, Data.Models.Mongo.MongoDocument> upgradeExpenseByPurchaseOrder
            , ProductInventoryLogic productInventoryLogic
            , IRulesComplierService<ExpenseList, MongoDocument> rulesComplierService
            , ChartOfAccountLogic chartOfAccountLogic
            , IWebSocket webSocket
            , IDocumentESHandler<DocumentESModel> documentESModel
            , IDataHandler<SupplierInvoice> dataHandlerSupplierInvoice
            , ExpenseHandleFixedAssetService expenseHandleFixedAssetService
            , IRedisDashboardsService redisDashboardsService
            , IBankTransferService bankTransferService) : 
            base(
                currentProfile
                , DocumentTypes.Expense
                , dataHandler
                , mongoHandler
                , documentSerialService
                , companyUserHandler
                , productService
                , contactService
                , documentReferenceService
                , null
                , rulesComplierService
                , productInventoryLogic
                , chartOfAccountLogic
                , webSocket
                , documentESModel
                , redisDashboardsService)
        {
            // _categoryService, _upgradeExpenseByPurchaseOrder, _dataHandlerSupplierInvoice,
            // _expenseHandleFixedAssetService and _bankTransferService are not passed to the base,
            // so they are set only here.
            _currentProfile = currentProfile;
			_contactService = contactService;
            _categoryService = categoryService;
            _documentSerialService = documentSerialService;
            _documentReferenceService = documentReferenceService;
            _upgradeExpenseByPurchaseOrder = upgradeExpenseByPurchaseOrder;
            _dataHandlerSupplierInvoice = dataHandlerSupplierInvoice;
            _expenseHandleFixedAssetService = expenseHandleFixedAssetService;
            _bankTransferService = bankTransferService;
        }

        public IList<IDocumentModel<ExpenseList, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            // Loads the contact with its ExpenseList navigation, and one model is built below for
            // each of its expense rows.
            var expenseList = _contactService.GetContact(id, nav => nav.ExpenseList).ExpenseList.ToList();
            var _result = new List<IDocumentModel<ExpenseList, MongoDocument>>();
            // Rows with an empty DocumentId are left out of this batch lookup, so no ObjectId is
            // built from them; they still get a model through the fallback below.
            var _mongoList = _mongoHandler.FindDocuments(expenseList.Where(d => !string.IsNullOrEmpty(d.DocumentId)).Select(d => new ObjectId(d.DocumentId)).ToList());
            expenseList.ForEach(doc =>
            {
                // Matches by comparing the ObjectId's string form with the stored DocumentId,
                // scanning the fetched list once per row.
                var mongoDocument = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).FirstOrDefault();
                if (mongoDocument == null)
                {
                    // When no Mongo document matches, a minimal one is built from the row's own
                    // columns, so callers still get total, VAT, dates and category; DocumentDate
                    // takes the PublishedOn value.
                    mongoDocument = new MongoDocument()
                    {
                        Total = doc.Value,
                        VATRate = doc.VatRate,
                        IsVatInclusive = doc.IsVatInclusive,
                        PublishedOn = doc.PublishedOn,
                        CreatedOn = doc.CreatedOn,
                        ModifiedOn = doc.ModifiedOn,
                        Description = doc.Description,
                        CategoryName = doc.ExpenseCategory != null ? doc.ExpenseCategory.Name : string.Empty,
                        CategoryId = doc.ExpenseCategoryId,
                        DocumentDate = doc.PublishedOn
                    };
                }
                _result.Add(new DocumentModel<ExpenseList, MongoDocument>() { Current = doc, CurrentJson = mongoDocument });
            });
            return _result;
        }

        public Task<bool> UpgradeAsync(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        public bool Upgrade(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            // Only the first reference decides, so at least one reference is expected; for any
            // other type the document is left unchanged and true is still returned.
            if (_document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType == DocumentTypes.PurchaseOrder)
            {
                // The status is set on the model before the upgrade service receives it.
                _document.Current.Status = ExpenseStatus.PendingWithHeld;
                _upgradeExpenseByPurchaseOrder.CreateUpgrade(this, _document);
            }
            return true;
        }

        public void OnUpgradeSuccess(IDocumentModel<ExpenseList, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
        }

        /// <summary>
        /// Each item has its category resolved by _createUpdate before one batched save; the result
        /// is true only when the saved count equals the number of items.
        /// </summary>
        public bool CreateUpdate(CreateUpdateMode _mode, List<ExpenseList> _documents)
        {
            List<ExpenseList> dataToActionList = new List<ExpenseList>();
            foreach (var item in _documents)
            {
                dataToActionList.Add(_createUpdate(_mode, item));
            }
            return _documentDataHandler.Save(_mode, dataToActionList.ToArray()) == dataToActionList.Count;
        }

        public IList<ExpenseList> FindByCategoryId(long categoryId, DocumentQuery _searchQuery)
        {
            // Returns the current company's non-deleted expenses in that category.
            return _documentDataHandler.FindList(o => o.ExpenseCategoryId == categoryId && o.IsDelete == false && o.CompanyId == _currentProfile.Company.Id);
        }

        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            // All keyed ids are loaded and all loaded rows are saved below, but only the first one
            // gets the new status, payment reset and hooks.
            var ids = statusList.Select(s => s.Key).ToList();
            var listItems = Find(ids);
            // Get first document object.
            var document = listItems.FirstOrDefault();
            if (document == null)
            {
                // A request whose ids match no expense stops here, before anything is saved.
                throw new Exception("Document does not exists.");
            }
            var status = statusList.Where(c => c.Key == document.Id).Select(s => (ExpenseStatus)s.Value).FirstOrDefault();
            if (status == ExpenseStatus.PendingWithHeld || status == ExpenseStatus.VoidWithHeld)
            {
                // Looks for a non-deleted supplier invoice in the same company that references
                // this expense.
                var supplierInvoiceByExpense = _dataHandlerSupplierInvoice.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.ReferenceDocumentId == document.Id && c.ReferenceDocumentType == DocumentTypes.Expense);

                // A supplier invoice turns a plain pending request into
                // PendingWithHeldWithSuplierInvoice, and blocks a VoidWithHeld request with
                // FlowAdvanceException before any change is made.
                if (status == ExpenseStatus.PendingWithHeld && supplierInvoiceByExpense != null)
                    status = ExpenseStatus.PendingWithHeldWithSuplierInvoice;
                else if (status == ExpenseStatus.VoidWithHeld && supplierInvoiceByExpense != null)
                    throw new FlowAdvanceException(ExceptionCode.DocumentHasRefSuplierInvoice, Data.Exceptions.MessageTypes.Error, ExceptionCode.DocumentHasRefSuplierInvoice.ToString());

            }

            // The previous status drives both the payment reset and the choice of success hook
            // below.
            var oldStatus = document.Status;
            document.Status = status;

            // Payment data is cleared for PendingWithHeld from any status, but for
            // PendingWithHeldWithSuplierInvoice only when coming from Void; from VoidAll the
            // payment fields stay.
            if (status == ExpenseStatus.PendingWithHeld || (status == ExpenseStatus.PendingWithHeldWithSuplierInvoice && oldStatus == ExpenseStatus.Void))
            {
                // A petty cash payment is handed back to the petty cash account before Collected
                // is zeroed, so the amount returned is the one collected; a missing PettyCashId is
                // passed as 0.
                if (document.MethodPayment == Data.PaymentMethod.PettyCash)
                {
                    _bankTransferService.ReceivePaymentPettyCash(document.PettyCashId.GetValueOrDefault(), document.Collected);
                }

                document.MethodPayment = null;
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
            
            // isSave is true when at least one row was saved; the Mongo document is read
            // afterwards to build the model for the hooks.
            var isSave = _documentDataHandler.Save(CreateUpdateMode.Edit, listItems.ToArray()) > 0;
            var mongoDoc = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
            var documents = new DocumentModel<ExpenseList, MongoDocument>()
            {
                Current = document,
                CurrentJson = mongoDoc,
                Document = document,
                JsonDocument = mongoDoc
            };
            if (isSave)
            {
                // Returning from Void or VoidAll to either pending status is reported with the
                // VoidWithHeldApprove mode; one back from Void passes its new status as the previous one,
                // so that it is posted again as an expense saved approved is. Any other change except
                // into VoidAll is reported as a plain Edit. A change into VoidAll fires no success hook,
                // although the fixed-asset update still runs.
                if (document.Status == ExpenseStatus.PendingWithHeld && oldStatus == ExpenseStatus.Void
                    || document.Status == ExpenseStatus.PendingWithHeld && oldStatus == ExpenseStatus.VoidAll
                    || document.Status == ExpenseStatus.PendingWithHeldWithSuplierInvoice && oldStatus == ExpenseStatus.Void
                    || document.Status == ExpenseStatus.PendingWithHeldWithSuplierInvoice && oldStatus == ExpenseStatus.VoidAll)
                {
                    OnChangeStatusSuccess(document, (int)(oldStatus == ExpenseStatus.Void ? status : oldStatus), CreateUpdateMode.VoidWithHeldApprove);
                }
                else if (document.Status != ExpenseStatus.VoidAll)
                {
                    // A draft has posted nothing: its new status is passed as the previous one, so an approved
                    // draft has its payable posted as an expense saved approved does.
                    OnChangeStatusSuccess(document, (int)(oldStatus == ExpenseStatus.Draft ? status : oldStatus), CreateUpdateMode.Edit);
                }
                // Runs after every saved status change, whichever branch above was taken.
                _expenseHandleFixedAssetService.HandleAssetItemAfterUpdateExpense(documents);
            }

            // The dashboard cache removal and the change_status message happen even when nothing
            // was saved.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.change_status, DocumentTypes.Expense);
            return isSave;
        }

        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.RunningNumberSettingsModifiedOn;
        }

        /// <summary>
        /// The starting number, month, year and prefix come straight from the current company's
        /// preferences; month and year may be null.
        /// </summary>
        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.ExpenseStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.ExpenseStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.ExpenseStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.ExpensePrefix;
        }

        public override string GetStatusString(int status)
        {
            // Any int is cast to ExpenseStatus; a value with no named member comes back as its
            // number in text, for example "99".
            return ((ExpenseStatus)status).ToString();
        }

        private ExpenseList _createUpdate(CreateUpdateMode _mode, ExpenseList _document)
        {
            // A missing category is replaced by an empty one so HandleCategory always gets a name
            // and an id to work with.
            if (_document.ExpenseCategory == null)
            {
                _document.ExpenseCategory = new ExpenseCategory();
            }
            var category = _categoryService.HandleCategory(_document.ExpenseCategory.Name, _document.ExpenseCategory.Id);
            // If HandleCategory returns null, the document keeps the category it had, and the id
            // copied below is that category's own id.
            if (category != null)
            {
                _document.ExpenseCategory = category;
            }
            _document.ExpenseCategoryId = _document.ExpenseCategory.Id;
            return _document;
        }

        public List<ExpenseCatgoryChartOfAccount> GetCategories()
        {
            var chartOfAccountCategories = new List<ExpenseCatgoryChartOfAccount>();

            return chartOfAccountCategories;
        }

        protected override long? GetCreateBy()
        {
            var userPermissions = _currentProfile.GetPermissions();
            var currenCompanyUserId = _currentProfile.User.Id;
            // Returns null when the user has ExpenseUserRead or lacks ExpenseUserReadWrite; only
            // when read is false and read-write is true is the current user's id returned.
            if (userPermissions[ModulePermissionAdvance.ExpenseUserRead] == true || userPermissions[ModulePermissionAdvance.ExpenseUserReadWrite] == false)
            {
                return null;
            }
            return currenCompanyUserId;
        }

        protected override List<int> StatusIntFoCalTotalSum()
        {
            // Every expense status counts toward the total sum except VoidWithHeld.
            return Enum.GetValues(typeof(ExpenseStatus)).Cast<int>().Where(c => c != (int)ExpenseStatus.VoidWithHeld).ToList();
        }

        protected override IDocumentModel<ExpenseList, MongoDocument> _handleExpenseItem(CreateUpdateMode mode, IDocumentModel<ExpenseList, MongoDocument> document)
        {
            // The base handling runs first; then the asset step before create runs for Add, the
            // one before update runs for Edit, and any other mode returns the base result
            // unchanged.
            var model =  base._handleExpenseItem(mode, document);
            if (mode == CreateUpdateMode.Add)
            {
                model = _expenseHandleFixedAssetService.HandleAssetItemBeforeCreateExpense(model);
            }                
            if (mode == CreateUpdateMode.Edit)
            {
                model = _expenseHandleFixedAssetService.HandleAssetItemBeforeUpdateExpense(model);
            }                
            
            return model;
            
        }

        public override bool CreateUpdate(CreateUpdateMode _mode, IDocumentModel<ExpenseList, MongoDocument> document, bool updateElasticSearch = true)
        {
            // The fixed-asset step runs whether or not the base save succeeded, and the base
            // result is returned unchanged.
            var chkCreateSuccess = base.CreateUpdate(_mode, document, updateElasticSearch);
            handleFixedAsset(_mode, document);
            return chkCreateSuccess;
        }

        public bool CreateUpdateWithoutHandleFixedAsset(CreateUpdateMode _mode, IDocumentModel<ExpenseList, MongoDocument> document, bool updateElasticSearch = true)
        {
            // The same base save as CreateUpdate, without the fixed-asset step that follows it
            // there.
            return base.CreateUpdate(_mode, document, updateElasticSearch);
        }

        public void handleFixedAsset(CreateUpdateMode _mode, IDocumentModel<ExpenseList, MongoDocument> document)
        {
            // Only Add and Edit have an asset step; other modes do nothing here.
            if (_mode == CreateUpdateMode.Add)
                _expenseHandleFixedAssetService.HandleAssetItemAfterCreateExpense(document);
            if (_mode == CreateUpdateMode.Edit)
                _expenseHandleFixedAssetService.HandleAssetItemAfterUpdateExpense(document);
        }

        protected override void OnDeleteSuccess(IDocumentModel<ExpenseList, MongoDocument> model)
        {
            // The base delete handling runs first, then the assets linked to this expense's id are
            // handled.
            base.OnDeleteSuccess(model);
            _expenseHandleFixedAssetService.HandleAssetItemAfterRemoveExpense(model.Current.Id);
        }
    }
}

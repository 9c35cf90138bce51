/*
 * Applies status changes, upgrades and lookups for cash invoices. Each invoice is a relational
 * record (Current) paired with a MongoDB JSON document (CurrentJson), which is found through the
 * record's DocumentId. Saving, inventory checks, partial-payment and deposit handling, events and
 * messaging come from the base document logic, which the constructor binds to the CashInvoice
 * document type. ChangeStatus is the central path: it checks the move, checks inventory, clears
 * payment data on reactivation and saves, then updates partial and deposit documents, raises
 * events, adjusts stock and refreshes dashboards. Upgrade passes an invoice to the quotation or
 * billing-note upgrade service, and OnUpgradeSuccess marks it PostTax through ChangeStatus.
 */
using Core.Interface;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;

namespace Dallanix.Logic.Logics.Documents
{
    public class CashInvoiceLogic
        : BaseDocumentLogic<CashInvoice, MongoDocument>,
            IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>>
    {
        /// <summary>
        /// Upgrade uses this service when the invoice's first reference points to a quotation.
        /// </summary>
        private IUpgradeDocumentService<
            Data.Models.CashInvoice,
            Data.Quotation,
            MongoDocument,
            MongoDocument> _upgradeCashInvoiceByQuotation;

        /// <summary>
        /// Upgrade uses this service when the invoice's first reference points to a billing note;
        /// in that case the invoice status is left unchanged.
        /// </summary>
        private IUpgradeDocumentService<
            Data.Models.CashInvoice,
            Data.BillingNote,
            MongoDocument,
            MongoDocument> _upgradeCashInvoiceByBillingNote;

        public CashInvoiceLogic(
            ICurrentProfile currentProfile,
            IDocumentDataHandler<CashInvoice> dataHandler,
            IProductService productService,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDocumentSerialService<Data.Models.CashInvoice> documentSerialService,
            IContactService contactService,
            IInventoryAdapter inventoryAdapter,
            IUpgradeDocumentService<
                Data.Models.CashInvoice,
                Data.Quotation,
                MongoDocument,
                MongoDocument
            > upgradeCashInvoiceByQuotation,
            IUpgradeDocumentService<
                Data.Models.CashInvoice,
                Data.BillingNote,
                MongoDocument,
                MongoDocument
            > upgradeCashInvoiceByBillingNote,
            IRulesComplierService<CashInvoice, MongoDocument> rulesComplierService,
            ProductInventoryLogic productInventoryLogic,
            ChartOfAccountLogic chartOfAccountLogic,
            IWebSocket webSocket,
            IDocumentESHandler<DocumentESModel> documentESModel,
            IRedisDashboardsService redisDashboardsService
        )
            : base(
                currentProfile,
                DocumentTypes.CashInvoice,
                dataHandler,
                mongoHandler,
                documentSerialService,
                companyUserHandler,
                productService,
                contactService,
                documentReferenceService,
                inventoryAdapter,
                rulesComplierService,
                productInventoryLogic,
                chartOfAccountLogic,
                webSocket,
                documentESModel,
                redisDashboardsService
            )
        {
            _upgradeCashInvoiceByQuotation = upgradeCashInvoiceByQuotation;
            _upgradeCashInvoiceByBillingNote = upgradeCashInvoiceByBillingNote;
        }

        /// <summary>
        /// Task.FromResult runs ChangeStatus before the task exists, so the work is synchronous and
        /// any exception is thrown to the caller directly rather than returned as a faulted task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        /// <summary>
        /// Although the dictionary may hold several ids, only the first found invoice has its
        /// status and payment data changed, while the save below writes every found record.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            var ids = statusList.Select(s => s.Key).ToList();
            var all = Find(ids);
            var document = all.FirstOrDefault();
            // Throws a plain Exception when none of the ids match a stored invoice.
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }
            // The entry whose key matches the chosen invoice's Id supplies the new status, and its
            // Enum value is cast to CashInvoiceStatus.
            var _status = statusList
                .Where(c => c.Key == document.Id)
                .Select(s => (CashInvoiceStatus)s.Value)
                .FirstOrDefault();
            // The previous status lets later steps tell a reactivation (Valid to Active) apart
            // from other moves into Active.
            var oldStatus = document.Status;
            document.Status = _status;

            #region Create referenced

            var _depositRefTypes = new List<DocumentReferenceTypes>
            {
                DocumentReferenceTypes.Deposit,
                DocumentReferenceTypes.DepositWithHoldingTax
            };
            // Deposit and withholding-tax-deposit documents that refer to this invoice are
            // gathered before the save, so they can be updated after it.
            var documentRefToMe = _documentReferenceService
                .GetReferringToMe(document)
                .Where(c => _depositRefTypes.Contains(c.Type))
                .ToList();
            var _cashInvoiceModel = new DocumentModel<CashInvoice, MongoDocument>();
            IList<MongoProductInventory> productInventories = null;

            // An invoice already included in a tax batch filing cannot be voided. The status was
            // changed only in memory, and this throw happens before any save.
            if (
                document.BatchTaxFilingId != null
                && _status == CashInvoiceStatus.Valid
            )
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentBatchFilingCreated,
                    Dallanix.Data.Exceptions.MessageTypes.REQUEST_RESPONSE,
                    ExceptionCode.DocumentBatchFilingCreated.ToString()
                );
            }

            // Only voiding, or reactivating a voided invoice, affects stock. For example, Active
            // to Valid checks with CancelDocument, Valid to Active checks with Create, and a move
            // from any other status into Active skips this block.
            if (
                _status == CashInvoiceStatus.Valid
                || (
                    _status == CashInvoiceStatus.Active
                    && oldStatus == CashInvoiceStatus.Valid
                )
            )
            {
                // The record's DocumentId is parsed as an ObjectId to load the JSON document that
                // the inventory check reads.
                var mongoItems = _mongoHandler.FindDocument(
                    new ObjectId(document.DocumentId)
                );
                _cashInvoiceModel.Current = document;
                _cashInvoiceModel.CurrentJson = mongoItems;
                _cashInvoiceModel.Document = _cashInvoiceModel.Current;
                _cashInvoiceModel.JsonDocument = _cashInvoiceModel.CurrentJson;
                if (_status == CashInvoiceStatus.Valid)
                {
                    productInventories = _handleCheckInventory(
                        CreateUpdateMode.CancelDocument,
                        _cashInvoiceModel
                    );
                }
                else
                {
                    productInventories = _handleCheckInventory(
                        CreateUpdateMode.Create,
                        _cashInvoiceModel
                    );
                }
            }

            // Any move into Active, not only one from Valid, clears all recorded payment, bank,
            // cheque and deduction data and sets the amounts to zero, so the invoice goes back to
            // an unpaid state.
            if (_status == CashInvoiceStatus.Active)
            {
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
                document.RemainingCollectedType = null;
                document.RemainingCollected = 0;
                document.DeductionAmount = 0;
                document.PaymentDeductionType = DeductionType.NoDeduction;
            }

            // All found records are saved in Cancelled mode, and result is true when at least one
            // row was written.
            var result = (_documentDataHandler.Save(CreateUpdateMode.Cancelled, all.ToArray()) > 0);

            // A missing PartialPaymentMethod counts as NotCollectRemaining, so invoices that never
            // chose a partial method skip the partial-document step.
            var partialPaymentMethod = document.PartialPaymentMethod.HasValue ? document.PartialPaymentMethod.Value : PartialPaymentMethod.NotCollectRemaining;
            if (result)
            {
                if (_status == CashInvoiceStatus.Valid || _status == CashInvoiceStatus.Active)
                {
                    if (partialPaymentMethod != PartialPaymentMethod.NotCollectRemaining)
                    {
                        // The model carries an empty MongoDocument rather than the loaded JSON, so
                        // the partial handler works only from the relational record.
                        var updateMongoPartial =
                            new DocumentModel<CashInvoice, MongoDocument>
                            {
                                Current = document,
                                CurrentJson = new MongoDocument()
                            };
                        updateMongoPartial.Document = updateMongoPartial.Current;
                        updateMongoPartial.JsonDocument = updateMongoPartial.CurrentJson;
                        _handlePartialDocument(
                            CreateUpdateMode.Cancelled,
                            updateMongoPartial
                        );
                    }
                }
            }

            if (result)
            {
                if (_status == CashInvoiceStatus.Valid || _status == CashInvoiceStatus.Active)
                {
                    // Runs only when deposits refer to this invoice; they are passed in so the
                    // handler can update them to match the new status.
                    if (documentRefToMe.Count() > 0)
                    {
                        var updateMongoDeposit =
                            new DocumentModel<CashInvoice, MongoDocument>
                            {
                                Current = document,
                                CurrentJson = new MongoDocument()
                            };
                        updateMongoDeposit.Document = updateMongoDeposit.Current;
                        updateMongoDeposit.JsonDocument = updateMongoDeposit.CurrentJson;
                        _handleDepositDocument(
                            CreateUpdateMode.Cancelled,
                            updateMongoDeposit,
                            documentRefToMe
                        );
                    }
                }
            }

            // Reactivating a voided invoice is reported as CancelDocument, with Active as the status
            // before, so the sale rules post it again as a created one; every other successful
            // move to Valid or Active is reported as Cancelled, and other statuses raise no
            // success event.
            if (result && document.Status == CashInvoiceStatus.Active && oldStatus == CashInvoiceStatus.Valid)
            {
                OnChangeStatusSuccess(
                    document,
                    (int)document.Status,
                    CreateUpdateMode.CancelDocument,
                    null
                );
            }
            else if (result)
            {
                if (
                    document.Status == CashInvoiceStatus.Valid
                    || document.Status == CashInvoiceStatus.Active
                )
                {
                    OnChangeStatusSuccess(
                        document,
                        (int)oldStatus,
                        CreateUpdateMode.Cancelled,
                        null
                    );
                }
            }

            // productInventories is set only inside the voiding or reactivation branch, so other
            // status moves never touch stock here.
            if (result && productInventories != null)
            {
                // Voiding removes every inventory record kept for this invoice, while reactivation
                // writes back the rows returned by the earlier Create check.
                if (_status == CashInvoiceStatus.Valid)
                {
                    _productInventoryLogic.DeleteProductInventory(
                        document.Id,
                        _documentType
                    );
                }
                else
                {
                    _handleUpdateInventory(
                        CreateUpdateMode.Cancelled,
                        _cashInvoiceModel,
                        productInventories.ToArray()
                    );
                }
            }

            // The dashboard cache is cleared and an edit message is queued even when the save
            // wrote no rows.
            _redisDashboardsService.Remove();
            EnqueueMessage(
                document,
                MessageMode.Edit,
                DocumentTypes.CashInvoice
            );

            #endregion

            return result;
        }

        private void _setDeletePartialReference(
            CashInvoiceStatus status,
            ref CashInvoice item
        )
        {
        }

        /// <summary>
        /// Loads the contact with its cash invoices, fetches all of their JSON documents in one
        /// Mongo query, and then pairs each record with the document whose Id string equals its
        /// DocumentId.
        /// </summary>
        public IList<IDocumentModel<CashInvoice, MongoDocument>> FindByContact(
            long id,
            DocumentQuery _searchQuery
        )
        {
            var contact = _contactService
                .GetContact(id, navigation => navigation.CashInvoice);
            var list = contact.CashInvoice.ToList();
            var documentIds = list
                .Select(d => new ObjectId(d.DocumentId))
                .ToList();

            var result = new List<IDocumentModel<CashInvoice, MongoDocument>>();
            var _mongoList = this._mongoHandler.FindDocuments(documentIds);
            list.ForEach(
                doc =>
                {
                    result
                        .Add(
                            new DocumentModel<CashInvoice, MongoDocument>
                            {
                                Current = doc,
                                CurrentJson = _mongoList
                                    .Where(m => m.Id.ToString() == doc.DocumentId)
                                    .First(),
                            }
                        );
                }
            );
            return result;
        }

        /// <summary>
        /// This and the following getters read the cash invoice numbering settings (running-number
        /// change time, starting number, month, year and prefix) from the current company's
        /// preferences, and are read on each call.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return this._currentProfile.Company.CompanyPreferences.CashInvoiceRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return
                this._currentProfile.Company.CompanyPreferences.CashInvoiceStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return this._currentProfile.Company.CompanyPreferences.CashInvoiceStartingMonth;
        }

        public int? GetStartingYear()
        {
            return this._currentProfile.Company.CompanyPreferences.CashInvoiceStartingYear;
        }

        public string GetPrefix()
        {
            return this._currentProfile.Company.CompanyPreferences.CashInvoicePrefix;
        }

        /// <summary>
        /// Gives the enum member name, such as Valid for that value; an integer with no defined
        /// member comes back as its digits.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((CashInvoiceStatus)status).ToString();
        }

        #region Implement IConvertable


        /// <summary>
        /// After this invoice is upgraded into another document, it is moved to PostTax. That
        /// status skips the inventory, payment-clearing, partial, deposit and event steps of
        /// ChangeStatus, but still saves, clears the dashboard cache and queues an edit message.
        /// </summary>
        public void OnUpgradeSuccess(
            IDocumentModel<CashInvoice, MongoDocument> _document,
            DocumentTypes _toDocumentType)
        {
            this.ChangeStatus(new Dictionary<long, Enum>() { { _document.Current.Id, CashInvoiceStatus.PostTax } });
        }
        #endregion

        public Task<bool> UpgradeAsync(
            IDocumentModel<Data.Models.CashInvoice, MongoDocument> _document
        )
        {
            return Task.FromResult(this.Upgrade(_document));
        }

        /// <summary>
        /// The invoice must have at least one document reference, because the first one decides the
        /// route. Reference types other than quotation or billing note do nothing, and true is
        /// still returned.
        /// </summary>
        public bool Upgrade(
            IDocumentModel<Data.Models.CashInvoice, MongoDocument> _document
        )
        {
            var _documentRef = _document.Current.DocumentReferences.FirstOrDefault();
            switch (_documentRef.ReferenceDocumentType)
            {
                case DocumentTypes.Quotation:
                    // An invoice created from a quotation starts as Active before the upgrade
                    // service stores it.
                    _document.Current.Status = CashInvoiceStatus.Active;
                    _upgradeCashInvoiceByQuotation.CreateUpgrade(this, _document);
                    break;
                case DocumentTypes.BillingNote:
                    _upgradeCashInvoiceByBillingNote.CreateUpgrade(this, _document);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the user may see other users' documents, or is not limited to their
        /// own. The user's id is returned only when CanSeeAnotherDocument is off and
        /// WorkOnlyOnCreatedDocument is on, so the first permission wins.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var _permission = _currentProfile.GetPermissions();
            var _userId = (long?)_currentProfile.User.Id;

            if (
            _permission[ModulePermissionAdvance.CanSeeAnotherDocument])
            {
                return null;
            }
            if (!_permission[ModulePermissionAdvance.WorkOnlyOnCreatedDocument])
            {
                return null;
            }
            return _userId;
        }

        /// <summary>
        /// The candidate values come from InvoiceStatus, not CashInvoiceStatus, and the one equal
        /// to the integer value of CashInvoiceStatus.Valid is removed, so voided invoices are left
        /// out of the total sum.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(InvoiceStatus))
                .Cast<int>()
                .Where(c => c != (int)CashInvoiceStatus.Valid)
                .ToList();
        }
    }
}

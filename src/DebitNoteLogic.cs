/*
 * Handles debit note documents: status changes with their ledger, inventory and reference side
 * effects, lookups by contact, running-number settings read from company preferences, and upgrades
 * from an invoice. A status change finds the document and rejects voiding a batch-filed one. It
 * then settles the final status from the billing notes, receipts and invoice linked to the note,
 * and saves. After that it runs the status-change hook, adjusts product inventory, clears the
 * dashboard cache and queues a message. The injected handlers are kept in fields beside the base
 * class's services, and each method reads them without changing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Services;
using Dallanix.WebSocket;
using MongoDB.Bson;
using System.Data.Entity;
using Dallanix.Data.Extensions;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Logic.Interfaces.Service;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Dallanix.Logic
{
    /// <summary>
    /// Debit-note logic on top of the shared invoice-adjustment base, which receives
    /// DocumentTypes.DebitNote and the common services from the constructor.
    /// </summary>
    public class DebitNoteLogic : BaseInvoiceAdjustmentDocumentLogic<DebitNote, MongoDocument>, IDocumentLogic<IDocumentModel<DebitNote, MongoDocument>>
    {
        /// <summary>
        /// Used only by Upgrade, to create the upgrade record when a debit note comes from an
        /// invoice.
        /// </summary>
        IUpgradeDocumentService<DebitNote, Invoice, MongoDocument, MongoDocument> _upgradeDebitNoteByInvoice;
        /// <summary>
        /// The billing note, receipt, reference and invoice handlers are read only by ChangeStatus,
        /// to decide the final status when a voided or cancelled note is restored.
        /// </summary>
        private IDataHandler<BillingNote> _billingNoteDataHandler;
        private IDataHandler<Receipt> _receiptDataHandler;
        private IDataHandler<DocumentReference> _documentReferenceDataHandler;
        private IDataHandler<Invoice> _invoiceDataHandler;

        public DebitNoteLogic(
            ICurrentProfile currentProfile,
            IDocumentDataHandler<DebitNote> dataHandler,
            IProductService productService,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDocumentSerialService<DebitNote> documentSerialService,
            IContactService contactService,
            IInventoryAdapter inventoryAdapter,
            IUpgradeDocumentService<DebitNote, Invoice, MongoDocument, MongoDocument> upgradeDebitNoteByInvoice,
            IRulesComplierService<DebitNote, MongoDocument> rulesComplierService,
            IProductInventoryLogic productInventoryLogic,
            ChartOfAccountLogic chartOfAccountLogic,
            IWebSocket webSocket,
            IDataHandler<BillingNote> billingNoteDataHandler,
            IDataHandler<Receipt> receiptDataHandler,
            IDataHandler<DocumentReference> documentReferenceDataHandler,
            IDataHandler<Invoice> invoiceDataHandler,
            IDocumentESHandler<DocumentESModel> documentESModel,
            IRedisDashboardsService redisDashboardsService

            ) :
            base(currentProfile, DocumentTypes.DebitNote, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            _upgradeDebitNoteByInvoice = upgradeDebitNoteByInvoice;
            _billingNoteDataHandler = billingNoteDataHandler;
            _receiptDataHandler = receiptDataHandler;
            _documentReferenceDataHandler = documentReferenceDataHandler;
            _invoiceDataHandler = invoiceDataHandler;
        }

        /// <summary>
        /// Does the work synchronously and wraps the boolean in a completed task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        /// <summary>
        /// Only the first document found is processed, and the save result is compared with
        /// the number of documents passed to the save.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            var items = new List<DebitNote>();
            // Find document by id from database
            List<long> ids = statusList.Select(s => s.Key).ToList();
            var documentList = Find(ids);

            var document = documentList.FirstOrDefault();
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }

            // Takes the requested status whose key matches the found document, cast from the
            // dictionary's Enum value to DebitNoteStatus.
            var status = statusList.Where(c => c.Key == document.Id).Select(s => (DebitNoteStatus)s.Value).FirstOrDefault();
            // old custom filing
            if (document.BatchTaxFilingId.HasValue && status == DebitNoteStatus.Void)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Error, ExceptionCode.DocumentBatchFilingCreated.ToString());
            }

            var oldStatus = document.Status;
            //Set new status
            document.Status = status;
            // True only when restoring a note that was Void or Cancel. For example, Void to
            // ReadjustCOAPayment gives true, while ReadjustCOARef to ReadjustCOAPayment gives
            // false and falls through to the later ReadjustCOARef branch.
            var isReadjustCOAPayment = status == DebitNoteStatus.ReadjustCOAPayment && (oldStatus == DebitNoteStatus.Void || oldStatus == DebitNoteStatus.Cancel);
            // Filled only for a void or a restore. Otherwise it stays empty, and
            // productInventories stays null, so the inventory step after saving is skipped.
            DocumentModel<DebitNote, MongoDocument> coa = new DocumentModel<DebitNote, MongoDocument>();

            IList<MongoProductInventory> productInventories = null;
            // Void passes Void mode to get the inventory to reverse. A restore passes Create mode
            // to work out the inventory to apply again, which is applied only after a successful
            // save.
            if (status == DebitNoteStatus.Void || isReadjustCOAPayment)
            {
                //coa
                MongoDocument mongo = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                coa.Current = document;
                coa.CurrentJson = mongo;
                coa.Document = coa.Current;
                coa.JsonDocument = coa.CurrentJson;

                if (status == DebitNoteStatus.Void)
                {
                    productInventories = _handleCheckInventory(CreateUpdateMode.Void, coa);
                }
                else
                {
                    productInventories = _handleCheckInventory(CreateUpdateMode.Create, coa);
                }
            }
            // Billing notes that partially reference this debit note, then receipts that partially
            // reference it. These two lists drive every restore branch below.
            var creditNoteDocRefList = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.BillingNote, DocumentTypes.DebitNote, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Partial }).ToList();
            var debitNoteDocRefList = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.DebitNote, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Partial }).ToList();

            // Restore with a billing note reference. The first referring billing note is loaded.
            // With no receipt, a billing note in Void, Created or Close status gives Create, and
            // anything else gives ReadjustCOARef. With any receipt, the result is always
            // ReadjustCOARef.
            if (isReadjustCOAPayment && creditNoteDocRefList.Count() > 0)
            {
                var docRef = creditNoteDocRefList.FirstOrDefault().DocumentId;
                var billingNoteList = _billingNoteDataHandler.FindList(b => b.Id == docRef).ToList();
                var docVoidedCount = billingNoteList.Where(b => b.Status == BillingNoteStatus.Void).ToList();
                var docCreatedCount = billingNoteList.Where(b => b.Status == BillingNoteStatus.Created).ToList();
                var docClosedCount = billingNoteList.Where(b => b.Status == BillingNoteStatus.Close).ToList();

                if (debitNoteDocRefList.Count() <= 0)
                {
                    if ((docVoidedCount.Count() > 0 || docCreatedCount.Count() > 0 || docClosedCount.Count() > 0))
                    {
                        document.Status = DebitNoteStatus.Create;
                    }
                    else
                    {
                        document.Status = DebitNoteStatus.ReadjustCOARef;
                    }
                }
                else
                {
                    document.Status = DebitNoteStatus.ReadjustCOARef;
                }
            }
            else if (isReadjustCOAPayment && debitNoteDocRefList.Count() > 0)
            {
                var docRef = debitNoteDocRefList.FirstOrDefault().DocumentId;

                var receiptList = _receiptDataHandler.FindList(b => b.Id == docRef).ToList();
                var receiptCount = receiptList.Count();
                if (receiptCount > 0)
                {
                    document.Status = DebitNoteStatus.ReadjustCOARef;
                }
                else
                {
                    document.Status = status;
                }
            }
            else if (isReadjustCOAPayment && debitNoteDocRefList.Count() <= 0 && creditNoteDocRefList.Count() <= 0)
            {
                long[] ids1 = { document.Id };
                var invoiceRef = _documentReferenceService.GetDocs(ids1, DocumentTypes.DebitNote, DocumentTypes.Invoice).FirstOrDefault();
                if (invoiceRef != null)
                {
                    var billRef = _documentReferenceDataHandler.Find(b => (b.ReferenceId == invoiceRef.ReferenceId) && (b.DocumentType == DocumentTypes.BillingNote) && (b.Type == DocumentReferenceTypes.Full || b.Type == DocumentReferenceTypes.Partial) && b.ReferenceDocumentType == DocumentTypes.Invoice && b.IsDelete == false);
                    var receiptRef = _documentReferenceDataHandler.Find(b => (b.ReferenceId == invoiceRef.ReferenceId) && (b.DocumentType == DocumentTypes.Receipt) && (b.Type == DocumentReferenceTypes.Full || b.Type == DocumentReferenceTypes.Partial) && b.ReferenceDocumentType == DocumentTypes.Invoice && b.IsDelete == false);
                    if (billRef != null || receiptRef != null)
                    {
                        throw new FlowAdvanceException(ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready, MessageTypes.Warning, ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready.ToString(), invoiceRef.ReferenceDocumentSerial);
                    }

                    var _invoice = _invoiceDataHandler.Find(i => i.Id == invoiceRef.ReferenceId);
                    if (_invoice != null)
                    {
                        if (_invoice.Status == InvoiceStatus.Void || _invoice.Status == InvoiceStatus.Close)
                        {
                            throw new FlowAdvanceException(ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready, MessageTypes.Warning, ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready.ToString(), invoiceRef.ReferenceDocumentSerial);
                        }
                    }
                }
            }
            else if (status == DebitNoteStatus.ReadjustCOAPayment && oldStatus == DebitNoteStatus.ReadjustCOARef)
            {
                if (creditNoteDocRefList.Count() <= 0 && debitNoteDocRefList.Count() <= 0)
                {
                    document.Status = DebitNoteStatus.ReadjustCOAPayment;
                }
                else
                {
                    document.Status = DebitNoteStatus.Create;
                }
            }
            else
            {
                document.Status = status;
            }

            items.Add(document);

            // Save returns how many records it wrote, so success here means exactly the one
            // document was saved.
            var result = _documentDataHandler.Save(CreateUpdateMode.Update, items.ToArray()) == items.Count;
            if (result)
            {
                // The final status is compared, so the hook runs on entering or leaving Void. For
                // example, old Void with final Create calls it, and Create to Complete does not.
                if (document.Status == DebitNoteStatus.Void || (oldStatus == DebitNoteStatus.Void && document.Status != DebitNoteStatus.Void))
                {
                    OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Update);

                }
            }
            //NOTE impact product inventory
            if (result && productInventories != null)
            {
                if (status == DebitNoteStatus.Void)
                {
                    _productInventoryLogic.DeleteProductInventory(document.Id, _documentType);
                }
                else
                {
                    _handleUpdateInventory(CreateUpdateMode.Create, coa, productInventories.ToArray());
                }
            }

            // Runs whether or not the save succeeded.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.Create, DocumentTypes.DebitNote);
            return result;

        }

        private void _setDeletePartialReference(DebitNoteStatus status, ref DebitNote item)
        {
        }
    
        /// <summary>
        /// Loads the contact's debit notes, fetches their JSON documents in one batch by ObjectId,
        /// and pairs each note with the JSON whose Id string equals its DocumentId. First throws if
        /// a note has no matching JSON document.
        /// </summary>
        public IList<IDocumentModel<DebitNote, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var _documentList = _contactService.GetContact(id, nav => nav.DebitNote).DebitNote.ToList();
            var _result = new List<IDocumentModel<DebitNote, MongoDocument>>();
            var _mongoList = _mongoHandler.FindDocuments(_documentList.Select(d => new ObjectId(d.DocumentId)).ToList());

            _documentList.ForEach(doc =>
            {
                _result.Add(new DocumentModel<DebitNote, MongoDocument>
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });

            return _result;
        }

        public bool Duplicate()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This and the following getters read the debit-note numbering settings from the current
        /// company's preferences.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.DebitNoteRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.DebitNoteStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.DebitNoteStartingMonth;
        }
        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.DebitNoteStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.DebitNotePrefix;
        }
        /// <summary>
        /// Maps the stored integer back to the DebitNoteStatus name. A value outside the enum gives
        /// its number as text.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((DebitNoteStatus)status).ToString();
        }

        public void OnUpgradeSuccess(IDocumentModel<DebitNote, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            throw new NotSupportedException();
        }

        public Task<bool> UpgradeAsync(IDocumentModel<DebitNote, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        /// <summary>
        /// Reads the first document reference, so with no references the member access on the null
        /// result throws. An invoice-based note is set to Complete before CreateUpgrade receives
        /// it. The method returns true in every case that does not throw.
        /// </summary>
        public bool Upgrade(IDocumentModel<DebitNote, MongoDocument> _document)
        {
            var isUpgradeFromInvoice = _document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType == DocumentTypes.Invoice;

            if (isUpgradeFromInvoice)
            {
                _document.Current.Status = DebitNoteStatus.Complete;

                _upgradeDebitNoteByInvoice.CreateUpgrade(this, _document);
            }


            return true;
        }

        /// <summary>
        /// Returns null when the user can view all debit notes or lacks view-self permission. It
        /// returns the current user's id only when view-self is granted without view-all.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var permissions = _currentProfile.GetPermissions();
            var userId = (long?)_currentProfile.User.Id;

            return (permissions[ModulePermissionAdvance.DebitNoteCanViewAll] || !permissions[ModulePermissionAdvance.DebitNoteCanViewSelf]) ? (long?)null : userId;
        }

        /// <summary>
        /// Every DebitNoteStatus value except Void, as integers, for the status set used when
        /// summing totals.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(DebitNoteStatus)).Cast<int>().Where(c => c != (int)DebitNoteStatus.Void).ToList();
        }
    }
}

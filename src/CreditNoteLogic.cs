/*
 * Handles credit notes: status changes, lookups by contact, numbering settings from the company
 * preferences, and creating a credit note from an invoice. ChangeStatus does most of the work. It
 * picks the stored status from the new status, the old status and any billing notes or receipts
 * that refer to the note. It then clears payment data when the note goes back to Unpaid and saves
 * the note. After a successful save it runs the status-change hook and the inventory updates.
 * Shared services, handlers and the document type come from the base class, which receives the
 * CreditNote document type in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.WebSocket;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using System.Threading.Tasks;
using Core.Interface;
using System.Web;

namespace Dallanix.Logic
{
    public class CreditNoteLogic : BaseInvoiceAdjustmentDocumentLogic<CreditNote, MongoDocument>, IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>>, IDocumentLogic
    {
        /// <summary>
        /// Creates the follow-on credit note in Upgrade when the note's first reference is an
        /// invoice.
        /// </summary>
        private IUpgradeDocumentService<CreditNote, Invoice, MongoDocument, MongoDocument> _upgradeCreditNoteByInvoice;
        /// <summary>
        /// Used only in ChangeStatus, to load the billing note that refers to this credit note.
        /// </summary>
        private IDataHandler<BillingNote> _billingNoteDataHandler;
        /// <summary>
        /// Used only in ChangeStatus, to check whether the referring receipt still exists.
        /// </summary>
        private IDataHandler<Receipt> _receiptDataHandler;
        private IDataHandler<DocumentReference> _documentReferenceDataHandler;
        /// <summary>
        /// Used when an Unpaid reset is checked against the originating invoice's status.
        /// </summary>
        private IDataHandler<Invoice> _invoiceDataHandler;
        /// <summary>
        /// Gives back petty cash when a paid note returns to Unpaid.
        /// </summary>
        private IBankTransferService _bankTransferService;
        public CreditNoteLogic(ICurrentProfile currentProfile,
            IDocumentDataHandler<CreditNote> dataHandler,
            IProductService productService,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDocumentSerialService<CreditNote> documentSerialService,
            IContactService contactService,
            IInventoryAdapter inventoryAdapter,
            IDataHandler<CreditNote> creditNoteDataHandler,
            IUpgradeDocumentService<CreditNote, Invoice, MongoDocument, MongoDocument> upgradeCreditNoteByInvoice,
            IRulesComplierService<CreditNote, MongoDocument> rulesComplierService,
            IProductInventoryLogic productInventoryLogic,
            ChartOfAccountLogic chartOfAccountLogic,
            IWebSocket webSocket,
            IDataHandler<BillingNote> billingNoteDataHandler,
            IDataHandler<Receipt> receiptDataHandler,
            IDataHandler<DocumentReference> documentReferenceDataHandler,
            IDataHandler<Invoice> invoiceDataHandler,
            IDocumentESHandler<Elasticsearch.DocumentESModel> documentESModel,
            IRedisDashboardsService redisDashboardsService,
            IBankTransferService bankTransferService)
            : base(currentProfile,
             DocumentTypes.CreditNote,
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
             redisDashboardsService)
        {
            _upgradeCreditNoteByInvoice = upgradeCreditNoteByInvoice;
            _billingNoteDataHandler = billingNoteDataHandler;
            _receiptDataHandler = receiptDataHandler;
            _documentReferenceDataHandler = documentReferenceDataHandler;
            _invoiceDataHandler = invoiceDataHandler;
            _bankTransferService = bankTransferService;
        }

        /// <summary>
        /// Runs the synchronous ChangeStatus and wraps its result in a completed task, so the
        /// caller's thread does the work.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }
        /// <summary>
        /// The dictionary maps note ids to target statuses, but only the first note returned by
        /// Find is changed and saved. Returns true when the save reports one updated row.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            var result = new List<CreditNote>();
            var creditNoteIds = statusList.Select(s => s.Key).ToList();
            var documents = Find(creditNoteIds);

            var document = documents.FirstOrDefault();
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }

            // Reads the target status for the note that was found. If the dictionary has no entry
            // for its id, FirstOrDefault gives the enum's default value.
            var targetStatus = (CreditNoteStatus)statusList.Where(c => c.Key == document.Id).Select(s => (CreditNoteStatus)s.Value).FirstOrDefault();

            // A note that belongs to a batch tax filing cannot be voided.
            if (document.BatchTaxFilingId != null && targetStatus == CreditNoteStatus.Voided)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Info, ExceptionCode.DocumentBatchFilingCreated.ToString());
            }

            // The old status is kept because every branch below, and the post-save hooks, compare
            // against it.
            var oldStatus = document.Status;
            document.Status = targetStatus;

            // checkToUnpaid is true only for a move from Voided or Posted to Unpaid. Those are the
            // moves that put stock back.
            var DocumentPostedVoided = oldStatus == CreditNoteStatus.Voided || oldStatus == CreditNoteStatus.Posted;
            var checkToUnpaid = targetStatus == CreditNoteStatus.Unpaid && DocumentPostedVoided == true;


            DocumentModel<CreditNote, MongoDocument> json = new DocumentModel<CreditNote, MongoDocument>();
            IList<MongoProductInventory> mongoProductInventories = null;

            // Stock is checked before the save. Voiding removes the note's inventory effect and
            // restoring to Unpaid adds it again. The returned records are applied only after a
            // successful save.
            if (targetStatus == CreditNoteStatus.Voided || checkToUnpaid)
            {
                // Builds a document model from the stored Mongo document, so the inventory check
                // and update see the saved line items.
                MongoDocument originalMongoDocument = _mongoHandler.FindDocument(new MongoDB.Bson.ObjectId(document.DocumentId));
                json.Current = document;
                json.CurrentJson = originalMongoDocument;
                json.Document = json.Current;
                json.JsonDocument = json.CurrentJson;

                //Check is negative stock quantity
                if (targetStatus == CreditNoteStatus.Voided)
                {
                    mongoProductInventories = _handleCheckInventory(CreateUpdateMode.Void, json);
                }
                else
                {
                    mongoProductInventories = _handleCheckInventory(CreateUpdateMode.Add, json);
                }
            }

            // references holds billing notes and refRef holds receipts that refer to this note
            // with the Receive type. They decide whether the note ends as Unpaid, Partial or
            // Referenced.
            var references = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.BillingNote, _documentType, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Receive }, false).ToList();
            var refRef = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, _documentType, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Receive }, false).ToList();

            // Restoring a note that a billing note already refers to. The note does not simply
            // become Unpaid.
            if (checkToUnpaid && references.Count() > 0)
            {
                // Only the first referring billing note is loaded and its status examined.
                long docRefId = references.FirstOrDefault().DocumentId;
                List<BillingNote> billingnotes = _billingNoteDataHandler.FindList(b => b.Id == docRefId).ToList();
                List<BillingNote> unpaidbillingnotes = billingnotes.Where(b => b.Status == BillingNoteStatus.Unpaid).ToList();
                List<BillingNote> paidBillingNote = billingnotes.Where(b => b.Status == BillingNoteStatus.Paid).ToList();
                List<BillingNote> cancelBillingNote = billingnotes.Where(b => b.Status == BillingNoteStatus.Cancelled).ToList();
                List<BillingNote> voidedbillingnotes = billingnotes.Where(b => b.Status == BillingNoteStatus.Voided).ToList();


                if (refRef.Count() <= 0)
                {
                    // DocumentPostedVoided is always true inside this branch, because
                    // checkToUnpaid requires it. Any billing note found with status Paid, Voided,
                    // Cancelled or Unpaid gives Partial. Example: an Unpaid billing note gives
                    // Partial. If no billing note is found by that id, the note becomes
                    // Referenced.
                    if (paidBillingNote.Count() > 0 || voidedbillingnotes.Count() > 0 || cancelBillingNote.Count() > 0 || (unpaidbillingnotes.Count() > 0 && (DocumentPostedVoided || oldStatus == CreditNoteStatus.Approved)))
                    {
                        document.Status = CreditNoteStatus.Partial;
                    }
                    else
                    {
                        document.Status = CreditNoteStatus.Referenced;
                    }
                }
                else
                {
                    // If a receipt also refers to the note, it becomes Referenced whatever the
                    // billing note's status.
                    document.Status = CreditNoteStatus.Referenced;
                }
            }
            else if (checkToUnpaid && refRef.Count() > 0)
            {
                // Restoring with only a receipt reference. The note is Referenced if the receipt
                // still exists, and Unpaid otherwise.
                long docRefId = refRef.FirstOrDefault().DocumentId;
                var receipts = _receiptDataHandler.FindList(b => b.Id == docRefId).ToList();
                if (receipts.Count() > 0)
                {
                    document.Status = CreditNoteStatus.Referenced;
                }
                else
                {
                    document.Status = targetStatus;
                }
            }
            else if (targetStatus == CreditNoteStatus.Unpaid && oldStatus == CreditNoteStatus.Voided && refRef.Count() <= 0 && references.Count() <= 0)
            {
                var parameters = new[] { document.Id };
                var invoiceRef = _documentReferenceService.GetDocs(parameters, DocumentTypes.CreditNote, DocumentTypes.Invoice).FirstOrDefault();

                if (invoiceRef != null)
                {
                    var parameterss = new[] { invoiceRef.ReferenceId };
                    // Looks for billing notes and receipts that refer to the source invoice with
                    // the Receive or Partial type. Either one stops the reset.
                    var cnRef = _documentReferenceService.GetRefDocs(parameterss, DocumentTypes.Invoice, DocumentTypes.BillingNote, new DocumentReferenceTypes[] {
             DocumentReferenceTypes.Receive,
             DocumentReferenceTypes.Partial
         }).FirstOrDefault();
                    var dnRef = _documentReferenceService.GetRefDocs(parameterss, DocumentTypes.Invoice, DocumentTypes.Receipt, new DocumentReferenceTypes[] {
             DocumentReferenceTypes.Receive,
             DocumentReferenceTypes.Partial
         }).FirstOrDefault();

                    if (cnRef != null || dnRef != null)
                    {
                        throw new FlowAdvanceException(ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready, MessageTypes.Void, ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready.ToString(), invoiceRef.ReferenceDocumentSerial);
                    }

                    var invoice = _invoiceDataHandler.Find(i => i.Id == invoiceRef.ReferenceId);
                    // A Paid or Cancelled source invoice also stops the reset. The error carries
                    // the invoice serial for the message.
                    if (invoice != null && (invoice.Status == InvoiceStatus.Paid || invoice.Status == InvoiceStatus.Cancelled))
                    {
                        throw new FlowAdvanceException(ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready, MessageTypes.Void, ExceptionCode.CannotResetCNDNwithINVRefBLCRECAlready.ToString(), invoiceRef.ReferenceDocumentSerial);
                    }
                }
            }
            else if (targetStatus == CreditNoteStatus.Unpaid && oldStatus == CreditNoteStatus.Referenced)
            {
                if (refRef.Count() <= 0 && references.Count() <= 0)
                {
                    document.Status = CreditNoteStatus.Unpaid;
                }
                else
                {
                    document.Status = CreditNoteStatus.Partial;
                }
            }
            else
            {
                document.Status = targetStatus;
            }


            // Going to Unpaid removes all payment details. The petty cash is given back first,
            // because it needs the Collected amount, which is zeroed just below.
            if (targetStatus == CreditNoteStatus.Unpaid)
            {
                if (document.MethodPayment == PaymentMethod.PettyCash)
                {
                    _bankTransferService
                    .ReceivePaymentPettyCash(document.PettyCashId.GetValueOrDefault(), document.Collected);
                }

                document.MethodPayment = null;
                document.DatePayment = null;
                document.Charge = null;
                document.Tax = null;
                document.Collected = default(decimal);
                document.PaymentWithHeld = default(decimal);
                document.Remarks = null;
                document.CheckNumber = null;
                document.CheckBankId = null;
                document.TransferBankId = null;
                document.CheckDatePaid = null;
                document.BankAccountNumber = null;
            }

            result.Add(document);
            // Success requires the saved row count to equal the number of notes passed to the save.
            var isSaveSuccess = _documentDataHandler.Save(CreateUpdateMode.Update, result.ToArray()) == result.Count;
            if (isSaveSuccess)
            {
                // The status-change hook runs with Update mode when the note ends Voided or leaves
                // Voided. It runs with Void mode when a Delete status is restored to Unpaid. Other
                // changes skip it.
                if (document.Status == CreditNoteStatus.Voided || (oldStatus == CreditNoteStatus.Voided && document.Status != CreditNoteStatus.Voided))
                {
                    OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Update);
                }
                else if (isSaveSuccess && document.Status == CreditNoteStatus.Unpaid && oldStatus == CreditNoteStatus.Delete)
                {
                    OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Void);
                }
            }

            // The inventory records exist only for a void or an Unpaid restore. Voiding deletes
            // this note's inventory entries, and restoring applies the records prepared before the
            // save.
            if (isSaveSuccess && mongoProductInventories != null)
            {
                if (targetStatus == CreditNoteStatus.Voided)
                {
                    _productInventoryLogic.DeleteProductInventory(document.Id, _documentType);
                }
                else
                {
                    _handleUpdateInventory(CreateUpdateMode.Add, json, mongoProductInventories.ToArray());
                }
            }

            // The dashboard cache is cleared and the update message is queued whether or not the
            // save succeeded.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.Update, DocumentTypes.CreditNote);

            return isSaveSuccess;
        }

        private void _setDeletePartialReference(CreditNoteStatus status, ref CreditNote item)
        {
        }

        /// <summary>
        /// Loads the contact with its credit notes and fetches every matching Mongo document in one
        /// call. Each note is then paired with its JSON by comparing ids as strings. First throws
        /// if a note's Mongo document is not returned. The search query parameter is not read.
        /// </summary>
        public IList<IDocumentModel<CreditNote, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var contact = _contactService.GetContact(id, nav => nav.CreditNote);
            var docs = contact.CreditNote.ToList();


            List<IDocumentModel<CreditNote, MongoDocument>> _result = new List<IDocumentModel<CreditNote, MongoDocument>>();
            var _mongoList = _mongoHandler.FindDocuments(docs.Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList());
            docs.ForEach(doc =>
            {
                _result.Add(new DocumentModel<CreditNote, MongoDocument>()
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });

            return _result;
        }

        /// <summary>
        /// The running-number settings below all come from the current company's preferences. The
        /// base logic uses them for credit note serials.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.CreditNoteRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.CreditNoteStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.CreditNoteStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.CreditNoteStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.CreditNotePrefix;
        }

        /// <summary>
        /// Casts the stored integer to the credit note status enum and returns its name. A value
        /// with no defined name comes back as its number.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((CreditNoteStatus)status).ToString();
        }

        #region Upgrade Document&Fields
        public void OnUpgradeSuccess(IDocumentModel<CreditNote, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            throw new NotSupportedException();
        }


        public Task<bool> UpgradeAsync(IDocumentModel<CreditNote, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }
        /// <summary>
        /// Only a note whose first reference is an invoice is upgraded. The status is set to Unpaid
        /// before the upgrade service runs, so the created note starts Unpaid. The method returns
        /// true in every case that does not throw.
        /// </summary>
        public bool Upgrade(IDocumentModel<CreditNote, MongoDocument> _document)
        {
            if (_document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType == DocumentTypes.Invoice)
            {
                _document.Current.Status = CreditNoteStatus.Unpaid;
                _upgradeCreditNoteByInvoice.CreateUpgrade(this, _document);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns the current user's id only when the user may view their own credit notes and
        /// lacks the general view permission. That limits queries to documents the user created. In
        /// every other case it returns null, so documents are not filtered by creator.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var permissions = _currentProfile.GetPermissions();
            var userId = (long?)_currentProfile.User.Id;
            if (permissions[ModulePermissionAdvance.CreditNoteViewMyDocs] != true || permissions[ModulePermissionAdvance.CreditNoteViewDoc] != false)
            {
                return null;
            }

            return userId;
        }

        /// <summary>
        /// Lists every credit note status value except Voided as integers. Totals are summed over
        /// these, so voided notes add nothing to the totals.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(CreditNoteStatus))
                .Cast<int>().Where(c => c != (int)CreditNoteStatus.Voided).ToList();
        }
    }
}

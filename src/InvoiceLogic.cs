/*
 * Carries the invoice-specific rules on top of the shared document logic: status changes, upgrades
 * from other document types, lookups by contact, numbering preferences and partial-payment status.
 * ChangeStatus is the central path. It loads the invoice and derives the final status from the
 * credit notes, debit notes, receipts and billing notes that refer to it. It then saves and, in
 * order, runs the partial-payment, deposit, success-callback and inventory steps, followed by the
 * dashboard and messaging steps. OnUpgradeSuccess feeds back into ChangeStatus, and Upgrade picks
 * one of three upgrade services by the type of the first document reference.
 */
using Core.Helpers;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;

namespace Dallanix.Logic
{
    /// <summary>
    /// Pairs each Invoice record with a MongoDocument body; the link is Invoice.DocumentId, which
    /// holds the Mongo ObjectId as a string and is parsed with new ObjectId wherever the body is
    /// loaded.
    /// </summary>
    public class InvoiceLogic : BaseDocumentLogic<Invoice, MongoDocument>, IDocumentLogic<IDocumentModel<Invoice, MongoDocument>>
    {
        /// <summary>
        /// One upgrade service per source document type; Upgrade chooses among these three by the
        /// first reference's ReferenceDocumentType.
        /// </summary>
        private IUpgradeDocumentService<Invoice, Quotation, MongoDocument, MongoDocument> _upgradeInvoiceByQuotation;
        private IUpgradeDocumentService<Invoice, BillingNote, MongoDocument, MongoDocument> _upgradeInvoiceByBillingNote;
        private IUpgradeDocumentService<Invoice, ReceivableInvoice, MongoDocument, MongoDocument> _upgradeInvoiceByReceivableInvoice;
        /// <summary>
        /// ChangeStatus uses these handlers only for FindList lookups, to read the current status
        /// of the first referring credit note or debit note and the deleted flag of the first
        /// referring receipt.
        /// </summary>
        private IDataHandler<CreditNote> _creditNoteDataHandler;
        private IDataHandler<DebitNote> _debitNoteDataHandler;
        private IDataHandler<Receipt> _receiptDataHandler;
        /// <summary>
        /// Used together with _qtHandler by GetDocumentSerialFromPartialQT to map quotation
        /// partial-payment rows back to the serials of their quotations.
        /// </summary>
        private IDataHandler<Dallanix.Data.Models.QuotationInvoicePartialPayment> _qtInvoicePartialPayment;
        private IDataHandler<Quotation> _qtHandler;
        /// <summary>
        /// Passes DocumentTypes.Invoice to the base so that the shared logic, including
        /// _documentType used for inventory deletion, works on invoices; the invoice-only
        /// dependencies are kept in the fields below.
        /// </summary>
        public InvoiceLogic(
            ICurrentProfile currentProfile,
            IDocumentDataHandler<Invoice> dataHandler,
            IProductService productService,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDocumentSerialService<Invoice> documentSerialService,
            IContactService contactService,
            IInventoryAdapter inventoryAdapter,
            IUpgradeDocumentService<Invoice, Quotation, MongoDocument, MongoDocument> upgradeInvoiceByQuotation,
            IUpgradeDocumentService<Invoice, BillingNote, MongoDocument, MongoDocument> upgradeInvoiceByBillingNote,
            IUpgradeDocumentService<Invoice, ReceivableInvoice, MongoDocument, MongoDocument> upgradeInvoiceByReceivableInvoice,
            GeneralLedger.IRulesComplierService<Invoice, MongoDocument> rulesComplierService,
            ProductInventoryLogic productInventoryLogic,
            GeneralLedger.ChartOfAccountLogic chartOfAccountLogic,
            IWebSocket webSocket,
            IDataHandler<CreditNote> creditNoteDataHandler,
            IDataHandler<Receipt> recieptDataHandler,
            IDataHandler<DebitNote> debitNoteDataHandler,
            IDataHandler<Dallanix.Data.Models.QuotationInvoicePartialPayment> qtInvoicePartialPayment,
            IDataHandler<Quotation> qtHandler,
            Elasticsearch.Interfaces.IDocumentESHandler<Elasticsearch.DocumentESModel> documentESModel,
            IRedisDashboardsService redisDashboardsService
            )
            :
            base(
                currentProfile,
                DocumentTypes.Invoice,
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
            _upgradeInvoiceByQuotation = upgradeInvoiceByQuotation;
            _upgradeInvoiceByBillingNote = upgradeInvoiceByBillingNote;
            _upgradeInvoiceByReceivableInvoice = upgradeInvoiceByReceivableInvoice;
            _creditNoteDataHandler = creditNoteDataHandler;
            _debitNoteDataHandler = debitNoteDataHandler;
            _receiptDataHandler = recieptDataHandler;
            _qtInvoicePartialPayment = qtInvoicePartialPayment;
            _qtHandler = qtHandler;
        }

        /// <summary>
        /// Runs ChangeStatus synchronously on the calling thread and wraps the result in an already
        /// completed task; no work is moved elsewhere.
        /// </summary>
        public System.Threading.Tasks.Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return System.Threading.Tasks.Task.FromResult(ChangeStatus(_statuses));
        }
        /// <summary>
        /// Takes a map from invoice id to requested status, but only the first invoice returned by
        /// Find has its status decided, while Save still receives the whole loaded list. Returns
        /// true when the save reports more than zero affected rows.
        /// </summary>
        public Boolean ChangeStatus(Dictionary<long, Enum> statusList)
        {
            // Prepare
            var ids = statusList.Select(s => s.Key).ToList();
            var documents = Find(ids);
            var document = documents.FirstOrDefault();
            // Throws when Find returns no invoice for the given ids, before any state is changed.
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }

            // Casts the requested value to InvoiceStatus; if the map has no entry for the found
            // id, FirstOrDefault gives the enum's zero value.
            var status = statusList.Where(c => c.Key == document.Id).Select(s => (InvoiceStatus)s.Value).FirstOrDefault();

            // Cancelling payment is refused once the invoice is linked to a batch tax filing; the
            // check runs before the status is touched, so nothing is saved.
            if (document.BatchTaxFilingId.HasValue && status == InvoiceStatus.PaymentCanceled)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Error, ExceptionCode.DocumentBatchFilingCreated.ToString(), null, null);
            }

            // The original status is kept because later branches and the success callbacks compare
            // against it, for example when PaymentCanceled changes back to WaitingReceipt.
            var _orgStatus = document.Status;
            document.Status = status;
            List<DocumentReferenceTypes> _depositRefTypes = new List<DocumentReferenceTypes>
            {
                DocumentReferenceTypes.DepositInvoice,
                DocumentReferenceTypes.DepositReceipt
            };
            // Deposit references pointing at this invoice are collected before the save; after a
            // successful cancel or return to WaitingReceipt they are passed to
            // _handleDepositDocument.
            var _depositRef = _documentReferenceService.GetReferringToMe(document).Where(c => _depositRefTypes.Contains(c.Type)).ToList();


            IDocumentModel<Invoice, MongoDocument> _model = new DocumentModel<Invoice, MongoDocument>();
            IList<MongoProductInventory> _inventories = null;
            // Inventory is checked only when cancelling payment or when returning to
            // WaitingReceipt from PaymentCanceled; the model is filled with both the record and
            // its stored Mongo body for that check.
            if (status == InvoiceStatus.PaymentCanceled || (status == InvoiceStatus.WaitingReceipt && _orgStatus == InvoiceStatus.PaymentCanceled))
            {
                var json = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                _model.Current = document;
                _model.CurrentJson = json;
                _model.Document = _model.Current;
                _model.JsonDocument = _model.CurrentJson;
                if (status == InvoiceStatus.PaymentCanceled)
                {
                    // A cancellation is checked as a deletion; a non-null result later triggers
                    // DeleteProductInventory once the save succeeds.
                    _inventories = _handleCheckInventory(CreateUpdateMode.Delete, _model);
                }
                else
                {
                    // A return from PaymentCanceled is checked as a change; the returned
                    // inventories are applied by _handleUpdateInventory after a successful save.
                    _inventories = _handleCheckInventory(CreateUpdateMode.Change, _model);
                }
            }

            // All reference lookups run up front so that the status decision and the migrate check
            // can share them. Debit notes are looked up with the CreditNote reference type, as
            // credit notes are.
            var referringReceipts = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.CreditNote, DocumentReferenceTypes.Document }).ToList();
            var partialReceipts = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.PartialReceiptIv }).ToList();
            var creditNoteRefs = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.CreditNote, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.CreditNote }).ToList();
            var debitNotes = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.DebitNote, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.CreditNote }).ToList();
            var referringBills = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.BillingNote, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Document }).ToList();
            // switch
            if (status == InvoiceStatus.WaitingReceipt)
            {
                // check for referring
                
                if (referringReceipts.Count() > 0 || creditNoteRefs.Count() > 0 || debitNotes.Count() > 0 || partialReceipts.Count() > 0)
                {
                    // A referring billing note takes priority over every other reference; only the
                    // first billing note's receipts are checked, and any such receipt gives
                    // CreditNoteReceived.
                    if (referringBills.Count() > 0)
                    {
                        if (_documentReferenceService.GetReferring(new List<long>() { referringBills.FirstOrDefault().DocumentId }, DocumentTypes.Receipt, DocumentTypes.BillingNote, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.CreditNote, DocumentReferenceTypes.Document }).ToList().Count() > 0)
                            document.Status = InvoiceStatus.CreditNoteReceived;
                        else
                            document.Status = InvoiceStatus.BillingNoteCreated;
                    }
                    else if(partialReceipts.Count() > 0)
                    {
                        document.Status = InvoiceStatus.PartialReceipt;
                    }
                    else if(creditNoteRefs.Count() > 0 && debitNotes.Count() <= 0)
                    {
                        var creditNoteId = creditNoteRefs.FirstOrDefault().DocumentId;
                        var currentCreditNote = _creditNoteDataHandler.FindList(c => c.Id == creditNoteId).FirstOrDefault();
                        
                        if (currentCreditNote.Status == CreditNoteStatus.Received)
                        {
                            // A receipt with a direct Document reference wins; otherwise the first
                            // referring receipt counts only if it is not marked deleted.
                            if (_documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Document }).ToList().Count() > 0)
                            {
                                document.Status = InvoiceStatus.CreditNoteReceived;
                            }
                            else if (referringReceipts.Count() > 0)
                            {
                                var docId = referringReceipts.FirstOrDefault().DocumentId;
                                var receipt = _receiptDataHandler.FindList(r => r.Id == docId && !r.IsDelete).FirstOrDefault();
                                if (receipt != null )
                                {
                                        document.Status = InvoiceStatus.CreditNoteReceived;
                                }
                                else
                                {
                                    document.Status = InvoiceStatus.BillingNoteCreated;
                                }
                            }
                            else 
                            {
                                document.Status = InvoiceStatus.BillingNoteCreated;
                            }
                        }
                        else if (currentCreditNote.Status == CreditNoteStatus.WaitingCreditNote || currentCreditNote.Status == CreditNoteStatus.DefaultOp)
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                        else
                        {
                            document.Status = InvoiceStatus.CreditNoteReceived;
                        }
                    }
                    else if (debitNotes.Count() > 0 && creditNoteRefs.Count() <= 0)
                    {
                        var debitNoteId = debitNotes.FirstOrDefault().DocumentId;
                        var currentDebitNote = _debitNoteDataHandler.FindList(c => c.Id == debitNoteId).FirstOrDefault();

                        if (currentDebitNote.Status == DebitNoteStatus.Received)
                        {
                            if (_documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Document }).ToList().Count() > 0)
                            {
                                document.Status = InvoiceStatus.CreditNoteReceived;
                            }
                            else if (referringReceipts.Count() > 0)
                            {
                                var docId = referringReceipts.FirstOrDefault().DocumentId;
                                var receipt = _receiptDataHandler.FindList(r => r.Id == docId && !r.IsDelete).FirstOrDefault();
                                if (receipt != null)
                                {
                                    document.Status = InvoiceStatus.CreditNoteReceived;
                                }
                                else
                                {
                                    document.Status = InvoiceStatus.BillingNoteCreated;
                                }
                            }
                            else
                            {
                                document.Status = InvoiceStatus.BillingNoteCreated;
                            }
                        }
                        else if (currentDebitNote.Status == DebitNoteStatus.WaitingDebitNote)
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                        else if (currentDebitNote.Status == DebitNoteStatus.DefaultOp)
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                        else
                        {
                            document.Status = InvoiceStatus.CreditNoteReceived;
                        }
                    }
                    else if (debitNotes.Count() > 0 && creditNoteRefs.Count() > 0)
                    {
                        var debitNoteId = debitNotes.FirstOrDefault().DocumentId;
                        var currentDebitNote = _debitNoteDataHandler.FindList(c => c.Id == debitNoteId).FirstOrDefault();
                        var creditNoteId = creditNoteRefs.FirstOrDefault().DocumentId;
                        var currentCreditNote = _creditNoteDataHandler.FindList(c => c.Id == creditNoteId).FirstOrDefault();

                        if (currentDebitNote.Status == DebitNoteStatus.Received && currentCreditNote.Status == CreditNoteStatus.Received)
                        {
                            var _refInv = _documentReferenceService.GetReferring(new List<long>() { document.Id }, DocumentTypes.Receipt, DocumentTypes.Invoice, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Document }).ToList();
                            if (referringBills.Count() <= 0 && _refInv.Count() <= 0 && referringReceipts.Count() <= 0)
                            {
                                document.Status = InvoiceStatus.BillingNoteCreated;
                            }
                            else
                            {
                                document.Status = InvoiceStatus.CreditNoteReceived;
                            }
                        }
                        else if (currentDebitNote.Status == DebitNoteStatus.WaitingDebitNote || currentCreditNote.Status == CreditNoteStatus.WaitingCreditNote || (_orgStatus == InvoiceStatus.PaymentCanceled && referringReceipts.Count() <= 0))
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                        else if (currentDebitNote.Status == DebitNoteStatus.DefaultOp)
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                        else
                        {
                            document.Status = InvoiceStatus.CreditNoteReceived;
                        }
                    }
                    else
                    {
                        // Reached only when receipts are the sole references, with no partial
                        // receipts, credit notes or debit notes; this counts as
                        // CreditNoteReceived.
                        document.Status = InvoiceStatus.CreditNoteReceived;
                    }
                }
                else
                {
                    // Nothing but possibly a billing note refers to the invoice; the billing
                    // note's receipts still decide the status, and only without a billing note
                    // does the invoice actually return to WaitingReceipt.
                    if (referringBills.Count() > 0)
                    {
                        if (_documentReferenceService.GetReferring(new List<long>() { referringBills.FirstOrDefault().DocumentId }, DocumentTypes.Receipt, DocumentTypes.BillingNote, new List<DocumentReferenceTypes>() { DocumentReferenceTypes.CreditNote, DocumentReferenceTypes.Document }).ToList().Count() > 0)
                        {
                            document.Status = InvoiceStatus.CreditNoteReceived;
                        }
                        else
                        {
                            document.Status = InvoiceStatus.BillingNoteCreated;
                        }
                    }
                    else
                    {
                        // Returning to WaitingReceipt with nothing referring to it clears every
                        // recorded payment detail: amounts go to zero and the deduction type goes
                        // back to Unknown.
                        document.MethodPayment = null;
                        document.DatePayment = null;
                        document.Charge = null;
                        document.Tax = null;
                        document.Collected = decimal.Zero;
                        document.PaymentWithHeld = decimal.Zero;
                        document.Remarks = null;
                        document.CheckNumber = null;
                        document.CheckBankId = null;
                        document.TransferBankId = null;
                        document.CheckDatePaid = null;
                        document.BankAccountNumber = null;
                        document.RemainingCollectedType = null;
                        document.RemainingCollected = decimal.Zero;
                        document.DeductionAmount = decimal.Zero;
                        document.PaymentDeductionType = Data.DeductionType.Unknown;
                    }
                }
            }

            // IsMigrate
            if (document.IsMigrate && _orgStatus == InvoiceStatus.CreditNoteReceived)
            {
                var context = (Dallanix.Data.InvoicingEntities)_documentDataHandler.Context();
                // Check Document Refer
                if (status == InvoiceStatus.WaitingReceipt)
                {
                    var refcre = _documentReferenceService.GetRefDocs(new long[] { document.Id }, DocumentTypes.Invoice, DocumentTypes.Receipt);
                    var _isApity = refcre.ToList().Count > 0;
                    if (!_isApity && debitNotes.Count()>0)
                    {
                        document.Status = InvoiceStatus.BillingNoteCreated;
                    }
                }
            }


            // The steps up to the inventory block run only when the save affected at least one
            // row; the dashboard cache removal and the message enqueue after them always run.
            bool result = _documentDataHandler.Save(CreateUpdateMode.Update, documents.ToArray()) > 0;
            // An invoice with no partial payment method is treated as Full, which skips the
            // partial-document update.
            var partialPaymentMethod = document.PartialPaymentMethod.HasValue ? document.PartialPaymentMethod.Value : PartialPaymentMethod.Full;
            if (result && (status == InvoiceStatus.PaymentCanceled || status == InvoiceStatus.WaitingReceipt))
            {
                
                // Any method ordered above Full means partial payments exist; the model gets a new
                // empty MongoDocument as its JSON, not the stored body.
                if (partialPaymentMethod > PartialPaymentMethod.Full)
                {
                    var partial = new DocumentModel<Invoice, MongoDocument>();
                    partial.Current = document;
                    partial.CurrentJson = new MongoDocument();
                    partial.Document = partial.Current;
                    partial.JsonDocument = partial.CurrentJson;
                    _handlePartialDocument(CreateUpdateMode.Update, partial);
                }
                
            }

            if (result && (status == InvoiceStatus.PaymentCanceled || status == InvoiceStatus.WaitingReceipt))
            {
                // Uses the deposit references captured before the status change, so deposits
                // linked at that point are updated even if the save changed which references
                // apply.
                if (_depositRef.Count() > 0)
                {
                    IDocumentModel<Invoice, MongoDocument> _deposit = new DocumentModel<Invoice, MongoDocument>();
                    _deposit.Current = document;
                    _deposit.CurrentJson = new MongoDocument();
                    _deposit.Document = _deposit.Current;
                    _deposit.JsonDocument = _deposit.CurrentJson;
                    _handleDepositDocument(CreateUpdateMode.Update, _deposit, _depositRef);
                }
            }
            // Callbacks follow the final status, not the requested one. Only NotApproval to
            // WaitingReceipt uses Delete mode. Cancellations, other moves into WaitingReceipt, and
            // moves out of PaymentCanceled into CreditNoteReceived, BillingNoteCreated or
            // PartialReceipt use Update. Other transitions raise no callback.
            if (result && (document.Status == InvoiceStatus.WaitingReceipt && _orgStatus == InvoiceStatus.NotApproval))
            {
                OnChangeStatusSuccess(document, (int)_orgStatus, CreateUpdateMode.Delete);
            }
            else if (result && (document.Status == InvoiceStatus.PaymentCanceled || document.Status == InvoiceStatus.WaitingReceipt))
            {
                OnChangeStatusSuccess(document, (int)_orgStatus, CreateUpdateMode.Update);
            }
            else if (result && (document.Status == InvoiceStatus.CreditNoteReceived && _orgStatus == InvoiceStatus.PaymentCanceled))
            {
                OnChangeStatusSuccess(document, (int)_orgStatus, CreateUpdateMode.Update);
            }
            else if (result && (document.Status == InvoiceStatus.BillingNoteCreated && _orgStatus == InvoiceStatus.PaymentCanceled))
            {
                OnChangeStatusSuccess(document, (int)_orgStatus, CreateUpdateMode.Update);
            }
            else if (result && (document.Status == InvoiceStatus.PartialReceipt && _orgStatus == InvoiceStatus.PaymentCanceled))
            {
                OnChangeStatusSuccess(document, (int)_orgStatus, CreateUpdateMode.Update);
            }
            

            // Inventory changes wait until the save has succeeded and run only if the earlier
            // check produced a result; a cancellation deletes the invoice's product inventory, and
            // a return from PaymentCanceled reapplies the checked inventories.
            if (result && _inventories != null)
            {
                if (status == InvoiceStatus.PaymentCanceled)
                {
                    _productInventoryLogic.DeleteProductInventory(document.Id, _documentType);
                }
                else
                {
                    _handleUpdateInventory(CreateUpdateMode.Change, _model, _inventories.ToArray());
                }

            }

            // Runs whether or not the save affected any rows, so dashboards are cleared and an
            // update message is queued even after a no-op.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.Update, DocumentTypes.Invoice);

            return result;
        }


        private void _setDeletePartialReference(InvoiceStatus status, ref Invoice item)
        {
        }

        /// <summary>
        /// Loads the contact with its Invoice navigation and fetches every Mongo body in one call.
        /// It then pairs each invoice with the body whose ObjectId string equals its DocumentId;
        /// First throws if no body matches.
        /// </summary>
        public IList<IDocumentModel<Invoice, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            List<Invoice> _invoice = _contactService.GetContact(id, nav => nav.Invoice).Invoice.ToList();

            IList<IDocumentModel<Invoice, MongoDocument>> _result = new List<IDocumentModel<Invoice, MongoDocument>>();

            var _mongoList = _mongoHandler.FindDocuments(_invoice.Select(d => new ObjectId(d.DocumentId)).ToList());

            _invoice.ForEach(doc =>
            {
                _result.Add(new DocumentModel<Invoice, MongoDocument>()
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });

            return _result;
        }

        /// <summary>
        /// The numbering settings come from the current company's preferences and are read again on
        /// each call, so changes to the profile show up at once.
        /// </summary>
        public override Nullable<DateTime> GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.InvoiceRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.InvoiceStartingNumber;
        }

        public Nullable<Int32> GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.InvoiceStartingMonth;
        }

        public Nullable<Int32> GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.InvoiceStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.InvoicePrefix;
        }

        /// <summary>
        /// Gives the enum member name, or the number as text when the value matches no
        /// InvoiceStatus member.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((InvoiceStatus)status).ToString();
        }

        /// <summary>
        /// Upgrading into a credit note or debit note marks the invoice BillingNoteCreated; any
        /// other target marks it CreditNoteReceived. Both go through ChangeStatus, so its save,
        /// callbacks, dashboard and message steps run.
        /// </summary>
        public void OnUpgradeSuccess(IDocumentModel<Invoice, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            InvoiceStatus _status;
            if (_toDocumentType == DocumentTypes.CreditNote || _toDocumentType == DocumentTypes.DebitNote)
            {
                _status = InvoiceStatus.BillingNoteCreated;
            }
            else
            {
                _status = InvoiceStatus.CreditNoteReceived;
            }
            ChangeStatus(new Dictionary<long, Enum>() {
                { _document.Current.Id, _status }
            });
        }

        public System.Threading.Tasks.Task<bool> UpgradeAsync(IDocumentModel<Invoice, MongoDocument> _document)
        {
            return System.Threading.Tasks.Task.FromResult(Upgrade(_document));
        }
        /// <summary>
        /// Dispatches on the first document reference, so at least one reference must exist.
        /// Quotation sets WaitingReceipt and BillingNote sets BillingNoteCreated before the
        /// upgrade; ReceivableInvoice keeps the incoming status, and other types do nothing. The
        /// result is always true.
        /// </summary>
        public bool Upgrade(IDocumentModel<Invoice, MongoDocument> _document)
        {
            switch (_document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType)
            {
                case DocumentTypes.Quotation:
                    {
                        _document.Current.Status = InvoiceStatus.WaitingReceipt;
                        _upgradeInvoiceByQuotation.CreateUpgrade(this, _document);
                        break;
                    }
                case DocumentTypes.BillingNote:
                    {
                        _document.Current.Status = InvoiceStatus.BillingNoteCreated;
                        _upgradeInvoiceByBillingNote.CreateUpgrade(this, _document);
                        break;
                    }
                case DocumentTypes.ReceivableInvoice:
                    {
                        _upgradeInvoiceByReceivableInvoice.CreateUpgrade(this, _document);
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// For each non-deleted partial-payment row whose RefDocumentId is in the list, looks up
        /// its non-deleted quotation and returns the quotation serial, the quotation id and the
        /// referring id. Rows whose quotation is missing or deleted produce no entry.
        /// </summary>
        public override List<DocumentReference> GetDocumentSerialFromPartialQT(List<long> documentId)
        {
            var _refQT = _qtInvoicePartialPayment.FindList(c => documentId.Contains(c.RefDocumentId) && c.IsDelete == false);
            List<DocumentReference> document = new List<DocumentReference>();
            foreach (var partial in _refQT)
            {
                DocumentReference insertdoc = new DocumentReference();
                var qt = _qtHandler.Find(q => q.Id == partial.QuotationId && q.IsDelete == false);
                if (qt != null)
                {
                    insertdoc.DocumentSerial = qt.DocumentSerial;
                    insertdoc.DocumentId = partial.QuotationId;
                    insertdoc.ReferenceId = partial.RefDocumentId;
                    document.Add(insertdoc);
                }
            }

            return document;
        }

        protected override long? GetCreateBy()
        {
            var permissionDict = _currentProfile.GetPermissions();
            long? CreateBy = _currentProfile.User.Id;
            // Returning null lifts the creator filter, so users who may see other members' records,
            // or who lack the own-records permission, get no creator restriction.
            if (permissionDict[ModulePermissionAdvance.SEE_OTHER_MEMBER] || (!(permissionDict[ModulePermissionAdvance.SEE_OTHER_OWN])))
            {
                return null;
            }
            else
            {
                return CreateBy;
            }
        }

        protected void _getPartialRef(IDocumentModel<Receipt, MongoDocument> document,ref Invoice _refInvoice)
        {
            // With no batch partial receipts the invoice goes back to WaitingReceipt; otherwise
            // the total paid across them decides between paid and partial.
            var _getPart = _documentReferenceService.GetBatchPartialReferring(_refInvoice.Id, DocumentTypes.Receipt).ToList();
            if (_getPart.Count == 0 )
            {
                _refInvoice.Status = InvoiceStatus.WaitingReceipt;
            }
            else
            {
                // Both sides are rounded to two places before comparing, so paying 99.995 against
                // a value of 100.00 rounds to 100.00 and marks the invoice CreditNoteReceived (paid).
                var TotalPayment = Math.Round(_documentReferenceService.GetPartialTotalPaid(_getPart),2);
                var TotalRref = Math.Round(_refInvoice.Value,2);
                _refInvoice.Status = (TotalPayment >= TotalRref) ? InvoiceStatus.CreditNoteReceived : InvoiceStatus.PartialReceipt;
            }
        }

        /// <summary>
        /// Returns the integer of every InvoiceStatus member except PaymentCanceled; an enum with
        /// five members, for example, yields four values.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(InvoiceStatus)).Cast<int>().Where(c => c != (int)InvoiceStatus.PaymentCanceled).ToList();
        }
    }
}

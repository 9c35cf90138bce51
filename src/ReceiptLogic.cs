/*
 * Manages receipt documents for the current company: changing their status, listing them by
 * contact, reading receipt numbering preferences, and upgrading receipts from invoices or billing
 * notes. Most of the logic keeps the invoices a receipt pays in step with it. When a receipt is
 * created, has its status changed or is deleted, each referenced invoice is re-totalled against
 * its batch-partial references and set to OPEN, PARTIAL or CLOSED. Receipts are saved through the
 * document data handler, and invoices through a separate invoice handler. ChangeStatus is the
 * central path: it sets the new status and recalculates invoices before saving, then notifies
 * listeners, enqueues a commit message and clears the dashboard cache.
 */
using Core.Interface;
using Elastic.Apm.Api;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Rules;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.WebSocket;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    /// <summary>
    /// Receipt-specific logic on top of the cumulative document base, which supplies the shared
    /// handlers, profile, reference service and notification helpers used below.
    /// </summary>
    public class ReceiptLogic : BaseCumulativeDocumentLogic<Receipt, MongoDocument>, ICumulativeDocumentLogic<IDocumentModel<Receipt, MongoDocument>>
    {
        /// <summary>
        /// Batch service handed out through GetBatchDocumentService; it is not used anywhere else
        /// here.
        /// </summary>
        private IBatchDocumentService<Receipt, Invoice> _batchDocumentService;
        /// <summary>
        /// Used by Upgrade when a receipt's first reference is an invoice.
        /// </summary>
        private IUpgradeDocumentService<Receipt, Invoice, MongoDocument, MongoDocument> _upgradeReceiptByInvoice;
        /// <summary>
        /// Used by UpgradeBatchDocument when a receipt's first reference is a billing note.
        /// </summary>
        private IUpgradeDocumentService<Receipt, BillingNote, MongoDocument, MongoDocument> _upgradeReceiptByBillingNote;
        /// <summary>
        /// Reads and saves the invoices whose status follows from the receipts that pay them.
        /// </summary>
        private IDataHandler<Invoice> _invoiceHandler;

        /// <summary>
        /// Passes the shared dependencies and the RECEIPT document type to the base class, and
        /// keeps the four receipt-specific services in fields.
        /// </summary>
        public ReceiptLogic(ICurrentProfile currentProfile,
                            IDocumentDataHandler<Receipt> dataHandler,
                            IProductService productService,
                            IDocumentReferenceService documentReferenceService,
                            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler,
                            IDataHandler<CompanyUser> companyUserHandler,
                            IDocumentSerialService<Receipt> documentSerialService,
                            IContactService contactService,
                            IDataHandler<Receipt> receiptHandler,
                            Adapters.IInventoryAdapter inventoryAdapter,
                            IBatchDocumentService<Receipt, Invoice> batchDocumentService,
                            IUpgradeDocumentService<Receipt, Invoice, MongoDocument, MongoDocument> upgradeReceiptByInvoice,
                            IUpgradeDocumentService<Receipt, BillingNote, MongoDocument, MongoDocument> upgradeReceiptByBillingNote,
                            IRulesComplierService<Receipt, MongoDocument> rulesComplierService,
                            ProductInventoryLogic productInventoryLogic,
                            ChartOfAccountLogic chartOfAccountLogic,
                            IWebSocket webSocket,
                            IDataHandler<Invoice> invoiceHandler,
                            Elasticsearch.Interfaces.IDocumentESHandler<Elasticsearch.DocumentESModel> documentESModel,
                            IRedisDashboardsService redisDashboardsService)
        : base(currentProfile, DocumentTypes.RECEIPT, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            this._batchDocumentService = batchDocumentService;
            this._upgradeReceiptByInvoice = upgradeReceiptByInvoice;
            this._upgradeReceiptByBillingNote = upgradeReceiptByBillingNote;
            this._invoiceHandler = invoiceHandler;
        }

        /// <summary>
        /// Runs ChangeStatus synchronously and wraps its result in a completed task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(this.ChangeStatus(_statuses));
        }

        /// <summary>
        /// Takes a map of document id to new status, but only the first document returned by Find
        /// has its status changed, while the whole found list is passed to Save.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            var _ids = statusList.Select(s => s.Key).ToList();
            var _documentList = Find(_ids);
            var document = _documentList.FirstOrDefault();
            if (document == null)
                throw new Exception("Document does not exists.");
            // Looks up the requested status by the chosen document's id; if that id has no entry,
            // the result is default(ReceiptStatus).
            var _status = statusList.Where(c => c.Key == document.Id).Select(s => (ReceiptStatus)s.Value).FirstOrDefault();
            var _currentStatus = document.Status;
            // The status must be set before HandleBatchPartial runs, because that method reads
            // receipt.Status to tell a cancellation from other status changes.
            document.Status = _status;
            // Moving to APPROVED clears every payment detail on the receipt: nullable fields
            // become null, and amounts such as Collected, PaymentWithHeld, RemainingCollected and
            // DeductionAmount become 0.
            if (_status == ReceiptStatus.APPROVED)
            {
                IPayableDocument payableDocument = document;
                payableDocument.MethodPayment = null;
                payableDocument.DatePayment = null;
                payableDocument.Charge = null;
                document.Tax = null;
                payableDocument.Collected = 0;
                payableDocument.PaymentWithHeld = 0;
                document.Remarks = null;
                payableDocument.CheckNumber = null;
                payableDocument.CheckBankId = null;
                payableDocument.TransferBankId = null;
                payableDocument.CheckDatePaid = null;
                payableDocument.BankAccountNumber = null;
                payableDocument.RemainingCollectedType = null;
                payableDocument.RemainingCollected = 0;
                payableDocument.DeductionAmount = 0;
                payableDocument.PaymentDeductionType = default(DeductionType);
            }
            // Leaving CANCEL and entering CANCEL both recalculate the invoices this receipt pays,
            // found through RECEIPT_INVOICE references to INVOICE documents; the two branches
            // differ only in the status HandleBatchPartial then sees on the receipt.
            if (_currentStatus == ReceiptStatus.CANCEL && _status != ReceiptStatus.CANCEL)
            {
                var _refIds = this._documentReferenceService.GetReferringToMe(document).Where(c =>
                                  c.Type == DocumentReferenceTypes.RECEIPT_INVOICE &&
                                  c.ReferenceDocumentType == DocumentTypes.INVOICE
                  ).Select(s => s.ReferenceId).ToList();
                HandleBatchPartial(CreateUpdateMode.CHANGESTATUS, document, _refIds);
            }
            else if (_status == ReceiptStatus.CANCEL)
            {
                var _refIds = this._documentReferenceService.GetReferringToMe(document).Where(c =>
                                 c.Type == DocumentReferenceTypes.RECEIPT_INVOICE &&
                                 c.ReferenceDocumentType == DocumentTypes.INVOICE
                 ).Select(s => s.ReferenceId).ToList();
                HandleBatchPartial(CreateUpdateMode.CHANGESTATUS, document, _refIds);
            }
            // Save returns a count, so success means at least one row was written.
            var _result = _documentDataHandler.Save(CreateUpdateMode.CHANGESTATUS, _documentList.ToArray()) > 0;
            // A DRAFT to APPROVED move is reported with DELETE mode. Any other successful change
            // is reported with CHANGESTATUS, unless the new status is PARTIAL, which gets no
            // notification.
            if (_result && (document.Status == ReceiptStatus.APPROVED && _currentStatus == ReceiptStatus.DRAFT))
            {
                OnChangeStatusSuccess(document, (int)_currentStatus, CreateUpdateMode.DELETE);
            }
            else if (_result && (document.Status != ReceiptStatus.PARTIAL))
            {
                OnChangeStatusSuccess(document, (int)_currentStatus, CreateUpdateMode.CHANGESTATUS);
            }
            // The commit message and the dashboard cache reset run whether or not the save
            // succeeded.
            EnqueueMessage(document, MessageMode.COMMIT, DocumentTypes.RECEIPT);
            _redisDashboardsService.Remove();
            return _result;
        }

        private void _setDeletePartialReference(ReceiptStatus status, ref Receipt item)
        {
        }

        /// <summary>
        /// Loads the contact's receipts, fetches all their Mongo documents in one query, and pairs
        /// each receipt with the document whose id string equals its DocumentId. First throws if a
        /// receipt has no matching Mongo document.
        /// </summary>
        public IList<IDocumentModel<Receipt, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var _result = new List<IDocumentModel<Receipt, MongoDocument>>();
            var _receiptList = _contactService.GetContact(id, nav => nav.Receipt).Receipt.ToList();
            var _mongoList = _mongoHandler.FindDocuments(_receiptList.Select(d => new ObjectId(d.DocumentId)).ToList());
            _receiptList.ForEach(doc =>
            {
                _result.Add(
                    new DocumentModel<Receipt, MongoDocument>
                    {
                        Current = doc,
                        CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                    });
            });
            return _result;
        }

        /// <summary>
        /// Numbering settings come from the current company's preferences; the getters below read
        /// the starting number, month, year and prefix in the same way.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return this._currentProfile.Company.CompanyPreferences.ReceiptRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return this._currentProfile.Company.CompanyPreferences.ReceiptStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return this._currentProfile.Company.CompanyPreferences.ReceiptStartingMonth;
        }

        public int? GetStartingYear()
        {
            return this._currentProfile.Company.CompanyPreferences.ReceiptStartingYear;
        }

        public string GetPrefix()
        {
            return this._currentProfile.Company.CompanyPreferences.ReceiptPrefix;
        }

        /// <summary>
        /// Converts a stored integer status to its ReceiptStatus name; a value with no matching
        /// member prints as the number.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((ReceiptStatus)status).ToString();
        }

        /// <summary>
        /// Sets the receipt back to DRAFT through ChangeStatus, so it runs the same invoice
        /// recalculation, save and notifications as any status change, and then notifies the rules
        /// compiler with APPROVE mode.
        /// </summary>
        public void OnUpgradeSuccess(IDocumentModel<Receipt, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            ChangeStatus(new Dictionary<long, Enum> { { _document.Current.Id, ReceiptStatus.DRAFT } });
            _rulesComplierService.Notify(_document, CreateUpdateMode.APPROVE, DocumentTypes.RECEIPT);
        }
        public Task<bool> UpgradeAsync(IDocumentModel<Receipt, MongoDocument> _document)
        {
            return Task.FromResult(this.Upgrade(_document));
        }
        /// <summary>
        /// Checks only the first document reference. When it points to an invoice, the receipt is
        /// marked APPROVED before it is passed to the invoice upgrade service. The method returns
        /// true whichever branch runs.
        /// </summary>
        public bool Upgrade(IDocumentModel<Receipt, MongoDocument> _document)
        {
            if (_document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType == DocumentTypes.INVOICE)
            {
                _document.Current.Status = ReceiptStatus.APPROVED;
                _upgradeReceiptByInvoice.CreateUpgrade(this, _document);
            }
            return true;
        }

        public override Task<bool> UpgradeBatchDocumentAsync(IDocumentModel<Receipt, MongoDocument> _document)
        {
            return Task.FromResult(this.UpgradeBatchDocument(_document));
        }
        /// <summary>
        /// Mirrors Upgrade for billing notes. When the first reference is a billing note, the
        /// receipt is marked APPROVED and passed to the batch upgrade service. It also returns true
        /// in every case.
        /// </summary>
        public override bool UpgradeBatchDocument(IDocumentModel<Receipt, MongoDocument> _document)
        {
            if (_document.Current.DocumentReferences.FirstOrDefault().ReferenceDocumentType == DocumentTypes.BILLINGNOTE)
            {
                _document.Current.Status = ReceiptStatus.APPROVED;
                _upgradeReceiptByBillingNote.CreateBatchUpgrade(this, _document);
            }
            return true;
        }

        /// <summary>
        /// The method's type parameters reuse the names Receipt and Invoice, so inside it they
        /// stand for the caller's type arguments. The as cast therefore yields null if the stored
        /// service does not match them.
        /// </summary>
        public override IBatchDocumentService<Receipt, Invoice> GetBatchDocumentService<Receipt, Invoice>()
        {
            return _batchDocumentService as IBatchDocumentService<Receipt, Invoice>;
        }
        /// <summary>
        /// Sets the status of every invoice, credit note and debit note in the given id lists that
        /// belongs to the current company and is not deleted. It returns all of them in refItems
        /// and saves them in one SaveChanges on the shared entity context.
        /// </summary>
        protected override void ChangeCumulativeReferenceStatus(
            out List<IDocument> refItems,
            IDocumentModel<Receipt, MongoDocument> document,
            List<long> allRefInvIds,
            List<long> allRefCnIds,
            List<long> allRefDnIds,
            List<long> includedRefInvIds,
            List<long> excludedRefInvIds)
        {
            var documentHandlerRoot = _documentDataHandler.Context() as InvoicingEntities;
            //Update invoice next status by balance
            refItems = new List<IDocument>();
            var shallUpdateInvs = documentHandlerRoot.Invoice
                          .Where(c => c.CompanyId == this._currentProfile.Company.Id && allRefInvIds.Contains(c.Id) 
                          && !c.IsDelete).ToList();
            // If any referenced invoice is migrated, rule compilation is switched off for this
            // receipt. Its RuleCompileStatus is set to SUCESS_NO_RULES on both the tracked entity
            // and the model, and the entity change is saved by the SaveChanges at the end.
            if (shallUpdateInvs.Where(c => c.IsMigrate).Count() > 0)
            {
                CompileRules = false;
                var _entity = documentHandlerRoot.Receipt.Where(c => c.Id == document.Current.Id &&
                     c.CompanyId == _currentProfile.Company.Id).FirstOrDefault();
                _entity.RuleCompileStatus = RuleCompileStatus.SUCESS_NO_RULES;
                document.Current.RuleCompileStatus = _entity.RuleCompileStatus;
            }
            shallUpdateInvs.ForEach(doc =>
            {
                // With INVOICE_CLOSED as the partial payment method, invoice statuses are left as
                // they are. Otherwise included invoices become CLOSED, and excluded invoices
                // reopen unless they are already CLOSED.
                if (document.Current
                    .PartialPaymentMethod != PartialPaymentMethod.INVOICE_CLOSED)
                {
                    if (includedRefInvIds.Contains(doc.Id))
                    {
                        doc.Status = InvoiceStatus.CLOSED;
                    }
                    else if (
                        excludedRefInvIds.Contains(doc.Id) &&
                        doc.Status != InvoiceStatus.CLOSED
                        )
                    {
                        doc.Status = InvoiceStatus.OPEN;
                    }
                }
            });

            refItems.AddRange(shallUpdateInvs.Cast<IDocument>().ToList());

            var shallUpdateCns = documentHandlerRoot.CreditNote
                        .Where(c => c.CompanyId == this._currentProfile.Company.Id && allRefCnIds.Contains(c.Id) && !c.IsDelete).ToList();
            shallUpdateCns.ForEach(doc =>
            {
                // Every referenced credit note and debit note is marked CLAIMED, whatever its
                // previous status.
                doc.Status = CreditNoteStatus.CLAIMED;
            });

            refItems.AddRange(shallUpdateCns.Cast<IDocument>().ToList());
            var shallUpdateDns = documentHandlerRoot.DebitNote
                        .Where(c => c.CompanyId == this._currentProfile.Company.Id && allRefDnIds.Contains(c.Id) && !c.IsDelete).ToList();
            shallUpdateDns.ForEach(doc =>
            {
                doc.Status = DebitNoteStatus.CLAIMED;
            });
            refItems.AddRange(shallUpdateDns.Cast<IDocument>().ToList());

            //Save related document if exists
            documentHandlerRoot.SaveChanges();
        }
        /// <summary>
        /// Returns the current user's id only when the user has OWN but not ALL permission; in
        /// every other case it returns null.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var _perms = this._currentProfile.GetPermissions();
            var createBy = (long?)this._currentProfile.User.Id;

            if (_perms[ModulePermissionAdvance.ALL] ||
                !_perms[ModulePermissionAdvance.OWN])
            {
                return null;
            }
            return createBy;
        }

        /// <summary>
        /// For each invoice this new receipt pays, adds the receipt's partial amount to the total
        /// already paid by batch-partial references, both rounded to 2 places. For example, with an
        /// invoice of 1000.00 and 600.00 already paid, 400.00 closes the invoice, 300.00 leaves it
        /// PARTIAL, and 450.00 throws TotalPartialAmountMaxExceeded.
        /// </summary>
        public override void HandleCreateBatchPartial(
            IDocumentModel<Receipt, MongoDocument> document
            )
        {
            // Invoice lines are recognised by their document type, and their DocumentId must be
            // set because .Value is read.
            var allRefInvIds = document.CurrentJson.ProductItems.Where(c =>
            c.DocumentType == DocumentTypes.INVOICE).Select(s => s.DocumentId.Value).ToList();
            var allRefInvs = _invoiceHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && allRefInvIds.Contains(c.Id) && !c.IsDelete).ToList();
            allRefInvs.ForEach(_refInvoice =>
            {
                var garanteeBatchPartialRefs = _documentReferenceService.GetBatchPartialReferring(_refInvoice.Id, DocumentTypes.INVOICE).ToList();
                var invoiceValue = Math.Round(_refInvoice.Value, 2);
                var partialTotalPaid = Math.Round(_documentReferenceService.GetBatchPartialTotalPaid(garanteeBatchPartialRefs, _refInvoice), 2);
                // First throws if the receipt has no product line for this invoice, so every
                // invoice found must come from the receipt's own lines.
                var _currentAmountToSet = document.CurrentJson.ProductItems.Where(c => c.DocumentId == _refInvoice.Id).First();
                if (_currentAmountToSet != null)
                {
                    partialTotalPaid += _currentAmountToSet.PartialAmount.GetValueOrDefault();
                }

                // Nothing is saved when an invoice would be overpaid; the exception stops the loop
                // before the save below.
                if (partialTotalPaid > invoiceValue)
                {
                     throw new FlowAdvanceException(ExceptionCode.TotalPartialAmountMaxExceeded, MessageTypes.ERROR, ExceptionCode.TotalPartialAmountMaxExceeded.ToString(), null, null);
                }
                if (partialTotalPaid == invoiceValue)
                {
                    _refInvoice.Status = InvoiceStatus.CLOSED;
                }
                else
                {
                    _refInvoice.Status = InvoiceStatus.PARTIAL;
                }
            });
            _invoiceHandler.Save(CreateUpdateMode.CHANGESTATUS, allRefInvs.ToArray());
        }
        /// <summary>
        /// Recalculates each given invoice's status from the batch-partial references that remain,
        /// leaving out this receipt's own reference in every handled case. Modes other than
        /// CHANGESTATUS and DELETE leave statuses unchanged, but the invoices are still saved.
        /// </summary>
        public override void HandleBatchPartial(
            CreateUpdateMode mode, Receipt receipt, List<long> allRefInvIds
            )
        {
            var allRefInvs = _invoiceHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && allRefInvIds.Contains(c.Id) && !c.IsDelete).ToList();
            // The receipt's Mongo document is loaded once before the loop. Only the non-cancel
            // CHANGESTATUS branch reads it, to get this receipt's partial amount per invoice.
            var mongoData = _mongoHandler.FindDocument(new ObjectId(receipt.DocumentId));
            allRefInvs.ForEach(_refInvoice =>
                        {

                            var garanteeBatchPartialRefs = _documentReferenceService.GetBatchPartialReferring(_refInvoice.Id, DocumentTypes.INVOICE).ToList();
                            var invoiceValue = Math.Round(_refInvoice.Value, 2);
                            decimal partialTotalPaid = 0;
                            // A cancelled receipt no longer counts toward the invoice, so its own
                            // reference is dropped before totalling the rest. An invoice that no
                            // other receipt refers to goes back to OPEN. Otherwise it only
                            // drops to PARTIAL when the remaining payments fall short of its
                            // value; otherwise its status is left as it was.
                            if (mode == CreateUpdateMode.CHANGESTATUS && receipt.Status == ReceiptStatus.CANCEL)
                            {
                                garanteeBatchPartialRefs = garanteeBatchPartialRefs.Where(rec => rec.DocumentId != receipt.Id).ToList();
                                partialTotalPaid = Math.Round(_documentReferenceService.GetBatchPartialTotalPaid(garanteeBatchPartialRefs, _refInvoice), 2);
                                if (garanteeBatchPartialRefs.Count == 0)
                                {
                                    _refInvoice.Status = InvoiceStatus.OPEN;
                                }
                                else if (partialTotalPaid < invoiceValue)
                                {
                                    _refInvoice.Status = InvoiceStatus.PARTIAL;
                                }
                            }
                            else
                            {
                                // A status change other than cancellation counts this receipt's
                                // amount again, taken from its Mongo lines, on top of the other
                                // references. It then applies the same overpayment check and
                                // CLOSED or PARTIAL rule as HandleCreateBatchPartial.
                                if (mode == CreateUpdateMode.CHANGESTATUS)
                                {
                                    garanteeBatchPartialRefs = garanteeBatchPartialRefs.Where(rec => rec.DocumentId != receipt.Id).ToList();
                                    partialTotalPaid = Math.Round(_documentReferenceService.GetBatchPartialTotalPaid(garanteeBatchPartialRefs, _refInvoice), 2);
                                    var _currentAmountToSet = mongoData.ProductItems.Where(product => product.DocumentId == _refInvoice.Id).First();
                                    if (_currentAmountToSet != null)
                                    {
                                        partialTotalPaid += _currentAmountToSet.PartialAmount.GetValueOrDefault();
                                    }

                                    if (partialTotalPaid > invoiceValue)
                                    {
                                        throw new FlowAdvanceException(ExceptionCode.TotalPartialAmountMaxExceeded, MessageTypes.ERROR, ExceptionCode.TotalPartialAmountMaxExceeded.ToString(), null, null);
                                    }
                                    if (partialTotalPaid == invoiceValue)
                                    {
                                        _refInvoice.Status = InvoiceStatus.CLOSED;
                                    }
                                    else
                                    {
                                        _refInvoice.Status = InvoiceStatus.PARTIAL;
                                    }
                                }
                                // On delete, the invoice reopens if no other reference remains.
                                // Otherwise it becomes CLOSED when the others cover it exactly, so
                                // an invoice of 500.00 with 500.00 left from other receipts stays
                                // closed, and PARTIAL in any other case.
                                if (mode == CreateUpdateMode.DELETE)
                                {
                                    garanteeBatchPartialRefs = garanteeBatchPartialRefs.Where(rec => rec.DocumentId != receipt.Id).ToList();
                                    partialTotalPaid = Math.Round(_documentReferenceService.GetBatchPartialTotalPaid(garanteeBatchPartialRefs, _refInvoice), 2);
                                    if (garanteeBatchPartialRefs.Count == 0)
                                    {
                                        _refInvoice.Status = InvoiceStatus.OPEN;
                                    }
                                    else
                                    {
                                        if (partialTotalPaid == invoiceValue)
                                        {
                                            _refInvoice.Status = InvoiceStatus.CLOSED;
                                        }
                                        else
                                        {
                                            _refInvoice.Status = InvoiceStatus.PARTIAL;
                                        }
                                    }
                                }
                            }
                        });

            //Save related document if exists
            _invoiceHandler.Save(CreateUpdateMode.CHANGESTATUS, allRefInvs.ToArray());
        }


        /// <summary>
        /// The statuses whose receipts count toward totals, as integers: every ReceiptStatus value
        /// except CANCEL.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(ReceiptStatus)).Cast<int>().Where(c => c != (int)ReceiptStatus.CANCEL).ToList();
        }
    }
}

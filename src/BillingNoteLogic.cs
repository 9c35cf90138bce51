/*
 * Applies the shared cumulative document logic to billing notes. ChangeStatus is the central path:
 * it loads the note, picks a final status from the linked invoices, debit notes and deposits,
 * saves it, then runs partial-payment handling, deposit handling, the accounting callback,
 * dashboard cache removal and message enqueueing in that order. Upgrades from quotations or
 * deposits and the upgrade-success callback both go through ChangeStatus. When a cumulative note
 * is saved, the referenced invoices, credit notes and debit notes get new statuses. Numbering
 * settings come from the current company's preferences, and batch operations throw.
 */
using Core.Interface;
using Dallanix.APIClient;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.WebSocket;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dallanix.Logic.GeneralLedger;
using AutoMapper;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch;
using Dallanix.CurrentProfile;

namespace Dallanix.Logic
{
    public partial class BillingNoteLogic : BaseCumulativeDocumentLogic<BillingNote, MongoDocument>, IDocumentLogic<IDocumentModel<BillingNote, MongoDocument>>
    {
        /// <summary>
        /// Used by Upgrade to record the upgrade when the note's first reference is a quotation.
        /// </summary>
        private IUpgradeDocumentService<BillingNote, Quotation, MongoDocument, MongoDocument> _upgradeBillingNoteByQuotation;
        private IBatchDocumentService<BillingNote, Invoice> _batchDocumentService;
        /// <summary>
        /// Rows linking quotations to billing notes for partial payment, read by
        /// GetDocumentSerialFromPartialQT.
        /// </summary>
        private IDataHandler<QuotationBillingNotePartialPayment> _qtBillingNotePartialPayment;
        /// <summary>
        /// Looks up quotations so their serials can be copied into document references.
        /// </summary>
        private IDataHandler<Quotation> _qtHandler;

        /// <summary>
        /// Most dependencies go straight to the base class; only the four fields above are kept
        /// here.
        /// </summary>
        public BillingNoteLogic(ICurrentProfile currentProfile, IDocumentDataHandler<BillingNote> dataHandler, IProductService productService, IDocumentReferenceService documentReferenceService, IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler, IDataHandler<CompanyUser> companyUserHandler, IDocumentSerialService<BillingNote> documentSerialService, IContactService contactService, IDataHandler<BillingNote> billingNoteHandler, IBatchDocumentService<BillingNote, Invoice> batchDocumentService, IUpgradeDocumentService<BillingNote, Quotation, MongoDocument, MongoDocument> upgradeBillingNoteByQuotation, IInventoryAdapter inventoryAdapter, ProductInventoryLogic productInventoryLogic, ChartOfAccountLogic chartOfAccountLogic, IWebSocket webSocket, IDataHandler<QuotationBillingNotePartialPayment> qtBillingNotePartialPayment, IDataHandler<Quotation> qtHandler, IRulesComplierService<BillingNote, MongoDocument> rulesComplierService, IDocumentESHandler<DocumentESModel> documentESModel,IRedisDashboardsService redisDashboardsService) : base(currentProfile, DocumentTypes.BillingNote, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            this._batchDocumentService = batchDocumentService;
            this._upgradeBillingNoteByQuotation = upgradeBillingNoteByQuotation;
            this._qtBillingNotePartialPayment = qtBillingNotePartialPayment;
            this._qtHandler = qtHandler;
        }

        /// <summary>
        /// Runs the synchronous ChangeStatus and wraps its result; no work is awaited.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        /// <summary>
        /// Only the first document returned by Find is changed. The method returns true only when
        /// the save count equals the number of dictionary entries, so it is built around a single
        /// entry.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> statusList)
        {
            List<BillingNote> documents = new List<BillingNote>();
            List<long> keys = statusList.Select(s => s.Key).ToList();
            var searchingDoc = this.Find(keys);
            BillingNote document = searchingDoc.FirstOrDefault();
            // Throws when none of the given keys match a billing note.
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }
            // The requested status comes from the entry keyed by the found document's Id; with no
            // such entry it falls back to the enum's default value.
            BillingNoteStatus newStatus = statusList.Where(c => c.Key == document.Id).Select(s => (BillingNoteStatus)s.Value).FirstOrDefault();
            BillingNoteStatus oldStatus = document.Status;
            document.Status = newStatus;
            // Reference types for deposits used in or refunded through this note, used to filter
            // the references pointing at it.
            var refTypes = new List<DocumentReferenceTypes> { DocumentReferenceTypes.DepositUsedInBN, DocumentReferenceTypes.DepositRefundedInBN };
            // Invoices that refer to this note through a full or a partial link; a non-empty list
            // changes how a void is stored.
            var listBill = _documentReferenceService.GetReferring(new List<long> { document.Id }, DocumentTypes.Invoice, DocumentTypes.BillingNote, new List<DocumentReferenceTypes> { DocumentReferenceTypes.InvoiceInBN, DocumentReferenceTypes.InvoicePartialInBN }).ToList();
            var listDn = _documentReferenceService.GetReferring(new List<long> { document.Id }, DocumentTypes.DebitNote, DocumentTypes.BillingNote, new List<DocumentReferenceTypes> { DocumentReferenceTypes.DebitNoteInBN }).ToList();
            var depositilt = _documentReferenceService.GetReferringToMe(document).Where(c => refTypes.Contains(c.Type)).ToList();
            var preChangeStatus = new List<BillingNoteStatus>() { BillingNoteStatus.Approved, BillingNoteStatus.Paid, BillingNoteStatus.PartialApproved };
            // The invoice check runs first. Example: voiding a note that was Approved and has a
            // referring invoice stores VoidedAndInvoice instead of Voided.
            if (newStatus == BillingNoteStatus.Voided && preChangeStatus.Contains((BillingNoteStatus)oldStatus) && listBill.Count() > 0)
            {
                document.Status = BillingNoteStatus.VoidedAndInvoice;
            }
            else if (newStatus == BillingNoteStatus.Voided && preChangeStatus.Contains((BillingNoteStatus)oldStatus) && listDn.Count() > 0 && document.IsComplieAccountingRule)
            {
                document.Status = BillingNoteStatus.Paid;

            }
            else
            {
                document.Status = newStatus;
            }
            documents.Add(document);
            // The save happens before any side effect, and each follow-up step below requires a
            // positive result.
            var result = _documentDataHandler.Save(CreateUpdateMode.Edit, documents.ToArray());
            // A note with no partial payment method is treated as SevenPlusThree, which the check
            // below compares against Normal.
            var tmp_m_method = document.PartialPaymentMethod == null ? PartialPaymentMethod.SevenPlusThree : document.PartialPaymentMethod.Value;
            if (result > 0)
            {
                // Partial handling uses the requested status, not the stored one, and gets a
                // wrapper with an empty MongoDocument.
                if (newStatus == BillingNoteStatus.PartialPaid || newStatus == BillingNoteStatus.PartialApproved)
                {
                    if (tmp_m_method > PartialPaymentMethod.Normal)
                    {
                        var partiallist = new DocumentModel<BillingNote, MongoDocument> { Current = document, CurrentJson = new MongoDocument() };
                        _handlePartialDocument(CreateUpdateMode.Edit, partiallist);
                    }
                }
            }
            if (result > 0)
            {
                // Deposit references collected earlier are handled only when the note is approved
                // or partially approved.
                if (newStatus == BillingNoteStatus.Approved || newStatus == BillingNoteStatus.PartialApproved)
                {
                    if (depositilt.Count() > 0)
                    {
                        var listdeposit = new DocumentModel<BillingNote, MongoDocument> { Current = document, CurrentJson = new MongoDocument() };
                        _handleDepositDocument(CreateUpdateMode.Edit, listdeposit, depositilt);
                    }
                }
            }

            // The accounting callback uses the stored status: it fires when a non-batch note
            // leaves Paid, or when it ends as Paid. Ending as Paid includes a void request turned
            // into Paid by the debit-note rule.
            if (result > 0 && !document.IsBatchDocument && document.Status != BillingNoteStatus.Paid && oldStatus == BillingNoteStatus.Paid)
            {
                OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Edit, null);
            }
            else if (result > 0 && !document.IsBatchDocument && document.Status == BillingNoteStatus.Paid)
            {
                OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Edit, null);
            }
            // Cache removal and the edit message run even when the save returned zero.
            _redisDashboardsService.Remove();
            EnqueueMessage(document, MessageMode.Edit, DocumentTypes.BillingNote);
            return result == statusList.Count;
        }

        /// <summary>
        /// Loads the contact's billing notes through its navigation property and fetches all their
        /// Mongo documents in one query. Each note is paired with its Mongo document by comparing
        /// the ObjectId string with DocumentId; First throws if a note has no matching Mongo
        /// document.
        /// </summary>
        public IList<IDocumentModel<BillingNote, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var _contacts = _contactService.GetContact(id, nav => nav.BillingNote).BillingNote.ToList();
            List<IDocumentModel<BillingNote, MongoDocument>> _result = new List<IDocumentModel<BillingNote, MongoDocument>>();
            IList<MongoDocument> _mongoList = _mongoHandler.FindDocuments(_contacts.Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList());
            _contacts.ForEach(doc =>
            {
                _result.Add(new DocumentModel<BillingNote, MongoDocument>()
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });
            return _result;
        }

        /// <summary>
        /// This getter and the ones below read billing-note numbering settings from the current
        /// company's preferences.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.BillingNoteRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.BillingNoteStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.BillingNoteStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.BillingNoteStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.BillingNotePrefix;
        }

        /// <summary>
        /// Converts the number to the status name; a value that is not defined in the enum comes
        /// back as the number written as text.
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((BillingNoteStatus)status).ToString();
        }

        /// <summary>
        /// An upgrade to an invoice stores VoidedAndInvoice and an upgrade to any other type stores
        /// Paid. The change goes through ChangeStatus, so all its side effects run, and a false
        /// result turns into an exception.
        /// </summary>
        public void OnUpgradeSuccess(IDocumentModel<BillingNote, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            BillingNoteStatus? status;
            if (_toDocumentType == DocumentTypes.Invoice)
            {
                status = BillingNoteStatus.VoidedAndInvoice;
            }
            else
            {
                status = BillingNoteStatus.Paid;
            }
            if (!this.ChangeStatus(new Dictionary<long, Enum>() { { _document.Current.Id, status.Value } }))
            {
                throw new Exception("Document cannot change status.");
            }
        }

        public Task<bool> UpgradeAsync(IDocumentModel<BillingNote, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        /// <summary>
        /// Looks only at the first document reference and expects one to exist. A quotation
        /// reference approves the note and records the upgrade; a deposit reference only approves
        /// it. Other reference types leave the status unchanged, and the method returns true in
        /// every case.
        /// </summary>
        public bool Upgrade(IDocumentModel<BillingNote, MongoDocument> _document)
        {
            var _refDoc = _document.Current.DocumentReferences.FirstOrDefault();
            switch (_refDoc.ReferenceDocumentType)
            {
                case DocumentTypes.Quotation:
                    _document.Current.Status = BillingNoteStatus.Approved;
                    this._upgradeBillingNoteByQuotation.CreateUpgrade(this, _document);
                    break;
                case DocumentTypes.Deposit:
                    _document.Current.Status = BillingNoteStatus.Approved;
                    break;
            }
            return true;
        }

        public override Task<bool> UpgradeBatchDocumentAsync(IDocumentModel<BillingNote, MongoDocument> _document)
        {
            return Task.FromResult(UpgradeBatchDocument(_document));
        }

        /// <summary>
        /// Batch upgrades and batch partial handling are not supported for billing notes, and each
        /// of these overrides throws.
        /// </summary>
        public override bool UpgradeBatchDocument(IDocumentModel<BillingNote, MongoDocument> _document)
        {
            throw new NotSupportedException();
        }

        public override void HandleBatchPartial(CreateUpdateMode mode, BillingNote receipt, List<long> allRefInvIds)
        {
            throw new NotSupportedException();
        }

        public override void HandleCreateBatchPartial(IDocumentModel<BillingNote, MongoDocument> _document)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Casts the injected batch service to the type named by the method's own generic
        /// parameters.
        /// </summary>
        public override IBatchDocumentService<BillingNote, Invoice> GetBatchDocumentService<BillingNote, Invoice>()
        {
            return (IBatchDocumentService<BillingNote, Invoice>)this._batchDocumentService;
        }

        /// <summary>
        /// For each non-deleted partial-payment row that refers to one of the given ids, builds a
        /// reference with the quotation's serial, the quotation id as DocumentId and the referring
        /// id as ReferenceId. Rows whose quotation is missing or deleted are skipped. Each row
        /// needs its own quotation lookup.
        /// </summary>
        public override List<DocumentReference> GetDocumentSerialFromPartialQT(List<long> documentId)
        {
            var dbtk = _qtBillingNotePartialPayment.FindList(c => documentId.Contains(c.RefDocumentId) && !c.IsDelete);
            var result = new List<DocumentReference>();
            foreach (var partial in dbtk)
            {
                var qn_ref = new DocumentReference();
                var quotation = _qtHandler.Find(q => q.Id == partial.QuotationId && !q.IsDelete);
                if(quotation != null)
                {
                    qn_ref.DocumentSerial = quotation.DocumentSerial;
                    qn_ref.DocumentId = partial.QuotationId;
                    qn_ref.ReferenceId = partial.RefDocumentId;
                    result.Add(qn_ref);
                }
                
            }
            return result;
        }

        /// <summary>
        /// Loads the current company's referenced invoices, credit notes and debit notes, changes
        /// their statuses and collects them in refItems. All the changes are committed with one
        /// SaveChanges on the shared context.
        /// </summary>
        protected override void ChangeCumulativeReferenceStatus(out List<IDocument> refItems, IDocumentModel<BillingNote, MongoDocument> document, List<long> allRefInvIds, List<long> allRefCnIds, List<long> allRefDnIds, List<long> includedRefInvIds, List<long> excludedRefInvIds)
        {
            var _context = (InvoicingEntities)_documentDataHandler.Context();
            refItems = new List<IDocument>();

            var invs = _context.Invoice.Where(c => c.CompanyId == _currentProfile.Company.Id && allRefInvIds.Contains(c.Id) && !c.IsDelete && c.Status != InvoiceStatus.Deleted).ToList();
            // If any referenced invoice is migrated, rule compiling is turned off and the note's
            // RuleCompileStatus is set to Failed. That entity is tracked, so the final SaveChanges
            // stores the change.
            if (invs.Where(c => c.IsMigrate).Count() > 0) { CompileRules = false; _context.BillingNote.Where(c => c.Id == document.Current.Id && c.CompanyId == _currentProfile.Company.Id).FirstOrDefault().RuleCompileStatus = RuleCompileStatus.Failed; }
            invs.ForEach(doc =>
            {
                // Example: an invoice in the included list becomes Completed. One only in the
                // excluded list goes back to Approved unless it is already Completed. One in
                // neither list keeps its status but is still added to refItems.
                if (includedRefInvIds.Contains(doc.Id))
                {
                    doc.Status = InvoiceStatus.Completed;
                }
                else
                {
                    if (excludedRefInvIds.Contains(doc.Id) && doc.Status != InvoiceStatus.Completed)
                    {
                        doc.Status = InvoiceStatus.Approved;
                    }
                }
            });
            refItems.AddRange(invs.ToList().Cast<IDocument>().ToList());

            // Credit notes already marked DeductedFromBN are filtered out, so refItems holds only
            // the ones changed here; debit notes below follow the same rule with UsedInUpgradeBN.
            var cns = _context.CreditNote.Where(c => c.CompanyId == _currentProfile.Company.Id && allRefCnIds.Contains(c.Id) && !c.IsDelete && c.Status != CreditNoteStatus.DeductedFromBN).ToList();
            cns.ForEach(doc =>
            {
                doc.Status = CreditNoteStatus.DeductedFromBN;
            });
            refItems.AddRange(cns.ToList().Cast<IDocument>().ToList());

            var dns = _context.DebitNote.Where(c => c.CompanyId == _currentProfile.Company.Id && allRefDnIds.Contains(c.Id) && !c.IsDelete && c.Status != DebitNoteStatus.UsedInUpgradeBN).ToList();
            dns.ForEach(doc =>
            {
                doc.Status = DebitNoteStatus.UsedInUpgradeBN;
            });
            refItems.AddRange(dns.ToList().Cast<IDocument>().ToList());

            // Commits the invoice, credit note, debit note and rule-status changes together.
            _context.SaveChanges();
        }

        protected override long? GetCreateBy()
        {
            var _permissions = _currentProfile.GetPermissions();
            var _userId = (long?)_currentProfile.User.Id;
            // The current user is recorded as creator only when they lack the edit-approval option
            // but have the convert-back option; otherwise the result is null.
            if (!_permissions[ModulePermissionAdvance.SALEOptionEditApproval] && _permissions[ModulePermissionAdvance.SALEOptionConvertBack])
            {
                return _userId;
            }
            return null;
        }

        protected override List<int> StatusIntFoCalTotalSum()
        {
            // Totals cover every billing note status except Deleted.
            return Enum.GetValues(typeof(BillingNoteStatus)).Cast<int>().Where(c => c != (int)BillingNoteStatus.Deleted).ToList();
        }
    }


}

/*
 * Runs accounting rules for one document and saves the resulting ledger entries. Notify decides
 * whether a compile should run, marks the document IN_PROGRESS and calls Complie. It then saves
 * any booked entries and the document, and finally forwards the call to every attached external
 * compiler. Complie builds a document summary and the reference list, loads the company's system
 * chart codes into a dictionary, and calls every attached rule in attach order with that
 * dictionary. The book service is shared with the rules, so its entry list is reset before each
 * compile and read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using IDocumentReferenceService = Dallanix.Logic.Interfaces.IDocumentReferenceService;

namespace Dallanix.Logic.GeneralLedger {

    public abstract class RulesComplierService<T, TJson> : IRulesComplierService<T, TJson>
        where T : class, IDocument where TJson : IMongoDocument {
        #region Members
        /// <summary>
        /// Set to the last document that Notify saved, whether the compile succeeded or ended in an
        /// error.
        /// </summary>
        protected IDocumentModel<T, TJson> _document;

        protected ICurrentProfile _currentProfile;
        protected IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;

        protected IDocumentReferenceService _documentReferenceService;
        protected IDocumentDataHandler<T> _documentDataHandler;

        public int rowAffected { get; set; }

        /// <summary>
        /// Maps system code to chart of account id. It is refilled only when the document being
        /// compiled is not deleted.
        /// </summary>
        protected IDictionary<int, long> systemChartDictionary;
        protected DocumentSummary documentSummary;


        /// <summary>
        /// The order of this list is the order in which rules add their entries.
        /// </summary>
        protected List<IRuleEngine<T, TJson>> _rules = new List<IRuleEngine<T, TJson>>();

        protected List<IExternalRuleComplierService<T, TJson>> _externalRuleCompliers =
            new List<IExternalRuleComplierService<T, TJson>>();

        protected IBookOfAccountService<T, TJson> _bookService;

        #endregion

        #region Initializer

        public RulesComplierService(ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<T> dataHandler,
            IBookOfAccountService<T, TJson> bookService
            ) {

            _currentProfile = currentProfile;

            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _documentReferenceService = documentReferenceService;
            _documentDataHandler = dataHandler;
            _bookService = bookService;
        }

        #endregion

        #region IRule Operation
        /// <summary>
        /// The same rule instance can be attached twice, and it then runs twice.
        /// </summary>
        public void Attach(IRuleEngine<T, TJson> rule) {
            _rules.Add(rule);
        }

        /// <summary>
        /// Removes only the first occurrence, found by the rule's equality.
        /// </summary>
        public void Detach(IRuleEngine<T, TJson> rule) {
            _rules.Remove(rule);
        }

        /// <summary>
        /// Replaces the list with a new empty one, so a reference to the old list held elsewhere
        /// still sees the old rules.
        /// </summary>
        public void DetachAll() {
            _rules = new List<IRuleEngine<T, TJson>>();
        }

        #endregion

        #region External-RuleComplier-Functions

        public void AttachExternalRuleComplier(IExternalRuleComplierService<T, TJson> ruleCompilers) {
            _externalRuleCompliers.Add(ruleCompilers);
        }

        #endregion

        #region IRuleComplier Operation

        /// <summary>
        /// Empty here. RerunAwait calls it in place of a compile, so a derived class supplies any
        /// deferred handling.
        /// </summary>
        public virtual void Rerun(IDocumentModel<T, TJson> document, DocumentTypes documentType) {
            
        }

        /// <summary>
        /// Passes the document's current status as the previous status.
        /// </summary>
        public void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType) {
            Notify(document, mode, documentType, document.Current.StatusInt);
        }

        /// <summary>
        /// Documents marked UN_COMPILE are never compiled, but the external compilers are still
        /// notified.
        /// </summary>
        public virtual void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus) {

            if (((IGLDocument) document.Current).RuleCompileStatus !=
                RuleCompileStatus.UN_COMPILE
            ) {
                // A billing note is compiled only when IsBillingNoteRule allows it. Every other
                // document type passes this check.
                if (documentType != DocumentTypes.BILLING_NOTE ||
                    (documentType == DocumentTypes.BILLING_NOTE && IsBillingNoteRule(document, mode, documentType))) {
                    try {
                        // A payable document that is pending, or an unpaid remittance, is sent to
                        // Rerun instead, and neither its status nor the document is saved.
                        if (!RerunAwait(document, documentType)) {
                            // The book service's entry list is cleared before the rules run, so
                            // the entries from an earlier compile are not saved again.
                            _bookService.BookOfAccount = new List<BookOfAccount>();
                            _bookService.IsSave = true;
                            ((IGLDocument) document.Current).RuleCompileStatus = RuleCompileStatus.IN_PROGRESS;
                            Complie(_currentProfile.Company.Id, document, mode, documentType, previousStatus);
                            // When no rule booked anything, no ledger save is made.
                            if (_bookService.BookOfAccount.Count > 0) {
                                _bookService.Save(document, mode);
                            }

                            ((IGLDocument) document.Current).RuleCompileStatus =
                                ((IGLDocument) document.Current).RuleCompileStatus == RuleCompileStatus.IN_PROGRESS
                                    ? RuleCompileStatus.COMPILED
                                    : ((IGLDocument) document.Current).RuleCompileStatus;
                            // A rule may have changed the status from IN_PROGRESS, and that value
                            // is kept. The document is then always saved in Edit mode, even after
                            // an Add.
                            _documentDataHandler.Save(CreateUpdateMode.Edit,
                                new T[] {document.Current});
                            _document = document;
                        }
                    }
                    catch (Exception e) {
                        // Any exception from the compile or the saves is logged with the company
                        // id, and the document is stored with ERROR status.
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                            "Accounting Rule Error, CompayId :" + _currentProfile.Company.Id + " " + e.ToString());
                        ((IGLDocument) document.Current).RuleCompileStatus = RuleCompileStatus.ERROR;
                        _documentDataHandler.Save(CreateUpdateMode.Edit,
                            new T[] {document.Current});
                        _document = document;
                    }
                }
            }

            // Trigger External Rule
            _externalRuleCompliers.ForEach(ruleCompler => { ruleCompler.Notify(document, mode, documentType, previousStatus); }
            );
        }
        
        /// <summary>
        /// In Add mode this needs the company preference, and the document must not be a batch. In
        /// any other mode it depends on the document's own compile flag. It assumes that Current is
        /// a BillingNote.
        /// </summary>
        private bool IsBillingNoteRule(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType) {
            if (documentType == DocumentTypes.BILLING_NOTE &&
                _currentProfile.Company.CompanyPreferences.UseBillingNoteAccountingRule && mode == CreateUpdateMode.Add &&
                !((ICumulativeDocument) document.Current).IsBatchDocument) {
                return true;
            }

            if (documentType == DocumentTypes.BILLING_NOTE && mode != CreateUpdateMode.Add &&
                (document.Current as BillingNote).IsComplieAccountingRule)
                return true;

            return false;
        }

        public virtual void Complie(long companyId, IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus) {
            #region Prepare Parameter
            
            // Batch tax filings, bank transfers, and Accept or ManyAccept modes keep this empty
            // summary.
            DocumentSummary documentSummary = new DocumentSummary();

            var convertDocument = new DocumentModel<IDocument, MongoDocument>
            {
                Current = document.Current,
                CurrentJson = document.CurrentJson as MongoDocument
            };
            // For these two document types the reference list is not reloaded, so the rules see
            // whatever the document already holds.
            if (!(document.Current is BatchTaxFiling) && !(document.Current is BankTransfer)) {
                switch (mode) {
                    case CreateUpdateMode.Accept:
                    case CreateUpdateMode.ManyAccept:
                        break;
                    default:
                        // Batch receipts pass true as the second argument to Calculate. Every
                        // other document passes false.
                        if (documentType == DocumentTypes.RECEIPT && ((Receipt) convertDocument.Current).IsBatchDocument) {
                            documentSummary =
                                convertDocument.Calculate(_currentProfile.Company.IsVat, true);
                        } else {
                            documentSummary =
                                convertDocument.Calculate(_currentProfile.Company.IsVat, false);
                        }
                        break;
                }
                GetDocumentReferences(document);
            }

            #endregion

            _bookService.BusinessDocumentType = documentType;
            if (documentType == DocumentTypes.PAYMENT) {
                // Takes the first reference that is not deleted, is of NORMAL or SYSTEM type, and
                // points to a billing note or purchase requisition.
                var documentReference = document.Current.DocumentReferences.Where(
                    c => !c.IsDelete && (
                             (c.Type == DocumentReferenceTypes.NORMAL || c.Type == DocumentReferenceTypes.SYSTEM) &&
                             (c.ReferenceDocumentType == DocumentTypes.BILLING_NOTE ||
                              c.ReferenceDocumentType == DocumentTypes.PURCHASE_REQUISITION)
                         )).FirstOrDefault();
                if (documentReference != null) {
                    _bookService.SetBLAccountingDocument(documentReference.ReferenceId);
                }
            }


            if (!document.Current.IsDelete && document.Current.StatusInt != (int) DocumentStatus.DELETED) {
                // Only system charts with a code below 2001 are loaded.
                const int chartOfAccountEndSysCode = 2001;
                var systemChartOfAccounts =
                    _systemChartOfAccountHandler.FindList(c => c.CompanyId == companyId &&
                                                               c.SystemCode < chartOfAccountEndSysCode);
                // ToDictionary throws on a duplicate system code, and the lookup of code 127
                // throws if that code is missing.
                systemChartDictionary = systemChartOfAccounts.ToDictionary(x => x.SystemCode, x => x.ChartOfAccountId);

                //NOTE: Rounding 
                _bookService.AdjustRoundingChartId = systemChartDictionary[127];
            }

            // Each rule receives the same dictionary and summary. For a deleted document, the
            // dictionary is whatever the previous compile left, or null if none has run.
            this._rules.ForEach(rule => rule.Compile(document, systemChartDictionary, mode, documentSummary, previousStatus));
        }

        private void GetDocumentReferences(IDocumentModel<T, TJson> document) {

            // The references this document makes are added first, then the ones that point to it.
            // Both replace the earlier list.
            var reference = _documentReferenceService.GetReferringToMe(document.Current as IDocument);
            var myReference = _documentReferenceService.GetReferringByMe(document.Current as IDocument);

            document.Current.DocumentReferences = new List<DocumentReference>();
            ((List<DocumentReference>)document.Current.DocumentReferences).AddRange(myReference);
            ((List<DocumentReference>)document.Current.DocumentReferences).AddRange(reference);
        }

        /// <summary>
        /// Returns true only after handing the document to Rerun, and the caller then skips the
        /// compile. A document already COMPILED always returns false.
        /// </summary>
        protected bool RerunAwait(IDocumentModel<T, TJson> document, DocumentTypes documentType) {
            if ((document.Current is IPayableDocument) && ((IGLDocument) document.Current).RuleCompileStatus != RuleCompileStatus.COMPILED) {
                // && binds tighter than ||, so non-remittance documents defer when PENDING and
                // remittances defer when UNPAID.
                if ((document.Current.StatusInt == (int) DocumentStatus.PENDING &&
                     documentType != DocumentTypes.REMITTANCE) ||
                    document.Current.StatusInt == (int) DocumentStatus.UNPAID &&
                    documentType == DocumentTypes.REMITTANCE) {
                    Rerun(document, documentType);
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// The setter only assigns when the reference differs.
        /// </summary>
        public IDocumentModel<T, TJson> Document {
            get { return _document; }
            set {
                if (_document != value) {
                    _document = value;
                }
            }
        }
    }
}

/*
 * Turns a source document into a new follow-on document and records the link between them. Both
 * public entry points follow the same path. They load the source by the Id in the new document's
 * first reference and let IsUpgradable refuse it when it is deleted or in a blocked status. They
 * then stamp the new document with the source's publish date, save it through the caller's logic,
 * attach one DocumentReference from the new document to the source, and pass a typed copy of the
 * source to _referenceLogic.OnUpgradeSuccess. CreateUpgrade keeps the caller's link type,
 * cross-checks invoices against billing notes and updates quotation status, while
 * CreateBatchUpgrade always uses a Batch link; rule compilation through ProcessRules runs last.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Decorators
{
    /// <summary>
    /// Generic over the new (upgrade) document and the source (reference) document, each with its
    /// relational type and its Mongo JSON type; the constraints require reference types
    /// implementing IDocument and IMongoDocument.
    /// </summary>
    public class UpgradeDocumentService<TUpgradeDocument, TReferenceDocument, TUpgradeMongo, TReferenceMongo> : IUpgradeDocumentService<TUpgradeDocument, TReferenceDocument, TUpgradeMongo, TReferenceMongo> where TUpgradeDocument : class, IDocument where TUpgradeMongo : class, IMongoDocument where TReferenceDocument : class, IDocument where TReferenceMongo : class, IMongoDocument
    {

        protected ICurrentProfile _currentProfile;

        /// <summary>
        /// Loads the source document for _getReferenceDocument and receives the OnUpgradeSuccess
        /// callback once the new document is saved and linked.
        /// </summary>
        protected IDocumentLogic<IDocumentModel<TReferenceDocument, TReferenceMongo>> _referenceLogic;

        protected Data.IDataHandler<TReferenceDocument> _refernceDocumentHandler;

        /// <summary>
        /// Supplies the existing links used by IsUpgradable and the partial-payment totals for
        /// quotations.
        /// </summary>
        protected IDocumentReferenceService _documentReferenceService;

        protected Data.IDocumentDataHandler<TUpgradeDocument> _documentDataHandler;

        protected IDocumentAttachmentService _documentAttachmentService;

        /// <summary>
        /// Used only by ProcessRules to trigger rule compilation for the saved document.
        /// </summary>
        protected IRulesComplierService<TUpgradeDocument, TUpgradeMongo> _rulesComplierService;

        public UpgradeDocumentService(
            ICurrentProfile currentProfile,
            IDocumentLogic<IDocumentModel<TReferenceDocument, TReferenceMongo>> referenceLogic,
            Data.IDocumentDataHandler<TUpgradeDocument> documentDataHandler,
            IDocumentReferenceService documentReferenceService,
            IRulesComplierService<TUpgradeDocument, TUpgradeMongo> rulesComplierService,
            Data.IDataHandler<TReferenceDocument> refernceDocumentHandler,
            IDocumentAttachmentService documentAttachmentService)
        {
            this._currentProfile = currentProfile;
            this._referenceLogic = referenceLogic;
            this._refernceDocumentHandler = refernceDocumentHandler;
            this._rulesComplierService = rulesComplierService;
            this._documentReferenceService = documentReferenceService;
            this._documentDataHandler = documentDataHandler;
            this._documentAttachmentService = documentAttachmentService;
        }

        public bool CreateUpgrade(IDocumentLogic<IDocumentModel<TUpgradeDocument, TUpgradeMongo>> upgradableLogic,
            IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument)
        {
            
            // Precondition: the incoming document must carry at least one reference, and the first
            // one names the source; with an empty list FirstOrDefault returns null and reading
            // ReferenceId throws.
            var referenceDocument = _getReferenceDocument(upgradableDocument.Current.DocumentReferences.FirstOrDefault().ReferenceId);
            // Throws FlowAdvanceException before anything is written, so a refused upgrade leaves
            // both documents untouched.
            this.IsUpgradable(upgradableDocument, referenceDocument);

            upgradableDocument.CurrentJson.ReferenceDate = referenceDocument.CurrentJson.PublishedOn;
            // The source's Mongo Id is copied as a string only for receive payments and credit
            // note billings, and only when the JSON model is a MongoDocument.
            if(upgradableDocument.CurrentJson is MongoDocument)
            {
                if (upgradableDocument.Current.GetDocumentType() == DocumentTypes.ReceivePayment || upgradableDocument.Current.GetDocumentType() == DocumentTypes.CreditNoteBilling)
                {
                    (upgradableDocument.CurrentJson as MongoDocument).ReferenceMongoId = referenceDocument.CurrentJson.Id.ToString();
                }
            }
            

            // Only an invoice made from a billing note is compared; every other pairing returns
            // without checks.
            _validateDocumentFromBlRule(referenceDocument, upgradableDocument);

            // The new document must be saved first so its Id and serial exist for the link built
            // below. Its save runs the rules, which reload its references (none stored yet), so
            // the link type the caller sent is read before.
            var referenceType = upgradableDocument.Current.DocumentReferences.FirstOrDefault().Type;
            // After this call the new document's Id and DocumentSerial are filled in, and the link
            // below is built from them.
            upgradableLogic.CreateUpdate(CreateUpdateMode.Upgrade, upgradableDocument, true);
            var relf = new DocumentReference()
            {
                ReferenceId = referenceDocument.Current.Id,
                ReferenceDocumentSerial = referenceDocument.Current.DocumentSerial,
                ReferenceDocumentType = referenceDocument.Current.GetDocumentType(),
                DocumentId = upgradableDocument.Current.Id,
                DocumentSerial = upgradableDocument.Current.DocumentSerial,
                DocumentType = upgradableDocument.Current.GetDocumentType(),
                CompanyId = _currentProfile.Company.Id,
                Type = referenceType
            };
            // The link is attached under the new document's Id and serial, with the new document
            // as owner and the source as referenced side.
            _documentAttachmentService.AttachDocumentsAsReference<TUpgradeDocument>(relf.DocumentId, relf.DocumentSerial, new List<DocumentReference> { relf });
            // Re-wraps the loosely typed source model as the typed model _referenceLogic expects;
            // Document and JsonDocument point at the same objects as Current and CurrentJson, and
            // a type mismatch in the as casts yields null.
            var rf = new DocumentModel<TReferenceDocument, TReferenceMongo>();
            rf.Current = referenceDocument.Current as TReferenceDocument;
            rf.CurrentJson = referenceDocument.CurrentJson as TReferenceMongo;
            rf.Document = rf.Current;
            rf.JsonDocument = rf.CurrentJson;
            // Replaces whatever references the caller sent with just the new link, so ProcessRules
            // and the caller see only this one.
            upgradableDocument.Current.DocumentReferences = new List<DocumentReference>() { relf };


            // Partial payment referring to a quotation
            if (relf.ReferenceDocumentType == DocumentTypes.Quotation && relf.Type == DocumentReferenceTypes.PartialReference)
            {
                var obj = _documentDataHandler.Context();
                var referring = _documentReferenceService.GetPartialReferring(relf.ReferenceId, relf.ReferenceDocumentType).ToList();
                // Both the paid sum and the quotation total are rounded to two decimals before
                // comparing. For example, a total of 1000.004 rounds to 1000.00, so a paid sum of
                // 1000.00 counts as complete and 600.00 does not.
                var totalpaid = Math.Round(_documentReferenceService.GetPartialTotalPaid(referring), 2);

                var q = rf.Current as Data.Quotation;
                var total = Math.Round(q.TotalAfterDiscount, 2);
                if(relf.DocumentType == DocumentTypes.BillingNote)
                {
                    // With the total reached the quotation is marked BilledCompleted, otherwise
                    // IsBilled; invoices and receipts follow the same rule with their own
                    // statuses, and other document types leave the status as it was.
                    q.Status = totalpaid >= total ? QuotationStatus.BilledCompleted : QuotationStatus.IsBilled;
                } else if(relf.DocumentType == DocumentTypes.Invoice)
                {
                    q.Status = totalpaid >= total ? QuotationStatus.InvoiedCompleted : QuotationStatus.IsInvoice;
                } else if(relf.DocumentType == DocumentTypes.Receipt)
                {
                    q.Status = totalpaid >= total ? QuotationStatus.ReceiptCompleted : QuotationStatus.IsReceipt;
                }
                var upJson = upgradableDocument.CurrentJson as MongoDocument;
                // The partial payment method falls back to Manual when the new document does not
                // set one.
                q.PartialPaymentMethod = upJson.PartialPaymentMethod.HasValue ? upJson.PartialPaymentMethod.Value : PartialPaymentMethod.Manual;
            }

            // Deposit referring to a quotation
            if (relf.ReferenceDocumentType == DocumentTypes.Quotation && relf.Type == DocumentReferenceTypes.InvoiceDepositReference)
            {
                var q = rf.Current as Data.Quotation;
                q.Status = QuotationStatus.IsIsDepositInvoice;
                q.IsDeposit = true;
            } else if (relf.ReferenceDocumentType == DocumentTypes.Quotation && relf.Type == DocumentReferenceTypes.DepositReference)
            {
                var q = rf.Current as Data.Quotation;
                q.Status = QuotationStatus.IsPartialIsDepositInvoice;
                q.IsDeposit = true;
            }

            // The quotation changes above are made on rf.Current, so they reach the reference
            // logic through rf here.
            _referenceLogic.OnUpgradeSuccess(rf, relf.DocumentType);

            // Rule compilation is optional here and depends on the caller's logic, unlike
            // CreateBatchUpgrade, which always runs it.
            if (upgradableLogic.CompileRules)
            {
                this.ProcessRules(upgradableDocument);
            }
            
            return true;
        }


        /// <summary>
        /// Static check run before the save; for an invoice made from a billing note,
        /// BillingNote.CompareRef receives both JSON models cast to MongoDocument.
        /// </summary>
        private static void _validateDocumentFromBlRule(IDocumentModel<IDocument, IMongoDocument> referenceDocument, IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument)
        {
            if(upgradableDocument.Current.GetDocumentType() != DocumentTypes.Invoice)
            {
                return;
            }

            if (referenceDocument.Current.GetDocumentType() != DocumentTypes.BillingNote)
            {
                return;
            }

            (referenceDocument.Current as BillingNote).CompareRef(referenceDocument.CurrentJson as MongoDocument, upgradableDocument.CurrentJson as MongoDocument);
        }

        /// <summary>
        /// Looks up the source by exact Id, excluding rows flagged as deleted, with a page size of
        /// one; returns null when nothing matches, which IsUpgradable reports as a deleted
        /// document.
        /// </summary>
        private IDocumentModel<IDocument, IMongoDocument> _getReferenceDocument(long referenceDocumentId)
        {

            var referencingDocumentQuery = new DocumentQuery();
            referencingDocumentQuery.PageSize = 1;
            referencingDocumentQuery.CurrentPage = 1;
            referencingDocumentQuery.Filter = new List<FilterOptions> {
                new FilterOptions
                {
                    ColumnName = "Id",
                    ColumnValue = referenceDocumentId.ToString(),
                    ColumnPredicateOperator = PredicateOperator.Equal
                },
                new FilterOptions
                {
                    ColumnName = "IsDelete",
                    ColumnValue = "false",
                    ColumnPredicateOperator = PredicateOperator.Equal
                }
            };

            // With the Id filter at most one row is expected, so the descending serial sort only
            // decides which row comes first if several match.
            referencingDocumentQuery.SortBy = new List<SortOptions> {
                new SortOptions {
                    name = "DocumentSerial",
                    sortOrder = OrderBy.Descending
                }
            };
            return _referenceLogic.FindBy(referencingDocumentQuery, null, false).List.FirstOrDefault();
        }


        /// <summary>
        /// Only documents implementing IGLDocument whose rule compilation is not yet Completed are
        /// sent on, and they are always sent in Create mode. Any exception from Notify is written
        /// to the console and swallowed, so the method returns true either way and a rule failure
        /// does not undo the upgrade.
        /// </summary>
        public bool ProcessRules(IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument)
        {
            if (upgradableDocument.Current is IGLDocument && (upgradableDocument.Current as IGLDocument).RuleCompileStatus != RuleCompileStatus.Completed)
            {
                try
                {
                    _rulesComplierService.Notify(upgradableDocument, CreateUpdateMode.Create, upgradableDocument.Current.GetDocumentType());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            return true;
        }


        /// <summary>
        /// Batch variant with the same load, check, save and link steps as CreateUpgrade, but with
        /// no Mongo Id copy, no billing note comparison and no quotation status changes.
        /// </summary>
        public bool CreateBatchUpgrade(IDocumentLogic<IDocumentModel<TUpgradeDocument, TUpgradeMongo>> upgradableLogic, IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument)
        {
            var referenceDocument = _getReferenceDocument(upgradableDocument.Current.DocumentReferences.FirstOrDefault().ReferenceId);
            this.IsUpgradable(upgradableDocument, referenceDocument);

            upgradableDocument.CurrentJson.ReferenceDate = referenceDocument.CurrentJson.PublishedOn;

            (upgradableLogic as ICumulativeDocumentLogic<IDocumentModel<TUpgradeDocument, TUpgradeMongo>>).CreateUpdateBatchDocument(CreateUpdateMode.Upgrade, upgradableDocument, true);
            var relf = new DocumentReference()
            {
                ReferenceId = referenceDocument.Current.Id,
                ReferenceDocumentSerial = referenceDocument.Current.DocumentSerial,
                ReferenceDocumentType = referenceDocument.Current.GetDocumentType(),
                DocumentId = upgradableDocument.Current.Id,
                DocumentSerial = upgradableDocument.Current.DocumentSerial,
                DocumentType = upgradableDocument.Current.GetDocumentType(),
                CompanyId = _currentProfile.Company.Id,
                Type = DocumentReferenceTypes.Batch
            };
            _documentAttachmentService.AttachDocumentsAsReference<TUpgradeDocument>(relf.DocumentId, relf.DocumentSerial, new List<DocumentReference> { relf });
            var rf = new DocumentModel<TReferenceDocument, TReferenceMongo>();
            rf.Current = referenceDocument.Current as TReferenceDocument;
            rf.CurrentJson = referenceDocument.CurrentJson as TReferenceMongo;
            rf.Document = rf.Current;
            rf.JsonDocument = rf.CurrentJson;
            upgradableDocument.Current.DocumentReferences = new List<DocumentReference>() { relf };
            _referenceLogic.OnUpgradeSuccess(rf, relf.DocumentType);

            // Runs whether or not the caller's logic asks for rule compilation.
            this.ProcessRules(upgradableDocument);

            return true;
        }



        /// <summary>
        /// Throws when the source is missing, or when its type and StatusInt fall in a blocked set;
        /// source types not listed here always pass.
        /// </summary>
        private void IsUpgradable(IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument, IDocumentModel<IDocument, IMongoDocument> referenceDocument)
        {
            var state = true;
            if (referenceDocument == null)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentIsNotUpgradable,
                    MessageTypes.MainScreenPopup,
                    "This documet was deleted, it cannot be created.", null, null
                );
            }

            var currentType = referenceDocument.Current.GetDocumentType();
            if (currentType == DocumentTypes.Invoice)
            {
                // For invoices, statuses 9, 7 and 5 always block, while status 3 blocks only a
                // repeat of the same follow-on type.
                if (referenceDocument.Current.StatusInt == 9 || referenceDocument.Current.StatusInt == 7 || referenceDocument.Current.StatusInt == 5)
                {
                    state = false;
                }
                else if (referenceDocument.Current.StatusInt == 3)
                {
                    var target = upgradableDocument.Current.GetDocumentType();
                    // Worked case: an invoice in status 3 that already has a receive payment
                    // referring to it refuses a second receive payment, but still allows a first
                    // credit note billing.
                    var references = _documentReferenceService.GetReferringByMe(referenceDocument.Current).ToList();
                    if (target == DocumentTypes.ReceivePayment)
                    {
                        if (references.Where(d => d.DocumentType == DocumentTypes.ReceivePayment).Count() > 0)
                        {
                            state = false;
                        }
                    }

                    if (target == DocumentTypes.CreditNoteBilling)
                    {
                        if (references.Where(d => d.DocumentType == DocumentTypes.CreditNoteBilling).Count() > 0)
                        {
                            state = false;
                        }
                    }
                }
            }
            else if (currentType == DocumentTypes.BillingNote)
            {
                // Billing notes are blocked in statuses 5, 11, 7 and 9.
                if (referenceDocument.Current.StatusInt == 5 
                    || referenceDocument.Current.StatusInt == 11 
                    || referenceDocument.Current.StatusInt == 7
                    || referenceDocument.Current.StatusInt == 9)
                {
                    state = false;
                }
            }
            else if (currentType == DocumentTypes.PurchaseOrder)
            {
                // Purchase orders are blocked in statuses 9, 5 and 7.
                if (referenceDocument.Current.StatusInt == 9 || referenceDocument.Current.StatusInt == 5 || referenceDocument.Current.StatusInt == 7)
                {
                    state = false;
                }
            }
            else if (currentType == DocumentTypes.Quotation)
            {
                // Quotations are blocked in statuses 5, 15, 17 and 43.
                if (referenceDocument.Current.StatusInt == 5 ||
                    referenceDocument.Current.StatusInt == 15 ||
                    referenceDocument.Current.StatusInt == 17 ||
                    referenceDocument.Current.StatusInt == 43)
                {
                    state = false;
                }
            }
            // All blocked cases share one read-only error, so the message does not say which
            // status caused it.
            if (!state)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentIsNotUpgradable,
                    MessageTypes.MainScreenPopup,
                    "This documet was in read only status, it cannot be created.", null,null
                );
            }
        }
    }
}

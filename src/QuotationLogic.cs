/*
 * Handles quotation documents on top of the shared document logic, including quotations migrated
 * from older partial-payment link tables. Listing results are post-processed so that migrated
 * partial quotations whose linked billing notes or invoices are gone lose their partial reference
 * and gain a Reset action. Each status change goes through ChangeStatus, which PartialManual and
 * OnUpgradeSuccess also use. ChangeStatus loads every target quotation for the current company,
 * saves them in one batch, clears the dashboard cache and queues an update message per document.
 * GetOldPartial rebuilds partial-payment rows from the old link tables, and the numbering getters
 * read quotation preferences from the current company.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.MigrateProject;
using Dallanix.Logic.MigrateProject.Extensions;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    public partial class QuotationLogic : BaseDocumentLogic<global::Dallanix.Data.Quotation, MongoDocument>, IDocumentLogic<IDocumentModel<global::Dallanix.Data.Quotation, MongoDocument>>, IDocumentLogic
    {
        /// <summary>
        /// Set only by OnUpgradeSuccess when the target is a billing note, invoice or cash invoice;
        /// it stays null until then.
        /// </summary>
        private PartialPaymentMethod? _partialPaymentMethod = null;
        /// <summary>
        /// Copied from the quotation's IsDeposit in the same OnUpgradeSuccess branch as the payment
        /// method, so it may remain null.
        /// </summary>
        private bool? _isDeposit = null;
        private IDataHandler<DocumentReference> _documentReferenceDataHandler;
        private IDataHandler<CashInvoice> _cashInvoiceDataHandler;

        /// <summary>
        /// Old-style link rows from a quotation to billing notes; these are read only for migrated
        /// quotations in the close or partialPayment statuses.
        /// </summary>
        IDataHandler<QuotationBillingNotePartialPayment> _qtBillingNotePartialPayment;
        /// <summary>
        /// Old-style link rows from a quotation to invoices, used for the closeInInvoice and
        /// partialPaymentInInvoice statuses.
        /// </summary>
        IDataHandler<QuotationInvoicePartialPayment> _qtInvoicePartialPayment;
        IDataHandler<Invoice> _invoiceHandler;
        IDataHandler<BillingNote> _billingNoteHandler;

        public QuotationLogic(ICurrentProfile currentProfile, IDocumentDataHandler<Quotation> dataHandler,
            IProductService productService, IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IDataHandler<Data.CompanyUser> companyUserHandler,
            IDocumentSerialService<Data.Quotation> documentSerialService, IContactService contactService,
            IInventoryAdapter inventoryAdapter,
            ProductInventoryLogic productInventoryLogic, GeneralLedger.ChartOfAccountLogic chartOfAccountLogic, IWebSocket webSocket,
            IDataHandler<DocumentReference> documentReferenceDataHandler,
            IDataHandler<CashInvoice> cashInvoiceDataHandler,
            IDataHandler<QuotationBillingNotePartialPayment> qtBillingNotePartialPayment,
            IDataHandler<QuotationInvoicePartialPayment> qtInvoicePartialPayment,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<BillingNote> billingNoteHandler,
            IDocumentESHandler<Dallanix.Elasticsearch.DocumentESModel> documentESModel,
            IRedisDashboardsService redisDashboardsService) :
            base(currentProfile, DocumentTypes.Quotation, dataHandler, mongoHandler, documentSerialService,
                companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, null,
                productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            _qtBillingNotePartialPayment = qtBillingNotePartialPayment;
            _qtInvoicePartialPayment = qtInvoicePartialPayment;
            _invoiceHandler = invoiceHandler;
            _billingNoteHandler = billingNoteHandler;
            _documentReferenceDataHandler = documentReferenceDataHandler;
            _cashInvoiceDataHandler = cashInvoiceDataHandler;
        }

        /// <summary>
        /// Only the List of the base result is changed; paging and other fields from the base query
        /// are returned as they are.
        /// </summary>
        public override IDocumentListResult FindResultBy(DocumentQuery _searchQuery,
            IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false,bool useReadUncommit = false)
        {
            var list = base.FindResultBy(_searchQuery, _queryableDoc, isPartialQT,useReadUncommit);
            var quotationStatuses = new List<int>
            {
                (int)QuotationStatus.close,
                (int)QuotationStatus.partialPayment,
                (int)QuotationStatus.closeInInvoice,
                (int)QuotationStatus.partialPaymentInInvoice,
            };
            // Only migrated quotations in one of the four old partial statuses need checking, and
            // the whole pass is skipped unless the company profile reports a migration.
            var oldQt = list.List.Where(c => c.IsMigrate == true && quotationStatuses.Contains(c.Status)).ToList();
            if (oldQt.Count() > 0 && _currentProfile.CompanyMigrations.IsMigration())
            {
                var qtIds = oldQt.Select(s => s.RecordId).ToList();
                // Link rows from both tables are cast to the shared IQuotationOldPartialPayment
                // shape so that they can be filtered and merged together further down.
                var qtBNRef = _qtBillingNotePartialPayment.FindList(c => qtIds.Contains(c.QuotationId) && c.IsDelete == false).ToList().Select(s => (IQuotationOldPartialPayment)s).ToList();
                var qtINVRef = _qtInvoicePartialPayment.FindList(c => qtIds.Contains(c.QuotationId) && c.IsDelete == false).ToList().Select(s => (IQuotationOldPartialPayment)s).ToList();

                if (qtBNRef.Count() > 0)
                {
                    var ids = qtBNRef.Select(s => s.RefDocumentId).ToList();
                    // Each link is kept only when its billing note still exists, is not deleted
                    // and belongs to the current company; links to any other billing note are
                    // dropped.
                    var bls = _billingNoteHandler.FindList(c => ids.Contains(c.Id) && c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id).ToList().Select(s => (IDocument)s);
                    qtBNRef = qtBNRef.Where(c => bls.Select(s => s.Id).Contains(c.RefDocumentId)).ToList();
                }

                if (qtINVRef.Count() > 0)
                {
                    var ids = qtINVRef.Select(s => s.RefDocumentId).ToList();
                    var invs = _invoiceHandler.FindList(c => ids.Contains(c.Id) && c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id).ToList().Select(s => (IDocument)s);
                    qtINVRef = qtINVRef.Where(c => invs.Select(s => s.Id).Contains(c.RefDocumentId)).ToList();
                }

                // A quotation counts as still linked when it has at least one surviving row in
                // either table.
                var allRefs = qtINVRef.Concat(qtBNRef).ToList();
                list.List.Where(c => c.IsMigrate == true && quotationStatuses.Contains(c.Status)).ToList().ForEach(doc =>
                {
                    // With no surviving link, the quotation has nothing left to show as a partial
                    // reference. PartialReference is cleared and Reset is offered instead, but
                    // Reset is added only if it is missing, so repeated calls never duplicate it.
                    if (allRefs.Where(c => c.QuotationId == doc.RecordId).Count() == 0)
                    {
                        doc.PartialReference = null;
                        if (doc.Actions.Where(c => c.Key == FA.Reset.Key).Count() == 0)
                        {
                            doc.Actions.Add(FA.Reset);
                        }
                    }
                });
            }
            return list;
        }

        /// <summary>
        /// This runs synchronously and wraps the result in a completed task, as do the other Async
        /// wrappers below.
        /// </summary>
        public Task<bool> PartialManualAsync(long documentId, bool isPayall)
        {
            return Task.FromResult(PartialManual(documentId, isPayall));
        }

        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }

        public bool PartialManual(long documentId, bool isPayall)
        {
            // When isPayall is true the status becomes PartialsPaid; otherwise it becomes
            // PartialsRemaining.
            var status = isPayall ? QuotationStatus.PartialsPaid : QuotationStatus.PartialsRemaining;
            return ChangeStatus(new Dictionary<long, Enum> { { documentId, status } });
        }

        /// <summary>
        /// Every dictionary key is a quotation id and every value must hold a QuotationStatus. All
        /// lookups finish before anything is saved, so one missing id throws and leaves every
        /// quotation unsaved.
        /// </summary>
        public bool ChangeStatus(Dictionary<long, Enum> _statuses)
        {
            List<Quotation> documents = new List<Quotation>();
            _statuses.ToList().ForEach(pair =>
            {
                // The lookup is limited to the current company and to undeleted quotations, so an
                // id from another company behaves like a missing one.
                var quotation = _documentDataHandler.Find(c => c.Id == pair.Key && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);
                if (quotation == null)
                {
                    throw new Exception("Document does not exists.");
                }

                quotation.Status = (QuotationStatus)pair.Value;
                documents.Add(quotation);
            });

            // All changed quotations are saved in one Update call. The dashboard cache is removed
            // after the save so that it is rebuilt with the new statuses.
            var result = _documentDataHandler.Save(CreateUpdateMode.Update, documents.ToArray());
            _redisDashboardsService.Remove();
            documents.ForEach(doc => EnqueueMessage(doc, MessageMode.Update, DocumentTypes.Quotation));
            // The method returns true only when the saved count equals the number of requested
            // ids. For example, two ids with one row saved gives false even though the messages
            // were still queued.
            return result == _statuses.Count;
        }

        public override List<PartialReference> GetOldPartial(long documentId)
        {
            List<QuotationStatus> partialStatus = new List<QuotationStatus>()
            {
                QuotationStatus.close,
                QuotationStatus.partialPayment,
                QuotationStatus.closeInInvoice,
                QuotationStatus.partialPaymentInInvoice,
            };
            // The quotation must be migrated, undeleted, in the current company and in one of the
            // four old partial statuses; otherwise this throws.
            var qt = _documentDataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id &&
                                           partialStatus.Contains(c.Status) &&
                                           c.Id == documentId && c.IsDelete == false && c.IsMigrate == true);
            if (qt == null)
            {
                throw new Exception("Not found partial references");
            }
            List<IQuotationOldPartialPayment> qtPartial = null;
            List<IDocument> documents = null;
            switch (qt.Status)
            {
                case QuotationStatus.close:
                case QuotationStatus.partialPayment:
                    // Quotations with the close or partialPayment status read billing-note links.
                    // If there are none, the method returns null instead of an empty list.
                    qtPartial = _qtBillingNotePartialPayment.FindList(c => c.QuotationId == qt.Id && c.IsDelete == false).ToList().Select(s => (IQuotationOldPartialPayment)s).ToList();
                    if (qtPartial.Count() == 0) { return null; }
                    var billingNoteIds = qtPartial.Select(s => s.RefDocumentId).ToList();
                    documents = _billingNoteHandler.FindList(c => billingNoteIds.Contains(c.Id) && c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id).ToList().Select(s => (IDocument)s).ToList();
                    break;
                case QuotationStatus.closeInInvoice:
                case QuotationStatus.partialPaymentInInvoice:
                    qtPartial = _qtInvoicePartialPayment.FindList(c => c.QuotationId == qt.Id && c.IsDelete == false).ToList().Select(s => (IQuotationOldPartialPayment)s).ToList();
                    if (qtPartial.Count() == 0) { return null; }
                    var invoiceIds = qtPartial.Select(s => s.RefDocumentId).ToList();
                    // Invoices are loaded for the invoice statuses only, with the same company and
                    // deletion filters as billing notes.
                    documents = _invoiceHandler.FindList(c => invoiceIds.Contains(c.Id) && c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id).ToList().Select(s => (IDocument)s).ToList();
                    break;
            }
            if (documents.Count() == 0)
            {
                throw new Exception("Something went wrong.");
            }
            // Collected is the sum of the linked documents' rounded values, and percentage is its
            // share of the rounded quotation value. For example, 300 and 200 against 1000 give 50.
            var total = qt.Value.ToRounding(2);
            var collected = documents.Sum(s => s.Value.ToRounding(2));
            var percentage = ((collected / total) * 100).ToRounding(2);
            var result = documents.Select(x =>
            {
                // Each row's percent is its value over the quotation value. It is replaced by zero
                // when that is less than the summed percent of all linked documents with lower
                // ids. Against 1000, id 5 worth 300 gives 30. Id 8 worth 200 gives 20, which is
                // below 30, so it shows 0.
                var totalPercent = (x.Value * 100) / qt.Value;
                var previousReference = documents.Where(c => c.Id < x.Id);
                var sumPercent = previousReference.Sum(s => (s.Value * 100) / qt.Value);
                // Rows built from collected documents always carry status 2, the percent method
                // and IsManual false. Their amount and grand total are both the document value.
                return new PartialReference
                {
                    DocumentDate = x.PublishedOn,
                    DocumentSerial = x.Serial,
                    DocumentStatus = 2,
                    DocumentId = x.Id,
                    PartialPaymentMethod = PartialPaymentMethod.percent,
                    PartialPaymentPercent = (totalPercent < sumPercent) ? decimal.Zero : totalPercent.ToRounding(2),
                    PartialPaymentAmount = x.Value,
                    Grandtotal = x.Value,
                    VatValue = x.VATValue.HasValue ? x.VATValue.Value : decimal.Zero,
                    IsMigrate = true,
                    IsManual = false,
                };
            }).ToList();
            var statusWillManual = new List<int>();
            // The integer values of partialPayment and partialPaymentInInvoice are read through
            // GetHashCode so that they can be compared with StatusInt. Only these two statuses get
            // a remaining row; close statuses never do.
            statusWillManual.Add(QuotationStatus.partialPayment.GetHashCode());
            statusWillManual.Add(QuotationStatus.partialPaymentInInvoice.GetHashCode());

            // The remaining row gets DocumentStatus 1, DocumentId 0 and serial "-", while
            // collected rows use 2. Its Grandtotal and VatValue are the quotation figures minus
            // everything listed, so 1000 with 500 collected leaves 500. Its percent is 100 minus
            // the collected share, and its amount is the quotation value minus all collected amounts.
            if (statusWillManual.Contains(qt.StatusInt) && percentage < 100m)
            {
                var remaining = new PartialReference()
                {
                    DocumentDate = qt.PublishedOn,
                    DocumentSerial = "-",
                    DocumentStatus = 1,
                    DocumentId = 0,
                    PartialPaymentMethod = qt.PartialPaymentMethod.HasValue ? qt.PartialPaymentMethod.Value : PartialPaymentMethod.percent,
                    PartialPaymentPercent = 100 - percentage,
                    PartialPaymentAmount = qt.Value - result.Sum(p => p.PartialPaymentAmount),
                    Grandtotal = qt.Value - result.Sum(p => p.Grandtotal),
                    VatValue = (qt.VATValue.HasValue ? qt.VATValue.Value : decimal.Zero) - result.Sum(p => p.VatValue),
                    IsMigrate = true,
                    IsManual = true
                };
                result.Add(remaining);
            }

            return result;
        }

        /// <summary>
        /// Each of the contact's quotations is paired with its Mongo document, all fetched in a
        /// single call. The document's Id string must match DocumentId. First throws
        /// InvalidOperationException when no fetched document matches.
        /// </summary>
        public IList<IDocumentModel<Data.Quotation, MongoDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            var _qts = _contactService.GetContact(id, nav => nav.Quotation).Quotation.ToList();
            var _result = new List<IDocumentModel<Data.Quotation, MongoDocument>>();
            // DocumentId is parsed as an ObjectId, so a value that is not a valid ObjectId string
            // throws here before any result is built.
            var _mongoList = _mongoHandler.FindDocuments(_qts.Select(d => new ObjectId(d.DocumentId)).ToList());
            _qts.ForEach(doc =>
            {
                _result.Add(new DocumentModel<Data.Quotation, MongoDocument>
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });
            return _result;
        }

        /// <summary>
        /// This and the following getters read quotation numbering settings straight from the
        /// current company's preferences, with no fallback.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.QuotationRunningNumberModifiedOn;
        }

        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.QuotationStartingNumber;
        }

        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.QuotationStartingMonth;

        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.QuotationStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.QuotationPrefix;
        }

        public override string GetStatusString(int status)
        {
            // The integer is cast to QuotationStatus and its name is returned. An integer with no
            // matching member comes back as its digits.
            return ((QuotationStatus)status).ToString();
        }

        /// <summary>
        /// Will run this event after upgrade succeed.
        /// </summary>
        public void OnUpgradeSuccess(IDocumentModel<Quotation, MongoDocument> _document, DocumentTypes _toDocumentType)
        {
            /// Define update status from document target type;
            QuotationStatus _status;
            // The status is chosen by target type. Sales orders close the quotation as
            // closeInSaleOrder, and unlisted targets mark it processed.
            switch (_toDocumentType)
            {
                // Upgrade to sales order
                case DocumentTypes.SalesOrder:
                    _status = QuotationStatus.closeInSaleOrder;
                    break;

                // Upgrade to Billing note,Invoice,Cash invoice
                case DocumentTypes.BillingNote:
                case DocumentTypes.Invoice:
                case DocumentTypes.CashInvoice:
                    // A missing payment method counts as percent. The quotation keeps its current
                    // status when it is a deposit or when its method is ordered after percent in
                    // the enum. Otherwise it becomes processed. For example, IsDeposit false with
                    // method percent gives processed.
                    var ptMethod = _document.Current.PartialPaymentMethod.HasValue ? _document.Current.PartialPaymentMethod.Value : PartialPaymentMethod.percent;
                    if (_document.Current.IsDeposit.HasValue)
                    {
                        if (_document.Current.IsDeposit.Value == true)
                        {
                            _status = _document.Current.Status;
                        }
                        else if (ptMethod > PartialPaymentMethod.percent)
                        {
                            _status = _document.Current.Status;
                        }
                        else
                        {
                            _status = QuotationStatus.processed;
                        }
                    }
                    else
                    {
                        if (ptMethod > PartialPaymentMethod.percent)
                        {
                            _status = _document.Current.Status;
                        }
                        else
                        {
                            _status = QuotationStatus.processed;
                        }
                    }

                    // These two fields are written only in this branch, so an upgrade to a sales
                    // order or another target leaves them as they were.
                    _partialPaymentMethod = ptMethod;
                    _isDeposit = _document.Current.IsDeposit;
                    break;
                default:
                    _status = QuotationStatus.processed;
                    break;
            }
            // ChangeStatus runs even when the status is unchanged, so the quotation is still
            // saved, the dashboard cache is cleared and an update message is queued.
            ChangeStatus(new Dictionary<long, System.Enum>
            {
                { _document.Current.Id, _status }
            });
        }

        public Task<bool> UpgradeAsync(IDocumentModel<Dallanix.Data.Quotation, MongoDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        public bool Upgrade(IDocumentModel<Dallanix.Data.Quotation, MongoDocument> _document)
        {
            // A quotation is never upgraded through this method; UpgradeAsync passes the exception
            // through before any task is returned.
            throw new NotSupportedException();
        }

        protected override long? GetCreateBy()
        {
            var _permissions = _currentProfile.GetPermissions();

            // The current user's id is returned only when the user lacks ViewAllDocument but has
            // ViewOwnDocument. Having both, or neither, returns null.
            if (!_permissions[ModulePermissionAdvance.ViewAllDocument])
            {
                if (_permissions[ModulePermissionAdvance.ViewOwnDocument])
                    return _currentProfile.User.Id;
            }
            return null;
        }

        protected override List<int> StatusIntFoCalTotalSum()
        {
            // The list holds every QuotationStatus integer value except void_doc and rejected, so
            // a status added to the enum is included unless it is excluded here.
            return Enum.GetValues(typeof(QuotationStatus)).Cast<int>().Where(c => c != QuotationStatus.void_doc.GetHashCode() && c != QuotationStatus.rejected.GetHashCode()).ToList();
        }
    }
}

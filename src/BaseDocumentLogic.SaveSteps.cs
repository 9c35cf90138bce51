/*
 * Carries out the save steps for documents that live both as a SQL row and as a Mongo JSON
 * document. The Mongo step stamps dates, the serial holder and the Mongo id on the JSON. The SQL
 * step copies the JSON into the entity, sets defaults by document type and saves it. Other steps
 * update a linked quotation's status for partial or deposit references and check stock and
 * brought-forward dates for inventory types. They also assign the final serial inside a SQL
 * transaction, copy it to Mongo and Redis afterwards, and run the accounting rules compiler once a
 * save succeeds. All steps share the current profile, the SQL context of _documentDataHandler and
 * _mongoHandler.
 */
using Core.Interface;
using Elastic.Apm.Api;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson> 
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Returns the IsComplieAccountingRule flag of the DN billing note linked to a BL document.
        /// It does so only when a BL is saved with Update or UpdateWithAutomation. Any other type
        /// or mode, a BL with no DN link, or a note that cannot be found gives false.
        /// </summary>
        protected bool _validateDocumentFromBlRule(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (_documentType == DocumentTypes.Bl && mode == CreateUpdateMode.Update)
            {
                var refs = _documentReferenceService.GetReferringToMe(document.Current);
                // In Update mode the link is the first DN reference that points at this document
                // and is not of Combine type.
                var refBl = refs.ToList().Where(c => c.ReferenceDocumentType == DocumentTypes.Dn && c.Type != DocumentReferenceTypes.Combine).FirstOrDefault();
                if (refBl != null)
                {
                    // The note is read without change tracking and only from the current company's
                    // rows that are not deleted, so a deleted note or another company's note
                    // returns false.
                    var bn = ((InvoicingEntities)_documentDataHandler.Context()).BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.Id == refBl.ReferenceId).FirstOrDefault();
                    if (bn == null)
                        return false;

                    var mongoDoc = _mongoHandler.FindDocument(new ObjectId(bn.DocumentId));
                    // The stored Mongo copy of the note is compared with the incoming JSON before
                    // the flag is read, so the value returned is the one after CompareRef has run.
                    bn.CompareRef((MongoDocument)(object)mongoDoc, document.CurrentJson as MongoDocument);
                    return bn.IsComplieAccountingRule;
                }
            }
            else if (_documentType == DocumentTypes.Bl && mode == CreateUpdateMode.UpdateWithAutomation)
            {
                if (document.Current.DocumentReferences != null)
                {
                    // In UpdateWithAutomation mode the DN link is taken from the document's own
                    // references rather than from documents that refer to it.
                    var referenceDocuments = document.Current.DocumentReferences.Where(c => c.ReferenceDocumentType == DocumentTypes.Dn).FirstOrDefault();
                    if(referenceDocuments != null)
                    {
                        // Same company and not-deleted filter as in the Update branch. The flag is
                        // returned here without any CompareRef call.
                        var bn = ((InvoicingEntities)_documentDataHandler.Context()).BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.Id == referenceDocuments.ReferenceId).FirstOrDefault();
                        if (bn == null)
                            return false;
                        var mongoDoc = _mongoHandler.FindDocument(new ObjectId(bn.DocumentId));
                        return bn.IsComplieAccountingRule;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the stored copy of the incoming document from "DocumentCollection" by its Mongo
        /// Id, through a new handler on the same Mongo context. It returns null when CurrentJson is
        /// not a MongoDocument. _handleCheckInventory uses it to see the version saved before this
        /// update.
        /// </summary>
        private MongoDocument _getMongoDocument(IDocumentModel<T, TJson> document)
        {
            MongoDocument mongoDocument = null;
            if (document.CurrentJson as MongoDocument != null)
            {
                var _currentJson = document.CurrentJson as MongoDocument;
                IMongoDataHandler<MongoDocument, IMongoDBContext> _mongoQtHandler = new MongoDataHandler<MongoDocument, IMongoDBContext>(_mongoHandler.Context(), "DocumentCollection");
                mongoDocument = _mongoQtHandler.FindDocument((_currentJson as BaseMongoDocument).Id);
            }
            return mongoDocument;
        }

		/// <summary>
		/// Handle mongo document process for creation document
		/// </summary>
		/// <param name="mode">CreateUpdateMode</param>
		/// <param name="document">Document Model</param>
		/// <returns>IDocument</returns>
		protected IDocumentModel<T, TJson> _handleMongoDocument(CreateUpdateMode mode, IDocumentModel<T, TJson> document, bool isBatchDocument = false)
        {
            // Remarks that are null or only whitespace become null. Otherwise each platform
            // newline becomes "<br/>" and the text is not trimmed. For example, "a" + NewLine +
            // "b" is stored as "a<br/>b".
            document.CurrentJson.Remarks = document.CurrentJson.Remarks?.Trim()?.Length > 0 ? document.CurrentJson.Remarks.Replace(Environment.NewLine, "<br/>") : null;
            switch (mode)
            {
                case CreateUpdateMode.Create:
                case CreateUpdateMode.UpdateWithAutomation:
                    // Company info is stamped only on a non-batch Create, so UpdateWithAutomation
                    // and batch documents keep the company info they already carry.
                    if (CreateUpdateMode.Create == mode && !isBatchDocument)
                        document.CurrentJson.SetCompanyInfo(_currentProfile.Company);

                    // One timestamp is taken, so CreatedOn and ModifiedOn are equal on a newly
                    // written document.
                    DateTime dateNow = DateTime.Now;

                    document.CurrentJson.CreatedOn = dateNow;
                    document.CurrentJson.ModifiedOn = dateNow;
                    document.CurrentJson.CreatedBy = _currentProfile.User.Id;
                    document.CurrentJson.CompanyId = _currentProfile.Company.Id;
                    // PublishedOn is cut to midnight and DocumentDate is set to the same value.
                    // For example, 14:30 on some day becomes 00:00 of that day.
                    DateTime publishOn = document.CurrentJson.PublishedOn.Date;
                    document.CurrentJson.PublishedOn = publishOn;
                    document.CurrentJson.DocumentDate = publishOn;

                    // The serial holder depends on the company, the document type and the
                    // date-only published date set just above, so the truncation must come first.
                    document.CurrentJson.DocumentSerial = _currentProfile.Company.GetDocumentSerialHolder((InvoicingEntities)_documentDataHandler.Context(), _documentType, document.CurrentJson.PublishedOn);

                    if (document.CurrentJson as MongoDocument != null)
                    {
                        var mondoc = document.CurrentJson as MongoDocument;
                        // A missing deposit type is stored as None, so the saved JSON never holds
                        // null here.
                        mondoc.DepositDocumentType = mondoc.DepositDocumentType.HasValue ? mondoc.DepositDocumentType : DepositDocumentType.None;
                    }
                    // SaveDocument returns a list of ids. The first one is written back into the
                    // JSON so that later steps can use the new Mongo id.
                    var id = _mongoHandler.SaveDocument(document.CurrentJson).FirstOrDefault();
                    (document.CurrentJson as ISimpleMongoDocument).Id = id;
                    break;
                case CreateUpdateMode.Update:
                    // A migrated document whose SQL CreatedOn and ModifiedOn are both no later
                    // than the company migration's ModifiedOn is saved as a new Mongo document
                    // under a new ObjectId. It is not replaced in place.
                    if (document.Current.IsMigrate && _currentProfile.CompanyMigrations != null && document.Current.CreatedOn <= _currentProfile.CompanyMigrations.ModifiedOn 
                        && document.Current.ModifiedOn <= _currentProfile.CompanyMigrations.ModifiedOn)
                    {
                        (document.CurrentJson as ISimpleMongoDocument).Id = new ObjectId();
                        document.CurrentJson.ModifiedOn = DateTime.Now;
                        // The id returned by the insert goes into both the JSON and the SQL
                        // entity's DocumentId, so the SQL row points at the new Mongo document.
                        var _id = _mongoHandler.SaveDocument(document.CurrentJson).FirstOrDefault();
                        (document.CurrentJson as ISimpleMongoDocument).Id = _id;
                        document.Current.DocumentId = _id.ToString();
                        document.Current.ModifiedOn = DateTime.Now;
                    }
                    else
                    {
                        // Every other update replaces the Mongo document stored under the existing
                        // id. Only ModifiedOn is refreshed, and CreatedOn is left as it is.
                        document.CurrentJson.ModifiedOn = DateTime.Now;
                        _mongoHandler.ReplaceDocument((document.CurrentJson as ISimpleMongoDocument).Id, document.CurrentJson);
                    }
                    break;
                // Other modes leave Mongo untouched, but the remarks change above has already been
                // applied.
                default:
                    break;
            }

            return document;
        }

        /// <summary>
        /// Handle sql document process for creation document
        /// </summary>
        /// <param name="mode">CreateUpdateMode</param>
        /// <param name="document">Document Model</param>
        /// <returns>IDocument</returns>
        protected IDocumentModel<T, TJson> _handleSqlDocument(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            // Assign data and properties
            document.Current.AssignData(mode, document.CurrentJson, _currentProfile.Company.Id, _currentProfile.User.Id);

            // Special property condition.
            switch (_documentType)
            {
                // The casts in each case assume that T and TJson are the entity and JSON types
                // belonging to _documentType. For a quotation with no partial payment method,
                // AfterTotal is used.
                case DocumentTypes.Qt:
                    var qQuotation = ((DocumentModel<Quotation, MongoDocument>)document).Current;
                    qQuotation.PartialPaymentMethod = qQuotation.PartialPaymentMethod.HasValue
                        ? qQuotation.PartialPaymentMethod.Value : PartialPaymentMethod.AfterTotal;
                    break;
                case DocumentTypes.Ex:
                    // An expense is always filed under the shared category whose name matches
                    // NoGroup, ignoring case. The navigation property is cleared so that only the
                    // id is saved, and ExpenseDate takes the published date.
                    var _CategoryNoGroup = ((InvoicingEntities)_documentDataHandler.Context()).ExpenseCategory
                      .Where(a => a.Name.ToLower() == DefaultCategories.NoGroup.ToString().ToLower() && a.IsShare).FirstOrDefault();
                    ((DocumentModel<ExpenseList, MongoDocument>)document).Current.ExpenseCategory = null;
                    ((DocumentModel<ExpenseList, MongoDocument>)document).Current.ExpenseCategoryId = _CategoryNoGroup.Id;
                    ((DocumentModel<ExpenseList, MongoDocument>)document).Current.ExpenseDate = document.Current.PublishedOn;
                    ((DocumentModel<ExpenseList, MongoDocument>)document).Current.PublishedOn = document.Current.PublishedOn;
                    break;
                // A withholding tax document is set to Invoiced on every save, whatever its
                // earlier status.
                case DocumentTypes.Wh:
                    ((DocumentModel<WithholdingTax, TaxDocument>)document).Current.Status = WithholdingTaxStatus.Invoiced;
                    break;
                // A billing note takes the company's accounting-rule preference only on Create or
                // UpdateWithAutomation and only when it is not a batch document. Batch notes and
                // plain updates keep their current flag.
                case DocumentTypes.Dn:
                    if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.UpdateWithAutomation)
                    {
                        if (!((DocumentModel<BillingNote, MongoDocument>)document).Current.IsBatchDocument)
                        {
                            ((DocumentModel<BillingNote, MongoDocument>)document).Current.IsComplieAccountingRule = _currentProfile.Company.CompanyPreferences.UseBillingNoteAccountingRule;
                        }
                    }
                    break;
                default:
                    break;
            }

            // The running number type and its timestamp are set only when a document is created or
            // re-created. Withholding tax always uses TaxDocumentNumber, and other types use the
            // company preference.
            if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.UpdateWithAutomation)
            {
                if (DocumentTypes.Wh == _documentType)
                {
                    document.Current.RunningNumberType = (int)RunningType.TaxDocumentNumber;
                }
                else
                {
                    document.Current.RunningNumberType = (int)_currentProfile.Company.CompanyPreferences.RunningNumberType;
                }
                document.Current.RunningModifiedOn = GetRunningNumberModifiedOn();
            }
            _documentDataHandler.Save(mode, document.Current);
            return document;
        }


        /// <summary>
        /// Refreshes the status of a quotation linked to the saved document by a Partial reference,
        /// then queues a ReCal message for it. UseAll mode counts every document that refers to
        /// this one (GetReferringToMeAll), while other modes use GetReferringToMe.
        /// </summary>
        protected IDocumentModel<T, TJson> _handlePartialDocument(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            ISpan span1 = ApmHelper.GetSpan("BaseDocumentLogic:HandlePartialDocument");

            IList<DocumentReference> refs;
            if (mode == CreateUpdateMode.UseAll)
            {
                refs = _documentReferenceService.GetReferringToMeAll(document.Current);
            }
            else
            {
                refs = _documentReferenceService.GetReferringToMe(document.Current);
            }

            var _context = (InvoicingEntities)_documentDataHandler.Context();
            var qtPartialRef = refs.Where(dr => dr.ReferenceDocumentType == DocumentTypes.Qt && dr.Type == DocumentReferenceTypes.Partial).FirstOrDefault();
            if (qtPartialRef != null)
            {
                Quotation qt = _context.Quotation.Where(q => q.Id == qtPartialRef.ReferenceId).FirstOrDefault();
                if (qt.Status != QuotationStatus.Void)
                {
                    MongoDocument qtMongo = (MongoDocument)(object)_mongoHandler.FindDocument(new ObjectId(qt.DocumentId));
                    // A missing manual partial amount counts as zero.
                    Decimal manualTotalPaid = qtMongo.PartialManualAmount.HasValue ? qtMongo.PartialManualAmount.Value : decimal.Zero;
                    List<DocumentReference> refList = _documentReferenceService.GetPartialReferring(qt.Id, DocumentTypes.Qt).ToList();
                    // Paid and total are each rounded to 2 places before they are compared. For
                    // example, 600.004 paid plus 400 manual against a total of 1000.00 gives
                    // 1000.00 >= 1000.00, which is Complete. With 399.99 manual the sum is 999.99,
                    // which is Partial.
                    Decimal totalPaid = Math.Round(_documentReferenceService.GetPartialTotalPaid(refList), 2);
                    Decimal totalAfterDiscount = Math.Round(qt.TotalAfterDiscount, 2);
                    // The saved document's type picks the status family: DN sets the invoice
                    // statuses, BL the bill statuses and CB the cheque statuses. Other types leave
                    // the status unchanged, but the changes are still saved and the message is
                    // still queued.
                    if (document.Current.GetDocumentType() == DocumentTypes.Dn)
                        qt.Status = (totalPaid + manualTotalPaid) >= totalAfterDiscount ? QuotationStatus.InvoiceComplete : QuotationStatus.InvoicePartial;
                    else if (document.Current.GetDocumentType() == DocumentTypes.Bl)
                        qt.Status = (totalPaid + manualTotalPaid) >= totalAfterDiscount ? QuotationStatus.BillComplete : QuotationStatus.BillPartial;
                    else if (document.Current.GetDocumentType() == DocumentTypes.Cb)
                        qt.Status = (totalPaid + manualTotalPaid) >= totalAfterDiscount ? QuotationStatus.ChequeComplete : QuotationStatus.ChequePartial;

                    // The status is committed before the ReCal message is queued, so whatever
                    // handles the message reads the new status.
                    _context.SaveChanges();

                    if (qt != null)
                    {
                        EnqueueMessage(qt, MessageMode.ReCal, DocumentTypes.Qt);
                    }
                }
            }
            ApmHelper.StopSpan(span1);
            return document;
        }

        /// <summary>
        /// Switches the status of a quotation linked by a DepositQuotation reference in the list
        /// the caller passes in. Open becomes DepositOpen, and any other status becomes Open. The
        /// change is saved and a ReCal message is queued.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleDepositDocument(CreateUpdateMode mode, IDocumentModel<T, TJson> document, IList<DocumentReference> documentReferences)
        {
            var refs = documentReferences;
            var _context = (InvoicingEntities)_documentDataHandler.Context();
            var qtPartialRef = refs.Where(dr => dr.ReferenceDocumentType == DocumentTypes.Qt && dr.Type == DocumentReferenceTypes.DepositQuotation).FirstOrDefault();
            if (qtPartialRef != null)
            {
                Quotation qt = _context.Quotation.Where(q => q.Id == qtPartialRef.ReferenceId).FirstOrDefault();
                if (qt.Status == QuotationStatus.Open)
                {
                    qt.Status = QuotationStatus.DepositOpen;
                }
                else
                {
                    qt.Status = QuotationStatus.Open;
                }
                _context.SaveChanges();
                if (qt != null)
                {
                    EnqueueMessage(qt, MessageMode.ReCal, DocumentTypes.Qt);
                }
            }
            return document;
        }
        /// <summary>
        /// Assigns the final serial inside a SQL transaction. GetDocumentSerialTicket gives both
        /// the serial and its sequence ticket, the document is marked as not deleted and saved with
        /// Update, and the transaction is committed. Any failure is logged and rolled back, then
        /// raised as FlowAdvanceException.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleUpdateDocumentSerial(IDocumentModel<T, TJson> document)
        {
            int sequenceTicket;
            using (var transaction = ((InvoicingEntities)_documentDataHandler.Context()).Database.BeginTransaction())
            {
                try
                {
                    string docSerial = _currentProfile.Company.GetDocumentSerialTicket((InvoicingEntities)_documentDataHandler.Context(), _documentType, document.Current.PublishedOn, out sequenceTicket);
                    document.Current.DocumentSerial = docSerial;
                    document.Current.IsDelete = false;
                    _documentDataHandler.SaveDocument(CreateUpdateMode.Update, document.Current);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    Logger.Write(e);
                    transaction.Rollback();
                    throw new FlowAdvanceException(ExceptionCode.GenerateDocumentSerialFail, MessageTypes.Error, "failt to generate document serial.");
                }
            }
            // Mongo and Redis are updated only after the commit and outside the transaction, so a
            // failure in either one does not undo the SQL serial. DocumentId must be a valid
            // ObjectId string.
            _mongoHandler.UpdateDocumentSerial(new ObjectId(document.Current.DocumentId), document.Current.DocumentSerial);
            // The sequence ticket from the transaction is stored in Redis, keyed by document type,
            // published date and the company's running number type.
            _currentProfile.Company.SetDocumentSerialToRedis(_documentType, document.Current.PublishedOn, _currentProfile.Company.CompanyPreferences.RunningNumberType, sequenceTicket);
            return document;
        }

        /// <summary>
        /// Runs after a successful create or update. Accounting rules run unless the lowercased
        /// status name is in the exclusion list, and the dashboard cache is cleared in every case.
        /// </summary>
        public virtual void OnCreateUpdateSuccess(CreateUpdateMode _mode, IDocumentModel<T, TJson> _document)
        {
            // The list holds bare enum member names compared in lower case, so a status with the
            // same name from any status enum, such as "Void", also skips the rules. The empty
            // entry means a status that GetStatusString turns into an empty string also skips
            // them.
            List<string> _dStatusException = new List<string>()
            {
                nameof(BillStatus.InvoiceReceived),
                nameof(InvoicingStatus.Void),
                nameof(SalesAllowanceStatus.ApprovedAndProcessed),
                nameof(SalesAllowanceStatus.Rejected),
                nameof(ChequeReceiveStatus.Paid),
                nameof(ReceiptStatus.Received),
                nameof(ReceiptStatus.Processed),
                nameof(ReceiptStatus.Delivered),
                nameof(ChequePaymentStatus.Approved),
                string.Empty
            }.Select(s => s.ToLower()).ToList();
            string _status = GetStatusString(_document.Current.StatusInt);

            // Handle Accounting Rule
            if (!_dStatusException.Contains(_status.ToLower()))
            {
                _handleAccountingRules(_mode, _document);
            }
            _redisDashboardsService.Remove();
        }

        /// <summary>
        /// Asks the rules compiler to process the document only when it is an IGLDocument and
        /// CompileRules is set. The result is written back to CompileRules, so a document whose
        /// rules are already Paid turns compilation off for later calls on the same instance.
        /// </summary>
        public void _handleAccountingRules(CreateUpdateMode _mode, IDocumentModel<T, TJson> _document, int? previousStatus = null)
        {
            ISpan span1 = ApmHelper.GetSpan("BaseDocumentLogic:HandleAccountingRules");
            bool _isPaid = _document.Current is IGLDocument && ((IGLDocument)_document.Current).RuleCompileStatus == RuleCompileStatus.Paid;

            CompileRules = !_isPaid && CompileRules;
            if (_document.Current is IGLDocument && CompileRules)
            {
                try
                {
                    // The overload with the previous status is used only when a previous status is
                    // supplied.
                    if (previousStatus != null)
                    {
                        _rulesComplierService.Notify(_document, _mode, _documentType, previousStatus.Value);
                    }
                    else
                    {
                        _rulesComplierService.Notify(_document, _mode, _documentType);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the compiler are written to the console and not rethrown, so
                    // the save that called this still counts as successful.
                    Console.WriteLine(ex);
                }
            }
            ApmHelper.StopSpan(span1);
        }

        public bool BatchChangeStatus(DocumentTypes documentType, List<IDocument> document, Dictionary<long, Enum> _statuses)
        {
            return false;
        }

        /// <summary>
        /// Applies only to inventory document types and returns null for all others. It rejects a
        /// document dated before any product's brought-forward date and copies the VAT and inline
        /// flags from the JSON. It then returns the inventory change list, or null when nothing
        /// should be posted.
        /// </summary>
        protected IList<MongoProductInventory> _handleCheckInventory(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (_productInventoryLogic.IsInventoryDocument(_documentType))
            {
                MongoDocument temp = document.CurrentJson as MongoDocument;
                // Only products of type Item that have an id are checked.
                List<long> productIds = temp.ProductItems.Where(_pItem => _pItem.Type == ProductTypes.Item && _pItem.Id.HasValue).Select(a => a.Id.Value).ToList();
                if (productIds != null && productIds.Count() > 0 && mode != CreateUpdateMode.UseAll)
                {
                    IList<ProductListView> tempProduct = _productService.FindList(productIds);
                    List<StockCard> stockCards = new List<StockCard>();
                    foreach (ProductListView product in tempProduct)
                    {
                        // The check uses a strict greater-than on dates. For example, a product
                        // brought forward on the 10th rejects a document dated the 9th but accepts
                        // one dated the 10th. The check is skipped in UseAll mode.
                        if (product.BroughtForwardOn != null && product.BroughtForwardOn.Value.Date > document.Current.PublishedOn.Date)
                        {
                            stockCards.Add(new StockCard { ProductId = product.Id, Date = product.BroughtForwardOn.Value.Date, InventoryType = InventoryType.BringForward });
                        }
                    }
                    if (stockCards.Count() > 0)
                    {
                        throw new FlowAdvanceException(ExceptionCode.DocumentBroughtForwardDate, MessageTypes.Error, "Document date is before products brought forward date.");
                    }
                }
                document.Current.VatRate = temp.VATRate;
                document.Current.IsInlineDiscount = temp.UseInlineDiscount;
                document.Current.IsInlineVat = temp.UseInlineVat;

                // In Update mode both the stored Mongo copy and the current SQL row are loaded, so
                // the partial-inventory flag saved earlier can be compared with the incoming one.
                var mongoDocument = mode == CreateUpdateMode.Update ? _getMongoDocument(document) : null;
                var _document = mode == CreateUpdateMode.Update ? Find(new List<long> { document.Current.Id }).FirstOrDefault() : default(T);

                // For Manual or Auto partial payments, stock moves only when the partial-inventory
                // flag is involved. With no stored copy and the flag on, the given mode is used.
                // If the flag was off and is now on, Create is used. If it was on and stays on,
                // the given mode is used. If it was on and is now off, UseAll is used. Every other
                // combination returns null.
                if (document.Current.PartialPaymentMethod == PartialPaymentMethod.Manual || document.Current.PartialPaymentMethod == PartialPaymentMethod.Auto)
                {
                    if (mongoDocument == null && document.Current is IPartialWithUpdateInventory)
                    {
                        if ((document.Current as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false))
                        {
                            return _productInventoryLogic.GetInventoryChange(mode, document.Current, _documentType, mongoDocument, temp);
                        }
                    }
                    if (mongoDocument != null)
                    {
                        if (!(_document as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false) && document.Current is IPartialWithUpdateInventory)
                        {
                            if ((document.Current as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false))
                            {
                                return _productInventoryLogic.GetInventoryChange(CreateUpdateMode.Create, document.Current, _documentType, mongoDocument, temp);
                            }
                        }
                    }
                    if (mongoDocument != null)
                    {
                        if ((_document as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false) && document.Current is IPartialWithUpdateInventory)
                        {
                            if ((document.Current as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false))
                            {
                                return _productInventoryLogic.GetInventoryChange(mode, document.Current, _documentType, mongoDocument, temp);
                            }
                        }
                    }
                    if (mongoDocument != null)
                    {
                        if ((_document as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false) && document.Current is IPartialWithUpdateInventory)
                        {
                            if (!(document.Current as IPartialWithUpdateInventory).IsPartialWithUpdateInventory.GetValueOrDefault(false))
                            {
                                return _productInventoryLogic.GetInventoryChange(CreateUpdateMode.UseAll, document.Current, _documentType, mongoDocument, temp);
                            }
                        }
                    }
                    return null;
                }
                // Documents without a Manual or Auto partial payment method always compute the
                // change with the given mode and the stored copy.
                return _productInventoryLogic.GetInventoryChange(mode, document.Current, _documentType, mongoDocument, temp);
            }
            return null;
        }
    }
}

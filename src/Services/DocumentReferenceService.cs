/*
 * Keeps links between business documents (which document refers to which, and by what kind of
 * link) and answers lookups over them in both directions, optionally through a cache. Writes go
 * through _addDocumentReferences, which reconciles one document's wanted links against the stored
 * ones, and through the Delete overloads, which soft-delete links by setting IsDelete. Reads go
 * through _getRefDocs (links pointing at given documents) and _getDocs (links made by given
 * documents). When the caching toggle is on, ids already cached are served from the cache, the
 * rest come from the store, and unfiltered store results are written back. The WithStatus methods
 * then fill fetched links in place with statuses and payment data from the relational context, and
 * the partial-total methods sum amounts held in Mongo documents.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// Every link handled here is a DocumentReference with two ends: DocumentType/DocumentId for
    /// the document whose reference list is saved through Add, and
    /// ReferenceDocumentType/ReferenceId for the document it points at. A Type field says what kind
    /// of link it is. Most queries are scoped to the current profile's company.
    /// </summary>
    public class DocumentReferenceService : IDocumentReferenceService
    {
        /// <summary>
        /// Supplies Company.Id, used to stamp new links and to scope queries to one company.
        /// </summary>
        private ICurrentProfile _currentProfile;
        /// <summary>
        /// Its IsDocumentReferenceCaching flag switches this class's cache reads, writes and
        /// invalidations on or off.
        /// </summary>
        private IFeatureToggle _featureToggle;
        /// <summary>
        /// Store of DocumentReference rows. Its Context() is also cast to InvoicingEntities to read
        /// invoices, receipts and notes for the status and total lookups.
        /// </summary>
        private IDataHandler<DocumentReference> _documentReferenceHandler;
        /// <summary>
        /// Reads Mongo documents by ObjectId. Only the partial-total methods use it, to sum
        /// PartialAmount values.
        /// </summary>
        private IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> _mongoDataHandler;
        private IDataHandler<SupplierInvoice> _dataHandlerSupplierInvoice;
        private IDataHandler<BatchTaxFiling> _dataHandlerBatchTaxFiling;
        /// <summary>
        /// Holds the link cache. Keys come from SetKeyPattern (a document's group), ToMeKeyPattern
        /// and ByMeKeyPattern (single links), and the "to" and "by" sides of one document are
        /// looked up separately.
        /// </summary>
        private IDocumentReferenceCacheService _docRefCacheService;
        public DocumentReferenceService(
            ICurrentProfile currentProfile,
            IFeatureToggle featureToggle,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoDataHandler,
            IDataHandler<SupplierInvoice> dataHandlerSupplierInvoice,
            IDataHandler<BatchTaxFiling> dataHandlerBatchTaxFiling,
            IDocumentReferenceCacheService documentReferenceCacheService)
        {
            _currentProfile = currentProfile;
            _featureToggle = featureToggle;
            _documentReferenceHandler = documentReferenceHandler;
            _mongoDataHandler = mongoDataHandler;
            _dataHandlerSupplierInvoice = dataHandlerSupplierInvoice;
            _dataHandlerBatchTaxFiling = dataHandlerBatchTaxFiling;
            _docRefCacheService = documentReferenceCacheService;
        }

        /// <summary>
        /// Records the links of an existing document, taking its id, serial and type from the item
        /// and the company from the current profile. A null item is skipped and the method still
        /// returns true; no other value is ever returned.
        /// </summary>
        public bool Add(IDocument item, List<DocumentReference> documentReferences, DocumentReferenceTypes documentReferenceType)
        {
            if (item != null)
                _addDocumentReferences(documentReferences, item.Id, item.DocumentSerial, item.GetDocumentType(), _currentProfile.Company.Id, documentReferenceType);
            return true;
        }
        /// <summary>
        /// Same as the IDocument overload, but with the document's id, serial and type given
        /// directly; always returns true.
        /// </summary>
        public bool Add(long itemId, string documentSerial, DocumentTypes documentType, List<DocumentReference> documentReferences, DocumentReferenceTypes documentReferenceType)
        {
            _addDocumentReferences(documentReferences, itemId, documentSerial, documentType, _currentProfile.Company.Id, documentReferenceType);
            return true;
        }
        /// <summary>
        /// Soft-deletes every link touching each given document, both the links pointing at it and
        /// the links it makes, and invalidates their cache entries. Each item's ReferencedToMe and
        /// ReferencedByMe lists are filled before DeleteCache is called, because
        /// DeleteCache(IDocument) reads them to build the per-link keys to remove.
        /// </summary>
        public bool Delete(params IDocument[] _items)
        {
            foreach (IDocument _item in _items)
            {
                DocumentTypes documentType = _item.GetDocumentType();
                // These are the links whose reference end is this document. This query does not
                // filter on IsDelete, so links that are already deleted are flagged and saved
                // again.
                IList<DocumentReference> referenceToMe = _documentReferenceHandler.FindList(d => d.ReferenceDocumentType == documentType && d.ReferenceId == _item.Id);
                // The flags are set only when rows were found; with none, the Save calls below get
                // empty arrays.
                if (referenceToMe.Count() > 0)
                    referenceToMe.ToList().ForEach(r => r.IsDelete = true);
                // These are the links held by this document; together with the query above, they
                // cover both directions.
                IList<DocumentReference> referenceByMe = _documentReferenceHandler.FindList(d => d.DocumentType == documentType && d.DocumentId == _item.Id);
                if (referenceByMe.Count() > 0)
                    referenceByMe.ToList().ForEach(r => r.IsDelete = true);
                // ReferencedToMe receives the links made by the item and ReferencedByMe the links
                // pointing at it. DeleteCache(IDocument) builds by-side keys from ReferencedByMe
                // and to-side keys from ReferencedToMe.
                _item.ReferencedToMe = referenceByMe.ToList();
                _item.ReferencedByMe = referenceToMe.ToList();
                DeleteCache(_item);
                // Both sets are written in CancelRemove mode, the mode every soft-delete in this
                // class uses.
                _documentReferenceHandler.Save(CreateUpdateMode.CancelRemove, referenceByMe.ToArray());
                _documentReferenceHandler.Save(CreateUpdateMode.CancelRemove, referenceToMe.ToArray());
            }
            return true;
        }
        /// <summary>
        /// Soft-deletes the given links themselves. With caching on, the to-side and by-side key of
        /// each link are gathered while the flags are set. They are removed in one call only after
        /// the save has returned, so a save that throws leaves the cache as it was.
        /// </summary>
        public bool Delete(params DocumentReference[] items)
        {
            var keys = new List<string>();
            items.ToList().ForEach(r =>
            {
                r.IsDelete = true;
                if (_featureToggle.IsDocumentReferenceCaching)
                {
                    var keyByMe = _docRefCacheService.ToMeKeyPattern(r);
                    var keyToMe = _docRefCacheService.ByMeKeyPattern(r);
                    keys.Add(keyByMe);
                    keys.Add(keyToMe);
                }
            });
            _documentReferenceHandler.Save(CreateUpdateMode.CancelRemove, items.ToArray());
            if(_featureToggle.IsDocumentReferenceCaching)
            {
                _docRefCacheService.Delete(keys);
            }
            return true;
        }
        /// <summary>
        /// Returns the live links whose DocumentId/DocumentType end is this item. For an item
        /// already marked deleted, the store is queried directly; otherwise GetDocs is used, which
        /// may answer from the cache and scopes to the current company.
        /// </summary>
        public IList<DocumentReference> GetReferringToMe(IDocument item)
        {
            DocumentTypes type = item.GetDocumentType();
            // This branch filters on !d.IsDelete, so it returns links that are still live although
            // their document is deleted.
            if (item.IsDelete)
            {
                return _documentReferenceHandler.FindList(d => d.DocumentType == type && d.DocumentId == item.Id && !d.IsDelete);
            }
            return GetDocs(new long[] { item.Id }, type);
        }
        /// <summary>
        /// Same lookup as GetReferringToMe, but straight from the store, with deleted links
        /// included and without the cache path.
        /// </summary>
        public IList<DocumentReference> GetReferringToMeAll(IDocument item)
        {
            DocumentTypes type = item.GetDocumentType();
            return _documentReferenceHandler.FindList(d => d.DocumentType == type && d.DocumentId == item.Id);
        }
        /// <summary>
        /// Returns the live links whose ReferenceId/ReferenceDocumentType end is this item. A
        /// deleted item goes straight to the store; any other goes through GetRefDocs and so
        /// possibly the cache.
        /// </summary>
        public IList<DocumentReference> GetReferringByMe(IDocument item)
        {

            DocumentTypes type = item.GetDocumentType();
            if (item.IsDelete)
            {
                return _documentReferenceHandler.FindList(d => d.ReferenceDocumentType == type && d.ReferenceId == item.Id && !d.IsDelete);
            }
            return GetRefDocs(new long[] { item.Id }, type);
        }
        /// <summary>
        /// Fills RefDocumentStatus and RefDocumentStatusString on the given links from the
        /// documents they point at, and returns the same list object with its elements changed in
        /// place. Each block runs only for one pairing of listed-document type and referenced type.
        /// For example, invoice statuses are read when the list holds credit notes, debit notes,
        /// billing notes or receipts. Only links whose DocumentId matches a document in
        /// _documentListModel.List are touched. Referenced rows that are deleted or belong to
        /// another company leave the link unchanged.
        /// </summary>
        public List<DocumentReference> GetReferringByMeWithStatus(
            List<DocumentReference> docRefByMe,
            IDocumentList _documentListModel,
            DocumentTypes _documentType)
        {
            // The handler's context must be an InvoicingEntities; each cast below throws
            // InvalidCastException otherwise.
            var context = _documentReferenceHandler.Context();
            // Links are split by the type of document they point at, and each group is served by
            // one query below.
            var invoiceRefByMe = docRefByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.Invoice).ToList();
            var creditNoteRefByMe = docRefByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.CreditNote).ToList();
            var debitNoteRefByMe = docRefByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.DebitNote).ToList();
            var billingNoteRefByMe = docRefByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.BillingNote).ToList();
            List<DocumentTypes> ps = new List<DocumentTypes> { DocumentTypes.CreditNote, DocumentTypes.DebitNote, DocumentTypes.BillingNote, DocumentTypes.Receipt };
            // ps lists the listed-document types for which invoice statuses are wanted.
            if (invoiceRefByMe.Count() > 0 && ps.Contains(_documentType))
            {
                var invoiceIds = invoiceRefByMe.Select(s => s.ReferenceId).ToList();
                // One query loads every referenced, non-deleted invoice of the current company;
                // matching per link is then done on this in-memory list.
                var invoices = ((Dallanix.Data.InvoicingEntities)context).Invoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && invoiceIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.Invoice inv = null;
                    // A document can hold several invoice links, and each one gets its own
                    // invoice's status. For example, listed receipt 8 with links to invoices 30
                    // and 31, where invoice 31 is deleted, ends with only the link to 30 carrying
                    // a status.
                    foreach (var item in invoiceRefByMe.Where(c => c.DocumentId == _doc.Current.Id).ToList())
                    {
                        if (item != null)
                            inv = invoices.Where(c => c.Id == item.ReferenceId).FirstOrDefault();
                        if (inv != null)
                        {
                            item.RefDocumentStatus = (int)inv.Status;
                            item.RefDocumentStatusString = inv.Status.ToString();
                        }
                    }
                });
            }

            // d and e hold the same two types: credit and debit note statuses are filled only on
            // billing note and receipt lists.
            List<DocumentTypes> d = new List<DocumentTypes> { DocumentTypes.BillingNote, DocumentTypes.Receipt };
            if (creditNoteRefByMe.Count() > 0 && d.Contains(_documentType))
            {
                var creditNoteIds = creditNoteRefByMe.Select(s => s.ReferenceId).ToList();
                var creditNotes = ((Dallanix.Data.InvoicingEntities)context).CreditNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && creditNoteIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.CreditNote cn = null;
                    foreach (var item in creditNoteRefByMe.Where(c => c.DocumentId == _doc.Current.Id).ToList())
                    {
                        if (item != null)
                            cn = creditNotes.Where(c => c.Id == item.ReferenceId).FirstOrDefault();
                        if (cn != null)
                        {
                            item.RefDocumentStatus = (int)cn.Status;
                            item.RefDocumentStatusString = cn.Status.ToString();
                        }
                    }
                });
            }

            List<DocumentTypes> e = new List<DocumentTypes> { DocumentTypes.BillingNote, DocumentTypes.Receipt };
            // Debit note statuses follow the same rule as credit notes.
            if (debitNoteRefByMe.Count() > 0 && e.Contains(_documentType))
            {
                var debitNoteIds = debitNoteRefByMe.Select(s => s.ReferenceId).ToList();
                var debitNotes = ((Dallanix.Data.InvoicingEntities)context).DebitNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && debitNoteIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.DebitNote dn = null;
                    foreach (var item in debitNoteRefByMe.Where(c => c.DocumentId == _doc.Current.Id).ToList())
                    {
                        if (item != null)
                            dn = debitNotes.Where(c => c.Id == item.ReferenceId).FirstOrDefault();
                        if (dn != null)
                        {
                            item.RefDocumentStatus = (int)dn.Status;
                            item.RefDocumentStatusString = dn.Status.ToString();
                        }
                    }
                });
            }
            //if billingnote
            if (billingNoteRefByMe.Count() > 0)
            {
                // Billing note statuses are filled for receipt and invoice lists. These links also
                // get IsCompileRule from the billing note's IsComplieAccountingRule.
                if (_documentType == DocumentTypes.Receipt || _documentType == DocumentTypes.Invoice)
                {
                    var billingNoteIds = billingNoteRefByMe.Select(s => s.ReferenceId).ToList();
                    var billingNotes = ((Dallanix.Data.InvoicingEntities)context).BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && billingNoteIds.Contains(c.Id)).ToList();
                    _documentListModel.List.ToList().ForEach(_doc =>
                    {
                        Dallanix.Data.BillingNote bl = null;
                        foreach (var item in billingNoteRefByMe.Where(c => c.DocumentId == _doc.Current.Id).ToList())
                        {
                            if (item != null)
                                bl = billingNotes.Where(c => c.Id == item.ReferenceId).FirstOrDefault();
                            if (bl != null)
                            {
                                // RefDocumentStatus holds the int value of the status enum and
                                // RefDocumentStatusString its name, the same pairing used in every
                                // block.
                                item.RefDocumentStatus = (int)bl.Status;
                                item.RefDocumentStatusString = bl.Status.ToString();
                                item.IsCompileRule = bl.IsComplieAccountingRule;
                            }
                        }
                    });
                }
            }
            return docRefByMe;
        }
        /// <summary>
        /// Fills status fields on links whose ReferenceId is a listed document, from the document
        /// at the other end (DocumentId), and returns the same list changed in place. Which blocks
        /// run depends on _documentType. Invoice lists get receipt, credit note, debit note and
        /// billing note data; billing note lists get receipt and invoice data; credit and debit
        /// note lists get billing note and receipt data. Several blocks also copy CreatedOn and
        /// ModifiedOn onto the link when the referring document is marked IsMigrate.
        /// </summary>
        public List<DocumentReference> GetReferringToMeWithStatus(
            List<DocumentReference> docRefToMe,
            IDocumentList _documentListModel,
            DocumentTypes _documentType)
        {
            var context = _documentReferenceHandler.Context();
            var receiptRefToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.Receipt).ToList();
            var invoiceRefToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.Invoice).ToList();
            var billingNoteRefToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.BillingNote).ToList();
            var creditNoteRefToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.CreditNote).ToList();
            var debitNoteRefToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.DebitNote).ToList();
            // if invoice 
            if (receiptRefToMe.Count() > 0 && _documentType == DocumentTypes.Invoice)
            {
                // The ids collected here are DocumentId, the referring end, whereas the by-me
                // method collects ReferenceId.
                var receiptIds = receiptRefToMe.Select(s => s.DocumentId).ToList();
                var receipts = ((Dallanix.Data.InvoicingEntities)context).Receipt.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && receiptIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    // Every receipt link of a listed invoice is processed. If several receipts are
                    // completed, the payment fields end with the last one's values in list order:
                    // with links to receipts 5 then 6, the invoice shows receipt 6's Collected.
                    receiptRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).ToList().ForEach(@ref =>
                    {
                        Dallanix.Data.Receipt receipt = null;
                        receipt = receipts.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                        // Nothing is written, not even statuses, for a listed document that does
                        // not implement IPayableDocument.
                        if (receipt != null && _doc.Current is IPayableDocument)
                        {
                            IPayableDocument docM = (IPayableDocument)_doc.Current;
                            // Payment fields are copied only from completed receipts. A completed
                            // receipt needs DatePayment set, since .Value throws
                            // InvalidOperationException on null. A null Charge becomes 0.
                            if (receipt.Status == ReceiptStatus.Completed)
                            {
                                docM.MethodPayment = receipt.MethodPayment;
                                docM.DatePayment = receipt.DatePayment.Value;
                                docM.Charge = (receipt.Charge.HasValue ? receipt.Charge.Value : 0);
                                docM.Collected = receipt.Collected;
                                docM.PaymentWithHeld = receipt.PaymentWithHeld;
                                docM.Outstanding = receipt.Outstanding;
                                docM.Tax = receipt.Tax;
                                docM.TransferBankId = receipt.TransferBankId;
                                docM.Remarks = receipt.Remarks;
                                docM.BankAccountId = receipt.BankAccountId;
                                docM.CheckBankId = receipt.CheckBankId;
                                docM.CheckDatePaid = receipt.CheckDatePaid;
                                docM.CheckNumber = receipt.CheckNumber;
                                docM.RemainingCollected = receipt.RemainingCollected;
                                docM.RemainingCollectedType = receipt.RemainingCollectedType;
                                docM.DeductionAmount = receipt.DeductionAmount;
                                docM.PaymentDeductionType = receipt.PaymentDeductionType;
                            }
                            // The receipt status is written to the listed document and to both
                            // status pairs of the link, whatever that status is.
                            docM.RefDocumentStatus = (int)receipt.Status;
                            docM.RefDocumentStatusString = receipt.Status.ToString();
                            @ref.RefDocumentStatus = (int)receipt.Status;
                            @ref.RefDocumentStatusString = receipt.Status.ToString();
                            @ref.DocumentStatus = (int)receipt.Status;
                            @ref.DocumentStatusString = receipt.Status.ToString();
                            // Only migrated receipts copy CreatedOn, ModifiedOn and IsMigrate onto
                            // the link; for other receipts those link fields keep what they held.
                            if (receipt.IsMigrate)
                            {
                                @ref.RefCreatedOn = receipt.CreatedOn;
                                @ref.RefModifiedOn = receipt.ModifiedOn;
                                @ref.RefIsMigrate = receipt.IsMigrate;
                            }
                        }
                    });
                });
            }

            // if invoice 
            if (creditNoteRefToMe.Count() > 0 && _documentType == DocumentTypes.Invoice)
            {
                var creditNoteIds = creditNoteRefToMe.Select(s => s.DocumentId).ToList();
                var creditNotes = ((Dallanix.Data.InvoicingEntities)context).CreditNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && creditNoteIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    // creditNote is declared outside the per-link loop, but each link reassigns
                    // it, so a link without a matching credit note sees null.
                    Dallanix.Data.CreditNote creditNote = null;
                    creditNoteRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).ToList().ForEach(@ref =>
                    {
                        if (@ref != null)
                            creditNote = creditNotes.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                        if (creditNote != null)
                        {
                            @ref.DocumentStatus = (int)creditNote.Status;
                            @ref.DocumentStatusString = creditNote.Status.ToString();
                            if (creditNote.IsMigrate)
                            {
                                @ref.RefCreatedOn = creditNote.CreatedOn;
                                @ref.RefModifiedOn = creditNote.ModifiedOn;
                                @ref.RefIsMigrate = creditNote.IsMigrate;
                            }
                        }
                    });
                });
            }

            // if invoice 
            if (debitNoteRefToMe.Count() > 0 && _documentType == DocumentTypes.Invoice)
            {
                var debitNoteIds = debitNoteRefToMe.Select(s => s.DocumentId).ToList();
                var debitNotes = ((Dallanix.Data.InvoicingEntities)context).DebitNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && debitNoteIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.DebitNote debitNote = null;
                    debitNoteRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).ToList().ForEach(@ref =>
                    {
                        if (@ref != null)
                            debitNote = debitNotes.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                        if (debitNote != null)
                        {
                            @ref.DocumentStatus = (int)debitNote.Status;
                            @ref.DocumentStatusString = debitNote.Status.ToString();
                            if (debitNote.IsMigrate)
                            {
                                @ref.RefCreatedOn = debitNote.CreatedOn;
                                @ref.RefModifiedOn = debitNote.ModifiedOn;
                                @ref.RefIsMigrate = debitNote.IsMigrate;
                            }
                        }
                    });
                });
            }

            //if billing note
            if (receiptRefToMe.Count() > 0 && _documentType == DocumentTypes.BillingNote)
            {
                var receiptIds = receiptRefToMe.Select(s => s.DocumentId).ToList();
                var receipts = ((Dallanix.Data.InvoicingEntities)context).Receipt.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && receiptIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.Receipt rc = null;
                    // Only the first receipt link of each listed billing note is used; later
                    // receipt links of the same billing note keep their status fields unset. Here
                    // the receipt status goes to RefDocumentStatus, not DocumentStatus.
                    var @ref = receiptRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).FirstOrDefault();
                    if (@ref != null)
                        rc = receipts.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                    if (rc != null)
                    {
                        @ref.RefDocumentStatus = (int)rc.Status;
                        @ref.RefDocumentStatusString = rc.Status.ToString();
                    }
                });
            }
            //if billing note
            if (invoiceRefToMe.Count() > 0 && _documentType == DocumentTypes.BillingNote)
            {
                var invoiceIds = invoiceRefToMe.Select(s => s.DocumentId).ToList();
                var invoices = ((Dallanix.Data.InvoicingEntities)context).Invoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && invoiceIds.Contains(c.Id)).ToList();
                _documentListModel.List.ToList().ForEach(_doc =>
                {
                    Dallanix.Data.Invoice invoice = null;
                    // As with receipts, only the first invoice link per listed billing note is
                    // updated, here on DocumentStatus.
                    var @ref = invoiceRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).FirstOrDefault();
                    if (@ref != null)
                        invoice = invoices.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                    if (invoice != null)
                    {
                        @ref.DocumentStatus = (int)invoice.Status;
                        @ref.DocumentStatusString = invoice.Status.ToString();
                    }
                });
            }
            if (billingNoteRefToMe.Count() > 0)
            {
                // Billing note data is filled for credit note, debit note and invoice lists, again
                // only on the first matching link per listed document.
                if (_documentType == DocumentTypes.CreditNote || _documentType == DocumentTypes.DebitNote || _documentType == DocumentTypes.Invoice)
                {
                    var billingNoteIds = billingNoteRefToMe.Select(s => s.DocumentId).ToList();
                    var billingNotes = ((Dallanix.Data.InvoicingEntities)context).BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && billingNoteIds.Contains(c.Id)).ToList();
                    _documentListModel.List.ToList().ForEach(_doc =>
                    {
                        Dallanix.Data.BillingNote billingNote = null;
                        var @ref = billingNoteRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).FirstOrDefault();
                        if (@ref != null)
                            billingNote = billingNotes.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                        if (billingNote != null)
                        {
                            @ref.DocumentStatus = (int)billingNote.Status;
                            @ref.DocumentStatusString = billingNote.Status.ToString();
                            if (billingNote.IsMigrate)
                            {
                                @ref.RefCreatedOn = billingNote.CreatedOn;
                                @ref.RefModifiedOn = billingNote.ModifiedOn;
                                @ref.RefIsMigrate = billingNote.IsMigrate;
                            }
                        }
                    });
                }
            }
            if (receiptRefToMe.Count() > 0)
            {
                // For credit and debit note lists, the first receipt link per listed document gets
                // the receipt's status. Invoice lists are covered by the fuller receipt block
                // above.
                if (_documentType == DocumentTypes.DebitNote || _documentType == DocumentTypes.CreditNote)
                {
                    var receiptIds = receiptRefToMe.Select(s => s.DocumentId).ToList();
                    var receipts = ((Dallanix.Data.InvoicingEntities)context).Receipt.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && receiptIds.Contains(c.Id)).ToList();
                    _documentListModel.List.ToList().ForEach(_doc =>
                    {
                        Dallanix.Data.Receipt receipt = null;
                        var @ref = receiptRefToMe.Where(c => c.ReferenceId == _doc.Current.Id).FirstOrDefault();
                        if (@ref != null)
                            receipt = receipts.Where(c => c.Id == @ref.DocumentId).FirstOrDefault();
                        if (receipt != null)
                        {
                            @ref.DocumentStatus = (int)receipt.Status;
                            @ref.DocumentStatusString = receipt.Status.ToString();
                            if (receipt.IsMigrate)
                            {
                                @ref.RefCreatedOn = receipt.CreatedOn;
                                @ref.RefModifiedOn = receipt.ModifiedOn;
                                @ref.RefIsMigrate = receipt.IsMigrate;
                            }
                        }
                    });
                }
            }
            return docRefToMe;
        }
        /// <summary>
        /// Reconciles the stored links of one link type made by one document with the wanted list
        /// refs. Example: invoice 10 has stored live Normal links id 1 to quotation 5 and id 2 to
        /// quotation 6, and refs asks for quotation 5 and quotation 7. The quotation 5 entry takes
        /// Id 1 and is left alone, the quotation 7 entry keeps its own Id and is saved, and id 2 is
        /// soft-deleted. An empty refs list soft-deletes every stored link of that type; links of
        /// other types are not touched.
        /// </summary>
        private void _addDocumentReferences(List<DocumentReference> refs, long documentId, string _documentSerial, DocumentTypes documentType, long _companyId, DocumentReferenceTypes? _documentReferenceType = null)
        {
            // A null link type means Normal.
            var type = (_documentReferenceType != null) ? _documentReferenceType.Value : DocumentReferenceTypes.Normal;
            List<DocumentReference> existingRefs = _documentReferenceHandler.FindList(c => c.DocumentId == documentId &&
                                                                                            c.DocumentType == documentType &&
                                                                                            c.Type == type &&
                                                                                            !c.IsDelete).ToList();

            List<long> ignoreExistingRefIds = new List<long>();
            // Each wanted link is stamped with the document's end (id, type, serial), the company
            // and the link type, overwriting what those fields held.
            refs.ForEach(s =>
            {
                s.DocumentId = documentId;
                s.DocumentType = documentType;
                s.CompanyId = _companyId;
                s.DocumentSerial = _documentSerial;
                s.Type = type;
                // A wanted link matches a stored one when both point at the same ReferenceId and
                // ReferenceDocumentType. The stored row's Id is copied onto it so that it is not
                // inserted again.
                var existingRef = existingRefs.Where(c => c.ReferenceId == s.ReferenceId && c.ReferenceDocumentType == s.ReferenceDocumentType).FirstOrDefault();
                if (existingRef != null)
                {
                    s.Id = existingRef.Id;
                    ignoreExistingRefIds.Add(existingRef.Id);
                }
            });
            // This list holds every wanted link's Id after matching: the stored Id for matched
            // links and the incoming Id for new ones.
            var existingRefIds = refs.Select(s => s.Id).ToList();
            // Matched links are left out of the save, so changes to their other fields, such as a
            // new DocumentSerial, are not written.
            var addDocumentRefs = refs.Where(c => !ignoreExistingRefIds.Contains(c.Id)).ToList();
            // Stored links whose Id is carried by no wanted link are the ones to remove.
            var removeExistingRefs = existingRefs.Where(c => !existingRefIds.Contains(c.Id)).ToList();
            if (removeExistingRefs.Count() > 0)
            {
                removeExistingRefs.ForEach(s => s.IsDelete = true);
                // Removal drops the whole cached group of each document that lost a link, before
                // the rows are saved.
                if (_featureToggle.IsDocumentReferenceCaching)
                {
                    // remove cache
                    DeleteCache(removeExistingRefs.Select(s => new DeleteCache { DocumentType = s.ReferenceDocumentType, DocumentId = s.ReferenceId }));
                    // This document's own group is dropped as well, since its set of links
                    // changed.
                    DeleteCache(new List<DeleteCache>{
                        new DeleteCache { DocumentType = documentType, DocumentId = documentId }
                    });
                }
                _documentReferenceHandler.Save(CreateUpdateMode.CancelRemove, removeExistingRefs.ToArray());
            }
            if (addDocumentRefs.Count() > 0)
            {
                // New links are written in Update mode, unlike removals, which use CancelRemove.
                _documentReferenceHandler.Save(CreateUpdateMode.Update, addDocumentRefs.ToArray());
                if (_featureToggle.IsDocumentReferenceCaching)
                {
                    List<DocumentReference> refToMe = new List<DocumentReference>();
                    List<DocumentReference> refByMe = new List<DocumentReference>();
                    foreach (var item in addDocumentRefs)
                    {
                        // This is the group pattern of the referenced document. If that group is
                        // cached, the new link is added to it on the to-side so the cached group
                        // stays in step with the store; groups not yet cached are left for the
                        // next read to fill.
                        string keyRefTome = _docRefCacheService.SetKeyPattern(item.ReferenceDocumentType, item.ReferenceId);
                        if (_docRefCacheService.IsCached(keyRefTome))
                        {
                            // for update cache
                            refToMe.Add(item);
                        }
                        // only add refByMe when type is copy sale docs  
                        if (item.Type == DocumentReferenceTypes.CopySaleDocs)
                        {
                            string keyRefByMe = _docRefCacheService.SetKeyPattern(item.DocumentType, item.DocumentId);
                            if (_docRefCacheService.IsCached(keyRefByMe))
                            {
                                refByMe.Add(item);
                            }
                        }
                    }
                    // true writes to-side keys and false writes by-side keys.
                    AddCache(refToMe, true);
                    AddCache(refByMe, false);
                }
            }
        }

        /// <summary>
        /// Looks up links pointing at refDocumentIds, made by documents of one type, with any of
        /// the given link types. isCache defaults to false here, so the cache is bypassed unless
        /// asked for. Even when it is asked for, these filtered results can be read from existing
        /// cache groups but are not written back.
        /// </summary>
        public IList<DocumentReference> GetReferring(
            List<long> refDocumentIds,
            DocumentTypes documentType,
            DocumentTypes referenceDocumentType,
            List<DocumentReferenceTypes> types,
            bool isCache = false)
        {
            // The referenced side's ids and type come first in _getRefDocs, and documentType
            // becomes a one-element filter.
            return _getRefDocs(refDocumentIds.ToArray(), referenceDocumentType, new DocumentTypes[] { documentType }, types.ToArray(), isCache);
        }
        /// <summary>
        /// Keeps only links made by documents of the listed types and runs both status passes over
        /// them. Both passes change the same link objects in place, and that filtered list is
        /// returned.
        /// </summary>
        public List<DocumentReference> GetReferring(
            List<DocumentReference> references,
            IDocumentList _documentListModel,
            DocumentTypes _documentType,
            List<DocumentTypes> documentTypes)
        {
            var result = references.Where(c => documentTypes.Contains(c.DocumentType)).ToList();
            GetReferringByMeWithStatus(result, _documentListModel, _documentType);
            return GetReferringToMeWithStatus(result, _documentListModel, _documentType);
        }

        /// <summary>
        /// Runs the to-me pass as for a billing note list, filling receipt and invoice data for
        /// each listed billing note.
        /// </summary>
        public List<DocumentReference> GetPaymentReferring(List<DocumentReference> docRefToMe, IDocumentList _documentListModel)
        {
            return GetReferringToMeWithStatus(docRefToMe, _documentListModel, DocumentTypes.BillingNote);
        }

        public decimal GetTotalPaymentAmount(IDocumentList _documentListModel, List<DocumentReference> paymentReferings)
        {
            return GetPartialTotalPaid(paymentReferings);
        }
        /// <summary>
        /// Returns links of type CopyItemsTaxAssesment pointing at one document. The null argument
        /// selects the array overload, so referring documents of any type qualify. The cache may be
        /// read, but this filtered result is not written back.
        /// </summary>
        public IList<DocumentReference> GetPartialReferring(long referenceId, DocumentTypes referenceDocumentType)
        {
            var referenceIds = new long[] { referenceId };
            var partialTypes = new[] { DocumentReferenceTypes.CopyItemsTaxAssesment };
            return GetRefDocs(referenceIds, referenceDocumentType, null, partialTypes);
        }
        /// <summary>
        /// Same as GetPartialReferring, with link type BatchTaxFiling.
        /// </summary>
        public IList<DocumentReference> GetBatchPartialReferring(long referenceId, DocumentTypes referenceDocumentType)
        {
            var referenceIds = new long[] { referenceId };
            var partialBattch = new[] { DocumentReferenceTypes.BatchTaxFiling };
            return GetRefDocs(referenceIds, referenceDocumentType, null, partialBattch);
        }
        /// <summary>
        /// Sums PartialAmount over the Mongo documents behind the referring documents. The first
        /// link's DocumentType picks the table, and all links are treated as that type. Only
        /// invoices, cash invoices and billing notes are summed; other types give 0, as does an
        /// empty list. Example: links to invoices 30 and 31 whose Mongo documents hold
        /// PartialAmount 100 and null give 100, and a void invoice is left out.
        /// </summary>
        public decimal GetPartialTotalPaid(IList<DocumentReference> docRefToMe)
        {
            decimal totalAmount = 0;
            // An empty list returns 0 without opening the context.
            if (docRefToMe.Count > 0)
            {
                var context = _documentReferenceHandler.Context();
                var ids = docRefToMe.Select(i => i.DocumentId).ToArray();
                switch (docRefToMe.FirstOrDefault().DocumentType)
                {
                    case DocumentTypes.Invoice:
                        // The relational rows hold the Mongo document id as a string in
                        // DocumentId, which is turned into an ObjectId here; a value that is not a
                        // valid ObjectId makes the constructor throw. ToList runs the query first,
                        // so the conversion happens in memory rather than in the database query.
                        List<MongoDB.Bson.ObjectId> invoiceMongoIds = ((Dallanix.Data.InvoicingEntities)context).Invoice.AsNoTracking().Where(i => ids.Contains(i.Id) && !i.IsDelete && i.Status != InvoiceStatus.Void).ToList()
                                .Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList();
                        // The Mongo result is summed only when it is non-null and non-empty;
                        // otherwise the total stays 0.
                        var invoiceMongoDocs = _mongoDataHandler.FindDocuments(invoiceMongoIds);
                        if (invoiceMongoDocs != null && invoiceMongoDocs.Count() > 0)
                        {
                            totalAmount = invoiceMongoDocs.Sum(b => b.PartialAmount.HasValue ? b.PartialAmount.Value : 0);
                        }
                        break;
                    case DocumentTypes.CashInvoice:
                        List<MongoDB.Bson.ObjectId> cashInvoiceMongoIds = ((Dallanix.Data.InvoicingEntities)context).CashInvoice.AsNoTracking().Where(c => ids.Contains(c.Id) && !c.IsDelete && c.Status != CashInvoiceStatus.Void).ToList()
                                .Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList();
                        var cashInvoiceMongoDocs = _mongoDataHandler.FindDocuments(cashInvoiceMongoIds);
                        if (cashInvoiceMongoDocs != null && cashInvoiceMongoDocs.Count() > 0)
                        {
                            totalAmount = cashInvoiceMongoDocs.Sum(b => b.PartialAmount.HasValue ? b.PartialAmount.Value : 0);
                        }
                        break;
                    case DocumentTypes.BillingNote:
                        // Billing notes are counted unless they are deleted, void or cancelled.
                        List<MongoDB.Bson.ObjectId> billingNoteMongoIds = ((Dallanix.Data.InvoicingEntities)context).BillingNote.AsNoTracking().Where(b => ids.Contains(b.Id) && !b.IsDelete && b.Status != BillingNoteStatus.Void
                                                                                                                                              && b.Status != BillingNoteStatus.Cancel).ToList()
                             .Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList();
                        var billingNoteMongoDocs = _mongoDataHandler.FindDocuments(billingNoteMongoIds);
                        if (billingNoteMongoDocs != null && billingNoteMongoDocs.Count() > 0)
                        {
                            totalAmount = billingNoteMongoDocs.Sum(b => b.PartialAmount.HasValue ? b.PartialAmount.Value : 0);
                        }
                        break;
                }
            }
            return totalAmount;
        }
        public decimal GetBatchPartialTotalPaid(List<DocumentReference> docRefToMe, IDocument @ref)
        {
            decimal totalAmount = 0;
            if (docRefToMe.Count > 0)
            {
                var context = _documentReferenceHandler.Context();
                var ids = docRefToMe.Select(i => i.DocumentId).ToArray();
                switch (docRefToMe.FirstOrDefault().DocumentType)
                {
                    case DocumentTypes.Receipt:
                        List<MongoDB.Bson.ObjectId> receiptMongoIds = ((Dallanix.Data.InvoicingEntities)context).Receipt.AsNoTracking().Where(c => ids.Contains(c.Id) && !c.IsDelete && c.Status != ReceiptStatus.Void).ToList()
                                .Select(d => new MongoDB.Bson.ObjectId(d.DocumentId)).ToList();
                        var receiptMongoDocs = _mongoDataHandler.FindDocuments(receiptMongoIds).ToList();
                        if (receiptMongoDocs.Count > 0)
                        {

                            totalAmount = receiptMongoDocs.Sum(c =>
                            {
                                // Only the first matching item per receipt counts; a missing item
                                // or a null PartialAmount adds 0.
                                var productItem = c.ProductItems.Where(product => product.DocumentId == @ref.Id).FirstOrDefault();
                                if (productItem == null)
                                {
                                    return 0;
                                }

                                else
                                    return productItem.PartialAmount.GetValueOrDefault(0);
                            });
                        }
                        break;
                }
            }
            return totalAmount;
        }
        /// <summary>
        /// Returns supplier invoices that cite the given goods received notes or purchase orders,
        /// with each one's Gallery and Gallery.Media also passed to FindList. Any other document
        /// type returns an empty list without a query.
        /// </summary>
        public List<SupplierInvoice> GetSupplierInvoicesRefToMe(long[] documentIds, DocumentTypes documentType)
        {
            List<SupplierInvoice> supplierInvoice = new List<SupplierInvoice>();
            if (documentType == DocumentTypes.GoodsReceivedNote || documentType == DocumentTypes.PurchaseOrder)
            {
                supplierInvoice = _dataHandlerSupplierInvoice.FindList(c => !c.IsDelete && c.CompanyId == _currentProfile.Company.Id
                    && c.ReferenceDocumentType == documentType && documentIds.Contains(c.ReferenceDocumentId), c => c.Gallery, c => c.Gallery.Media).ToList();
            }
            return supplierInvoice;
        }

        /// <summary>
        /// Returns the current company's batch tax filings with the given ids, skipping deleted
        /// ones.
        /// </summary>
        public List<BatchTaxFiling> GetBatchTaxFilingRefToMe(long[] batchTaxFilingIds)
        {
            return _dataHandlerBatchTaxFiling.FindList(c => !c.IsDelete && c.CompanyId == _currentProfile.Company.Id
                                                                 && batchTaxFilingIds.Contains(c.Id)).ToList();
        }

        /// <summary>
        /// All GetRefDocs overloads go to _getRefDocs, and null filters mean any document or link
        /// type. Only the overload with an isCache parameter defaults it to false; the others use
        /// _getRefDocs' default of true.
        /// </summary>
        public IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType)
        {
            return _getRefDocs(referenceIds, refDocumentType, null, null);
        }

        public IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes documentType)
        {
            return _getRefDocs(referenceIds, refDocumentType, new DocumentTypes[] { documentType }, null);
        }
        public IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes[] documentTypes)
        {
            return _getRefDocs(referenceIds, refDocumentType, documentTypes, null);
        }
        public IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes documentType, DocumentReferenceTypes[] documentReferenceTypes, bool isCache = false)
        {
            return _getRefDocs(referenceIds, refDocumentType, new DocumentTypes[] { documentType }, documentReferenceTypes, isCache);
        }
        public IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes[] documentTypes, DocumentReferenceTypes[] documentReferenceTypes)
        {
            return _getRefDocs(referenceIds, refDocumentType, documentTypes, documentReferenceTypes);
        }

        /// <summary>
        /// All GetDocs overloads end in _getDocs, and null filters mean any referenced type or link
        /// type.
        /// </summary>
        public IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType)
        {
            return _getDocs(documentIds, documentType, null, null);
        }
        public IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes refDocumentType, bool isCache = false)
        {
            return _getDocs(documentIds, documentType, new DocumentTypes[] { refDocumentType }, null, isCache);
        }
        public IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes)
        {
            return _getDocs(documentIds, documentType, refDocumentTypes, null);
        }
        public IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes refDocumentType, DocumentReferenceTypes[] documentReferenceTypes)
        {
            return _getDocs(documentIds, documentType, new DocumentTypes[] { refDocumentType }, documentReferenceTypes);
        }
        public IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes, DocumentReferenceTypes[] documentReferenceTypes)
        {
            return _getDocs(documentIds, documentType, refDocumentTypes, documentReferenceTypes);
        }
        #region Private function
        /// <summary>
        /// Returns the current company's live links that point at refDocumentIds, ordered by Id.
        /// With caching on and isCache set, ids whose to-side group is cached are served by
        /// GetCache, which applies the same filters, and only the rest are queried. Store results
        /// are written back only when no filter was given, since a filtered subset stored under a
        /// document's group would later be served as if it were complete.
        /// </summary>
        private IList<DocumentReference> _getRefDocs(long[] refDocumentIds, DocumentTypes refDocumentType, DocumentTypes[] documentTypes, DocumentReferenceTypes[] documentReferenceTypes, bool isCache = true)
        {
            List<DocumentReference> _getRefDocuments = new List<DocumentReference>();
            if (_featureToggle.IsDocumentReferenceCaching && isCache) // IF caching true
            {
                List<long> isCacheRefDocumentIds = IsCache(refDocumentIds, refDocumentType, true); // Keep isCache refdocument Ids
                // refDocumentIds is reassigned here, so the store query below sees only the ids
                // the cache could not answer.
                refDocumentIds = refDocumentIds.Except(isCacheRefDocumentIds).ToArray(); // Remove current cache
                if (isCacheRefDocumentIds.Count > 0)
                {
                    _getRefDocuments = GetCache(isCacheRefDocumentIds, refDocumentType, true, documentTypes, documentReferenceTypes);// Retrieve cache add to relDocuments List
                }
            }
            if (refDocumentIds?.Length > 0)
            {
                // GetQuery's result is narrowed by the optional filters below and runs only at
                // ToList.
                var refDocuments = _documentReferenceHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && refDocumentIds.Contains(c.ReferenceId) && c.ReferenceDocumentType == refDocumentType && !c.IsDelete);
                if (documentTypes != null)
                {
                    refDocuments = refDocuments.Where(c => documentTypes.Contains(c.DocumentType));
                }
                if (documentReferenceTypes != null)
                {
                    refDocuments = refDocuments.Where(c => documentReferenceTypes.Contains(c.Type));
                }
                var refDocumentsResult = refDocuments.ToList();
                _getRefDocuments.AddRange(refDocumentsResult);
                // Ids that produced no rows are passed to AddCacheWithEmpty as well, so documents
                // without links also get a cache entry.
                if (_featureToggle.IsDocumentReferenceCaching && isCache && documentTypes == null && documentReferenceTypes == null)
                {
                    if (refDocumentsResult != null && refDocumentsResult.Count > 0)
                    {
                        AddCache(refDocumentsResult, true);
                        // for cache not in document reference at all
                        AddCacheWithEmpty(refDocumentIds, refDocumentType, true);
                    }
                    refDocumentIds = refDocumentIds.Except(refDocumentsResult.Select(s => s.ReferenceId)).ToArray();
                    // for cache not exist any
                    if (refDocumentIds != null && refDocumentIds.Count() > 0)
                    {
                        AddCacheWithEmpty(refDocumentIds, refDocumentType, true);
                    }
                }

            }
            // Cached and queried links are merged and sorted by Id, so the caller gets one order
            // whichever source each link came from.
            return _getRefDocuments.OrderBy(o => o.Id).ToList();
        }

        /// <summary>
        /// Mirror of _getRefDocs for links made by the given documents, using the "by" side of the
        /// cache. As there, only an unfiltered lookup is cached; the isCache argument does not
        /// change the flow.
        /// </summary>
        private IList<DocumentReference> _getDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes, DocumentReferenceTypes[] documentReferenceTypes, bool isCache = true)
        {
            List<DocumentReference> _getDocuments = new List<DocumentReference>();
            if (_featureToggle.IsDocumentReferenceCaching)
            {
                // By-side cached ids are found with referenceTypeToMe false and served by GetCache
                // on the by-side.
                List<long> isCacheDocumentIds = IsCache(documentIds, documentType, false);
                documentIds = documentIds.Except(isCacheDocumentIds).ToArray(); // Remove current cache
                
                if (isCacheDocumentIds.Count > 0)
                {
                    _getDocuments = GetCache(isCacheDocumentIds, documentType, false, refDocumentTypes, documentReferenceTypes);
                }
            }
            if (documentIds?.Length > 0)
            {
                var Documents = _documentReferenceHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && documentIds.Contains(c.DocumentId) && c.DocumentType == documentType && !c.IsDelete);
                if (refDocumentTypes != null)
                {
                    Documents = Documents.Where(c => refDocumentTypes.Contains(c.ReferenceDocumentType));
                }
                if (documentReferenceTypes != null)
                {
                    Documents = Documents.Where(c => documentReferenceTypes.Contains(c.Type));
                }
                var DocumentsResult = Documents.ToList();
                _getDocuments.AddRange(DocumentsResult);
                if (_featureToggle.IsDocumentReferenceCaching && refDocumentTypes == null && documentReferenceTypes == null)
                {
                    if (DocumentsResult != null && DocumentsResult.Count > 0)
                    {
                        // As in _getRefDocs, all queried ids go to AddCacheWithEmpty once any rows
                        // came back, and the ids without rows go there again below.
                        AddCache(DocumentsResult, false);
                        AddCacheWithEmpty(documentIds, documentType, false);
                    }
                    documentIds = documentIds.Except(DocumentsResult.Select(s => s.DocumentId)).ToArray();
                    // for cache not exist any
                    if (documentIds != null && documentIds.Count() > 0)
                    {
                        AddCacheWithEmpty(documentIds, documentType, false);
                    }
                }
            }
            return _getDocuments.OrderBy(o => o.Id).ToList();
        }


        /// <summary>
        /// Reads cached links for each document id on one side of the cache. Because the keys carry
        /// all six fields of a link, they are listed first and parsed back into links. The links
        /// are then filtered by far-end type and link type and turned back into keys, and only the
        /// surviving keys' values are fetched. Returns an empty list when caching is off or no ids
        /// are given.
        /// </summary>
        private List<DocumentReference> GetCache(List<long> documentIds, DocumentTypes documentType, bool referenceToMe, DocumentTypes[] findDocumentTypes, DocumentReferenceTypes[] types)
        {
            if (_featureToggle.IsDocumentReferenceCaching && documentIds.Count > 0)
            {
                IList<Data.Models.DocumentReferenceCache> resultCaches = new List<Data.Models.DocumentReferenceCache>();
                foreach (var refDocumentId in documentIds)
                {
                    string keyPattern = _docRefCacheService.SetKeyPattern(documentType, refDocumentId);
                    // "*to*" and "*by*" are wildcard fragments passed to GetKey with the pattern,
                    // so that it lists only one side's keys.
                    var referenceKey = referenceToMe ? "*to*" : "*by*";
                    IEnumerable<string> cacheKeys = _docRefCacheService.GetKey(keyPattern, referenceKey);

                    // Each key is parsed by its side's field order; a key of the wrong shape makes
                    // _getTokens throw.
                    var refDocumentsCache = cacheKeys.Select(s =>  referenceToMe ? ConvertRefToMeKey(s) : ConvertRefByMeKey(s)).ToList();
                    if (findDocumentTypes != null)
                    {
                       // To-side entries are filtered on the referring document's type and by-side
                       // entries on the referenced document's type, so findDocumentTypes always
                       // means the far end.
                       if(referenceToMe) refDocumentsCache = refDocumentsCache.Where(c => findDocumentTypes.Contains(c.DocumentType)).ToList();
                    }

                    if (findDocumentTypes != null)
                    {
                        if (!referenceToMe) refDocumentsCache = refDocumentsCache.Where(c => findDocumentTypes.Contains(c.ReferenceDocumentType)).ToList();
                    }

                    if (types != null)
                    {
                        refDocumentsCache = refDocumentsCache.Where(c => types.Contains(c.Type)).ToList();
                    }
                    // The surviving links are turned back into keys with the same pattern
                    // functions AddCache uses, so the fetched keys match the stored ones.
                    cacheKeys = refDocumentsCache.Select(s => referenceToMe ? _docRefCacheService.ToMeKeyPattern(s) : _docRefCacheService.ByMeKeyPattern(s)).ToList();
                    var getCachesResult = _docRefCacheService.Get(cacheKeys);
                    resultCaches = resultCaches.Concat(getCachesResult).ToList();
                }

                // Cached entries are converted back to DocumentReference objects in the order of
                // documentIds and the key listings; callers sort afterwards.
                return resultCaches.ToDocumentReference().ToList();
            }
            return new List<DocumentReference>();
        }

        /// <summary>
        /// Writes the given links to the cache on one side. Links that map to the same key are
        /// written once, with the first kept, so duplicates in the input cannot make Dictionary.Add
        /// throw.
        /// </summary>
        private bool AddCache(IList<DocumentReference> documentReferences, bool referenceTypeToMe)
        {
            Dictionary<string, Data.Models.DocumentReferenceCache> dic = new Dictionary<string, Data.Models.DocumentReferenceCache>();

            foreach (DocumentReference doc in documentReferences)
            {
                // The side decides the key shape, so one link stored on both sides occupies two
                // keys.
                string key = referenceTypeToMe ? _docRefCacheService.ToMeKeyPattern(doc) : _docRefCacheService.ByMeKeyPattern(doc);
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, doc.ToDocumentReferenceCache());
                }
            }
            return _docRefCacheService.Add(dic);
        }

        /// <summary>
        /// Builds the group pattern for each id and hands the patterns to AddWithEmpty for the
        /// chosen side.
        /// </summary>
        private bool AddCacheWithEmpty(IEnumerable<long> documentIds, DocumentTypes documentType, bool referenceToMe)
        {
            List<string> cacheList = documentIds.Select(s => _docRefCacheService.SetKeyPattern(documentType, s)).ToList();
            return _docRefCacheService.AddWithEmpty(cacheList, referenceToMe);
        }

        /// <summary>
        /// Returns the ids, in input order, whose group on the chosen side is already cached;
        /// callers use the result to split ids between the cache and the store.
        /// </summary>
        private List<long> IsCache(IEnumerable<long> documentIds, DocumentTypes documentType, bool referenceTypeToMe)
        {
            List<long> getDocRefIds = new List<long>();
            foreach (long documentId in documentIds)
            {
                string keyPattern = _docRefCacheService.SetKeyPattern(documentType, documentId);
                if (_docRefCacheService.IsCached(keyPattern, referenceTypeToMe))
                {
                    getDocRefIds.Add(documentId);
                }
            }
            return getDocRefIds;
        }

        /// <summary>
        /// Clears the document's whole cached group, then the per-link keys from ReferencedByMe
        /// (by-side) and ReferencedToMe (to-side). Both lists must be set; Delete fills them before
        /// calling. Returns the result of the key delete, or true when caching is off.
        /// </summary>
        private bool DeleteCache(IDocument document)
        {
            if (_featureToggle.IsDocumentReferenceCaching)
            {
                DeleteCache(new List<DeleteCache>{
                    new DeleteCache { DocumentType = document.GetDocumentType(), DocumentId = document.Id }});
                var keys = new List<string>();
                document.ReferencedByMe.ToList().ForEach(r =>
                {
                    var key = _docRefCacheService.ByMeKeyPattern(r);
                    keys.Add(key);
                });
                document.ReferencedToMe.ToList().ForEach(r =>
                {
                    var key = _docRefCacheService.ToMeKeyPattern(r);
                    keys.Add(key);
                });
                return _docRefCacheService.Delete(keys);
            }
            return true;
        }

        /// <summary>
        /// For each document whose group is cached, all keys under its pattern are listed and
        /// deleted together with the pattern. Groups that are not cached are skipped.
        /// </summary>
        private void DeleteCache(IEnumerable<DeleteCache> models)
        {
            foreach (var model in models)
            {
                // IsCached is called here without a side, unlike in IsCache.
                string keyPattern = _docRefCacheService.SetKeyPattern(model.DocumentType, model.DocumentId);
                if (_docRefCacheService.IsCached(keyPattern))
                {
                    var keys = _docRefCacheService.GetKey(keyPattern).ToList();
                    _docRefCacheService.Delete(new KeyValuePair<string, IList<string>>(keyPattern, keys));
                }
            }
        }
        /// <summary>
        /// Parses a to-side key into a link holding only its six key fields: company, referenced
        /// type and id, link type, and referring type and id. Example: the tokens 7, 1, 30, 0, 2,
        /// 50 give CompanyId 7, ReferenceDocumentType 1, ReferenceId 30, Type 0, DocumentType 2 and
        /// DocumentId 50.
        /// </summary>
        public Data.DocumentReference ConvertRefToMeKey(string key)
        {
            long[] tokens = _getTokens(key);
            return new DocumentReference()
            {
                CompanyId = tokens[0],
                ReferenceDocumentType = (DocumentTypes)((int)tokens[1]),
                ReferenceId = tokens[2],
                Type = (DocumentReferenceTypes)((int)tokens[3]),
                DocumentType = (DocumentTypes)((int)tokens[4]),
                DocumentId = tokens[5],
            };
        }
        /// <summary>
        /// Uses the same six tokens in by-side order: the referring document comes first and the
        /// referenced one last.
        /// </summary>
        public Data.DocumentReference ConvertRefByMeKey(string key)
        {
            long[] tokens = _getTokens(key);
            return new DocumentReference()
            {
                CompanyId = tokens[0],
                DocumentType = (DocumentTypes)((int)tokens[1]),
                DocumentId = tokens[2],
                Type = (DocumentReferenceTypes)((int)tokens[3]),
                ReferenceDocumentType = (DocumentTypes)((int)tokens[4]),
                ReferenceId = tokens[5],
            };
        }
        /// <summary>
        /// Lowercases the key, strips the "docref:", "to:" and "by:" parts, and parses the
        /// colon-separated rest as longs. Example: "DocRef:to:7:1:30:0:2:50" becomes
        /// "7:1:30:0:2:50", giving 7, 1, 30, 0, 2, 50. Any count other than six throws, and an
        /// empty or non-numeric segment makes long.Parse throw FormatException.
        /// </summary>
        private long[] _getTokens(string key)
        {
            long[] tokens = key.ToLower().Replace("docref:", string.Empty).Replace("to:", string.Empty).Replace("by:", string.Empty).Split(':').Select(s => { return long.Parse(s); }).ToArray();
            if (tokens.Length != 6)
            {
                throw new Exception("Doc ref token invalid!!");
            }
            return tokens;
        }

        /// <summary>
        /// Runs the same store query as _getRefDocs, with List filters, and never touches the
        /// cache.
        /// </summary>
        public IList<DocumentReference> GetRefDocsForDashboard(List<long> refDocumentIds, DocumentTypes refDocumentType, List<DocumentTypes> documentTypes, List<DocumentReferenceTypes> documentReferenceTypes)
        {
            var referenceDocuments = _documentReferenceHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && refDocumentIds.Contains(c.ReferenceId) && c.ReferenceDocumentType == refDocumentType && !c.IsDelete);
            if (documentTypes != null)
            {
                referenceDocuments = referenceDocuments.Where(c => documentTypes.Contains(c.DocumentType));
            }
            if (documentReferenceTypes != null)
            {
                referenceDocuments = referenceDocuments.Where(c => documentReferenceTypes.Contains(c.Type));
            }
            // Rows are loaded before sorting, so the Id ordering is done in memory.
            return referenceDocuments.ToList().OrderBy(o => o.Id).ToList();        }

        /// <summary>
        /// Store-only counterpart of _getDocs with array filters; the cache is not read or written.
        /// </summary>
        public IList<DocumentReference> GetDocsForDashboard(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes, DocumentReferenceTypes[] documentReferenceTypes)
        {
            var documents = _documentReferenceHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && documentIds.Contains(c.DocumentId) && c.DocumentType == documentType && !c.IsDelete);
            if (refDocumentTypes != null)
            {
                documents = documents.Where(c => refDocumentTypes.Contains(c.ReferenceDocumentType));
            }
            if (documentReferenceTypes != null)
            {
                documents = documents.Where(c => documentReferenceTypes.Contains(c.Type));
            }
            return documents.ToList().OrderBy(o => o.Id).ToList();
        }
        #endregion
    }
}

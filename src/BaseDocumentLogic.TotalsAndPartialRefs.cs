/*
 * Works out totals and reference lists for the document grid of the document type this logic
 * handles. The total sum narrows the query to the statuses counted in totals, then sums document
 * values. It takes the ids from the search index when that index can serve the filter and queries
 * the database otherwise. The other methods use the reference lists: they attach referring
 * quotations to each document, rebuild the list of references made by the listed documents, and
 * turn each document's partial-payment references into PartialReference entries. Migrated
 * documents of this type are projected into grid records.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using MongoDB.Bson;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Sum of the document values that match the query.
        /// Uses elastic search to find the document ids when it can, otherwise the database.
        /// </summary>
        private decimal _GetDocumentSummaryWithElastic(DocumentQuery _searchQuery)
        {
            // The search-index path is tried only when a handler exists and that handler itself
            // reports it should be used; otherwise the database path below is the only one.
            bool isTakeEs = _documentESHandler != null && _documentESHandler.IsTakeEs();
            // The caller's filter list is changed in place: marker entries named bracketstart and
            // bracketend, both with the OR operator, are placed around the status filters so that
            // those filters stay together as one group.
            _searchQuery.Filter.Add(new FilterOptions { ColumnName = "bracketstart", ColumnPredicateOperator = PredicateOperator.OR });
            // One Equal filter on status is added for each value StatusIntFoCalTotalSum returns;
            // if it returns none, only the two markers are added.
            _searchQuery.Filter.AddRange(StatusIntFoCalTotalSum().Select(w => new FilterOptions
            {
                ObjectValue = w,
                ColumnName = "status",
                ColumnPredicateOperator = PredicateOperator.Equal
            }));
            _searchQuery.Filter.Add(new FilterOptions { ColumnName = "bracketend", ColumnPredicateOperator = PredicateOperator.OR });
            // Sorting is replaced by an empty list, since the order of rows does not change a sum.
            _searchQuery.SortBy = new List<SortOptions>();
            // The creator restriction is worked out once and used by whichever path runs.
            long? createBy = GetCreateBy();
            if (isTakeEs)
            {
                bool isTakeIdOnly = false;
                string idMapping = string.Empty;
                DateTime? dateTransactionFrom = null;
                DateTime? dateTransactionTo = null;
                // If GetElasicSearchFilter returns false, the search index cannot serve this query
                // and control falls through to the database path.
                if (GetElasicSearchFilter(_searchQuery, out isTakeIdOnly, out idMapping, out dateTransactionFrom, out dateTransactionTo))
                {
                    // Only the ids of the hits are kept; the database then sums the values of
                    // those documents.
                    long[] idList = _documentESHandler.SearchDocument<T>(isTakeIdOnly,
                            idMapping, createBy, dateTransactionFrom, dateTransactionTo, 500).Select(q => q.Id)
                            .ToArray();
                    // Filters on the name column are dropped before the database query, so the
                    // database rows are limited by idList and the remaining filters, not by name.
                    // The creator is not passed here because the search that produced idList
                    // already received it.
                    _searchQuery.Filter = _searchQuery.Filter.Where(w => w.ColumnName != "name").ToList();
                    // DefaultIfEmpty(0) makes the sum 0 when no document matches, e.g. when idList
                    // is empty.
                    return _documentDataHandler.GetDocumentQueryable(_currentProfile.Company, idList, _searchQuery).Select(l => l.Value).DefaultIfEmpty(0).Sum();
                }
            }
            // The database path reads inside a transaction scope with read-uncommitted isolation,
            // so the total can include rows that other transactions have not committed yet.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted
            }))
            {
                // The same zero default applies: no matching rows gives a total of 0.
                return _documentDataHandler.GetDocumentQueryable(_currentProfile.Company, _searchQuery, createBy).Select(l => l.Value).DefaultIfEmpty(0).Sum();
            }
        }

        /// <summary>
        /// Adapter Document to Grid record
        /// </summary>
        private IDocumentResult _ProjectToGridObject(IDocumentModel<IDocument, IMongoDocument> s,
           List<DocumentReference> docRefToMe, List<DocumentReference> docRefByMe, List<Dallanix.Data.Bank> banks, List<Data.BankAccount> bankAccounts, List<long> deletableDocumentSerails,
           ICurrentProfile _currentProfile, List<DocumentReference> otherRefs, List<PartialReference> partialRefs, IMongoDocument qtMongoDoc, IList<ChartOfAccount> chartOfAccounts,
           List<SupplierInvoice> suplierInVoiceRefToMe, List<BatchTaxFiling> batchTaxFilingRefToMe,
          List<PettyCash> pettyCashes, List<Cheque> cheques, List<CreditCard> creditCards, List<OtherChannels> otherChannels) =>
           s.ToGridRecord(docRefToMe, docRefByMe, banks, bankAccounts, deletableDocumentSerails, _currentProfile, otherRefs, partialRefs, qtMongoDoc, chartOfAccounts,
               suplierInVoiceRefToMe, batchTaxFilingRefToMe, pettyCashes, cheques, creditCards, otherChannels);

        /// <summary>
        /// grid records of the migrated documents of this document type
        /// </summary>
        private List<IDocumentResult> _SixthStep(
             List<IDocumentModel<IDocument, IMongoDocument>> _docs,
            List<DocumentReference> refToMe,
           List<DocumentReference> partialPaymentRef,
            Quotation qtSqlDoc,
            InvoicingEntities context,
            IMongoDocument qtMongoDoc,
            bool isPartialQT,
            List<PartialReference> partialRefs,
            List<Data.BankAccount> bankAccountsForRec,
            List<Dallanix.Data.Bank> banks,
            List<long> bankAccountIds,
            List<long> pettyCashIds,
            List<long> chequeIds,
            List<long> creditCardIds,
            List<long> otherChannelIds,
            List<DocumentReference> docRefToMe,
            List<DocumentReference> docRefByMe,
            List<Data.BankAccount> bankAccounts,
            List<long> deletableDocumentSerails,
            List<DocumentReference> otherRefs,
            IList<ChartOfAccount> chartOfAccounts,
            List<SupplierInvoice> suplierInVoiceRefToMe,
            List<BatchTaxFiling> batchTaxFilingRefToMe,
            List<PettyCash> pettyCashes,
            List<Cheque> cheques,
            List<CreditCard> creditCards,
            List<OtherChannels> otherChannels) =>
            _docs.Where(l => l.Current.GetDocumentType() == _documentType && l.Current.IsMigrate)
            .Select(s => _ProjectToGridObject(s, docRefToMe, docRefByMe, banks, bankAccounts, deletableDocumentSerails, _currentProfile,
                otherRefs, partialRefs, qtMongoDoc,
                chartOfAccounts,
                suplierInVoiceRefToMe, batchTaxFilingRefToMe,
                pettyCashes, cheques, creditCards, otherChannels)).ToList();

        /// <summary>
        /// attach to each document the documents that refer to it
        /// </summary>
        private void _MigrateQuotationFromBilling(List<IDocumentModel<IDocument, IMongoDocument>> _docs, List<DocumentReference> refToMe, DocumentQuery _searchQuery)
        {
            // Only references whose ReferenceDocumentType is Quotation are used. Their distinct
            // DocumentIds are loaded in one call, so the loop below matches them in memory and
            // does not query once per document.
            List<long> refDocIds = refToMe.Where(w => w.ReferenceDocumentType == DocumentTypes.Quotation).Select(d => d.DocumentId).Distinct().ToList();
            List<DocumentModel<IDocument, TaxDocument>> refDocumentListModel = _documentDataHandler.GetDocumentListIdsModels(_currentProfile.Company.Id, refDocIds, _searchQuery).ToList();
            _docs.ForEach(doc =>
            {
                // Collects the ids of every reference entry that points at this document. Only ids
                // that are also in the preloaded quotation list lead to a match in the next step.
                List<long> refToMeByCurrentId = refToMe.Where(c => c.ReferenceId == doc.Current.Id).Select(s => s.DocumentId).ToList();
                List<Tuple<IDocument, IMongoDocument>> refDocuments = refDocumentListModel
                    .Where(c => refToMeByCurrentId.Contains(c.Current.Id))
                    .Select(s => new Tuple<IDocument, IMongoDocument>(s.Current, s.CurrentJson))
                    .ToList();
                // RefDocuments is set only when at least one referring document was found;
                // otherwise the document's existing value is left untouched.
                if (refDocuments.Count() > 0)
                {
                    doc.Current.RefDocuments = refDocuments;
                }
            });
        }

        /// <summary>
        /// references between the listed documents and the documents they refer to
        /// </summary>
        private void _refOthersDocuments(List<DocumentReference> docRefToMe, List<DocumentReference> partialPaymentRef, ref List<DocumentReference> docRefByMe)
        {
            var docIds = docRefToMe.Where(c => c.ReferenceDocumentType == DocumentTypes.BillingNote).Select(w => w.DocumentId).ToList();
            var details = docRefToMe.Where(w => (w.ReferenceDocumentType == DocumentTypes.Quotation && w.Type == DocumentReferenceTypes.MakesPayment) || (w.ReferenceDocumentType == DocumentTypes.Quotation && w.Type == DocumentReferenceTypes.PartialPayment)).ToList();
            // Overwrites the caller's docRefByMe through the ref parameter. It becomes null when
            // partialPaymentRef is null, and otherwise the partial-payment references joined with
            // the billing-note references from docRefToMe. Union drops duplicates only as far as
            // DocumentReference equality treats two entries as equal.
            docRefByMe = partialPaymentRef == null
                ? null
                : partialPaymentRef.Union(docRefToMe.Where(w => w.ReferenceDocumentType == DocumentTypes.BillingNote)).ToList();
            // With no partial-payment references the caller is left holding null.
            if (docRefByMe == null) return;
            var pp = docRefByMe.Where(w => w.ReferenceDocumentType == DocumentTypes.Quotation).Select(s => s.ReferenceId).Union(details.Select(h => h.DocumentId)).Distinct().ToList();
            docRefByMe.Where(dr => dr.ReferenceDocumentType == DocumentTypes.BillingNote).ToList().ForEach(dr => docIds.Remove(dr.ReferenceId));
            details.Where(dr => dr.ReferenceDocumentType == DocumentTypes.Quotation && dr.Type == DocumentReferenceTypes.MakesPayment).ToList().ForEach(dr => pp.Remove(dr.DocumentId));
            details.Where(dr => dr.ReferenceDocumentType == DocumentTypes.Quotation && dr.Type == DocumentReferenceTypes.PartialPayment).ToList().ForEach(dr => pp.Remove(dr.ReferenceId));
        }

        /// <summary>
        /// will adjust reference is partial document type
        /// </summary>
        private void _makePartialReference(List<IDocumentModel<IDocument, IMongoDocument>> _docs, List<DocumentReference> refToMe, List<DocumentReference> partialPaymentRef, InvoicingEntities context, ref Quotation qtSqlDoc,
            ref IMongoDocument qtMongoDoc, bool isPartialQT, List<PartialReference> partialRefs, IList<TJson> _mongoList,
            List<BillingNote> billingNotes, List<Invoice> invoices, List<CashInvoice> cashInvoices, List<Receipt> reciepts,
            List<Data.BankAccount> bankAccountsForRec, List<Dallanix.Data.Bank> banks)
        {
            // Each document first picks a list of references according to its type, then every
            // reference in that list is turned into PartialReference entries. Entries appended for
            // earlier documents already affect the exclusions used for later ones.
            foreach (var _doc in _docs)
            {
                var references = new List<DocumentReference>();
                DocumentTypes curTemplateType = _doc.Current.GetDocumentType();
                // For a quotation, the references are the partial-payment entries that point at
                // it.
                if (curTemplateType == DocumentTypes.Quotation)
                {
                    references = partialPaymentRef.Where(c => c.ReferenceId == _doc.Current.Id).ToList();
                }
                else if (_IsPartialFromQT(_doc, curTemplateType))
                {
                    // For a document paid from a quotation, its own entry gives the quotation id.
                    // The quotation row and its Mongo document are loaded, and the references
                    // become every entry pointing at that same quotation, including this
                    // document's own entry. qtSqlDoc and qtMongoDoc are ref parameters, so the
                    // caller ends up with the values from the last document that set them.
                    var qtDoc = partialPaymentRef.Where(c => c.DocumentId == _doc.Current.Id).FirstOrDefault();
                    if (qtDoc != null)
                    {
                        qtSqlDoc = context.Quotation.AsNoTracking().Where(q => q.Id == qtDoc.ReferenceId).FirstOrDefault();
                        if (qtSqlDoc != null)
                        {
                            // Constructing an ObjectId from the stored DocumentId throws if the
                            // string is not a valid ObjectId.
                            qtMongoDoc = _mongoHandler.FindDocument(new ObjectId(qtSqlDoc.DocumentId));
                            references = partialPaymentRef.Where(c => c.ReferenceId == qtDoc.ReferenceId).ToList();
                        }
                    }
                    // Deposit-payment entries that point at this document are added to its
                    // references, even when no quotation was found above.
                    List<DocumentReference> deleteRef = partialPaymentRef.Where(j =>
                        j.Type == DocumentReferenceTypes.DepositMakesPayment &&
                        j.ReferenceId == _doc.Current.Id).ToList();
                    if (deleteRef.Count() > 0)
                    {
                        references.AddRange(deleteRef);
                    }
                }
                else if (_IsPartialFromINV(curTemplateType))
                {
                    // The invoice case follows the quotation pattern. The invoice's Mongo document
                    // is also stored in qtMongoDoc.
                    var invDoc = partialPaymentRef.Where(c => c.DocumentId == _doc.Current.Id).FirstOrDefault();
                    if (invDoc != null)
                    {
                        var invSqlDoc = context.Invoice.AsNoTracking().Where(q => q.Id == invDoc.ReferenceId).FirstOrDefault();
                        if (invSqlDoc != null)
                        {
                            qtMongoDoc = _mongoHandler.FindDocument(new ObjectId(invSqlDoc.DocumentId));
                            references = partialPaymentRef.Where(c => c.ReferenceId == invDoc.ReferenceId).ToList();
                        }
                    }
                }
                else
                {
                    // For any other type, a partial quotation takes the entries pointing at this
                    // document.
                    if (isPartialQT)
                    {
                        references = partialPaymentRef.Where(c => c.ReferenceId == _doc.Current.Id).ToList();
                    }
                    else
                    {
                        // Otherwise the document's own outgoing entry gives the target. The
                        // references are the other entries to that same target whose source is not
                        // already in partialRefs. Example: entries 7→3, 8→3 and 9→3 with
                        // partialRefs holding document 9; for document 7 this gives only 8→3.
                        var refByMe = partialPaymentRef.Where(c => c.DocumentId == _doc.Current.Id).FirstOrDefault();
                        if (refByMe != null)
                        {
                            references = partialPaymentRef.Where(c => c.ReferenceId == refByMe.ReferenceId && !partialRefs.Select(p => p.DocumentId).Contains(c.DocumentId) && c.DocumentId != refByMe.DocumentId).ToList();
                        }
                    }
                }
                references.ForEach(@ref =>
                {
                    // Null entries in the list are skipped.
                    if (@ref != null)
                    {
                        if (@ref.DocumentType == DocumentTypes.BillingNote)
                        {
                            // Billing notes come from the preloaded list and must be neither
                            // deleted nor disapproved.
                            var f_refbn = billingNotes.Where(c => c.Id == @ref.DocumentId && !c.IsDelete && c.Status != BillingNoteStatus.Disapproved).FirstOrDefault();
                            // For a converted billing note, the documents it refers to are looked
                            // up. When there is exactly one and it is an invoice, that invoice is
                            // loaded (if not deleted) and added first, with the reference that led
                            // to it. The billing note is then looked up again without the
                            // disapproved check, so a converted note is added even when
                            // disapproved.
                            if (@ref.Type == DocumentReferenceTypes.ConvertFrom)
                            {
                                var _bn = new BillingNote()
                                {
                                    Id = @ref.DocumentId
                                };
                                var _queryRef = this._documentReferenceService.GetReferringByMe(_bn);
                                // Zero or several referred documents mean no extra entry is added.
                                if (_queryRef != null && _queryRef.Count() == 1)
                                {
                                    var _depositRef = _queryRef[0];
                                    if (_depositRef.DocumentType == DocumentTypes.Invoice)
                                    {
                                        var _iv = context.Invoice.AsNoTracking().Where(c => c.Id == _depositRef.DocumentId && !c.IsDelete).FirstOrDefault();
                                        if (_iv != null)
                                        {
                                            partialRefs.Add(_createObjectPartial(_iv, _mongoList, _depositRef, bankAccountsForRec, banks));
                                        }
                                    }
                                }
                                f_refbn = billingNotes.Where(c => c.Id == @ref.DocumentId && !c.IsDelete).FirstOrDefault();
                            }
                            if (f_refbn != null)
                            {
                                partialRefs.Add(_createObjectPartial(f_refbn, _mongoList, @ref, bankAccountsForRec, banks));
                            }
                        }
                        else if (@ref.DocumentType == DocumentTypes.Invoice)
                        {
                            // Invoices follow the same steps as billing notes. The referring
                            // lookup is made with a Quotation stub that carries the invoice's id,
                            // and an extra entry is added only when the single result is an
                            // Invoice.
                            var f_refiv = invoices.Where(c => c.Id == @ref.DocumentId && !c.IsDelete && c.Status != InvoiceStatus.Disapproved).FirstOrDefault();
                            if (@ref.Type == DocumentReferenceTypes.ConvertFrom)
                            {
                                var _quotation = new Quotation()
                                {
                                    Id = @ref.DocumentId
                                };
                                var _queryRef = this._documentReferenceService.GetReferringByMe(_quotation);
                                if (_queryRef != null && _queryRef.Count() == 1)
                                {
                                    var _depositRef = _queryRef[0];
                                    if (_depositRef.DocumentType == DocumentTypes.Invoice)
                                    {
                                        var _iv = context.Invoice.AsNoTracking().Where(c => c.Id == _depositRef.DocumentId && !c.IsDelete).FirstOrDefault();
                                        if (_iv != null)
                                        {
                                            partialRefs.Add(_createObjectPartial(_iv, _mongoList, _depositRef, bankAccountsForRec, banks));
                                        }
                                    }
                                }
                                f_refiv = invoices.Where(c => c.Id == @ref.DocumentId && !c.IsDelete).FirstOrDefault();
                            }
                            if (f_refiv != null)
                            {
                                partialRefs.Add(_createObjectPartial(f_refiv, _mongoList, @ref, bankAccountsForRec, banks));
                            }
                        }
                        else if (@ref.DocumentType == DocumentTypes.CashInvoice)
                        {
                            // Cash invoices follow the same steps, except that the single result
                            // must be a CashInvoice and it is loaded from the cash-invoice set.
                            var f_refiv = cashInvoices.Where(c => c.Id == @ref.DocumentId && !c.IsDelete && c.Status != CashInvoiceStatus.Disapproved).FirstOrDefault();
                            if (@ref.Type == DocumentReferenceTypes.ConvertFrom)
                            {
                                var _quotation = new Quotation()
                                {
                                    Id = @ref.DocumentId
                                };
                                var _queryRef = this._documentReferenceService.GetReferringByMe(_quotation);
                                if (_queryRef != null && _queryRef.Count() == 1)
                                {
                                    var _depositRef = _queryRef[0];
                                    if (_depositRef.DocumentType == DocumentTypes.CashInvoice)
                                    {
                                        var _iv = context.CashInvoice.AsNoTracking().Where(c => c.Id == _depositRef.DocumentId && !c.IsDelete).FirstOrDefault();
                                        if (_iv != null)
                                        {
                                            partialRefs.Add(_createObjectPartial(_iv, _mongoList, _depositRef, bankAccountsForRec, banks));
                                        }
                                    }
                                }
                                f_refiv = cashInvoices.Where(c => c.Id == @ref.DocumentId && !c.IsDelete).FirstOrDefault();
                            }
                            if (f_refiv != null)
                            {
                                partialRefs.Add(_createObjectPartial(f_refiv, _mongoList, @ref, bankAccountsForRec, banks));
                            }
                        }
                        else if (@ref.DocumentType == DocumentTypes.Receipt)
                        {
                            // Receipts have no converted-document step: a receipt is added only if
                            // it is neither deleted nor disapproved.
                            var f_refiv = reciepts.Where(c => c.Id == @ref.DocumentId && !c.IsDelete && c.Status != ReceiptStatus.Disapproved).FirstOrDefault();
                            if (f_refiv != null)
                            {
                                partialRefs.Add(_createObjectPartial(f_refiv, _mongoList, @ref, bankAccountsForRec, banks));
                            }
                        }
                    }
                });
            }
        }
    }
}

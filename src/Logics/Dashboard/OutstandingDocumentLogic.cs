/*
 * Builds the dashboard's two lists of outstanding documents for the current company, limited to a
 * date range taken from the query. One list covers amounts to collect: billing notes, invoices,
 * receipts, cash invoices, and credit and debit notes. The other covers amounts to pay: expenses,
 * purchases and payrolls. Each public method filters and orders each document type in the database
 * and takes at most MAX_LIMIT_DOC + 1 of each, so it can tell whether more exist; it then adjusts
 * values in memory using document references. Both methods pass their lists to
 * _toDocumentListResultModel, which totals them, attaches the matching MongoDB documents, sorts
 * the merged list and converts it to grid records. Each public method finally trims the list to
 * MAX_LIMIT_DOC and sets IsShowLoadMore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dallanix.Logic.Interfaces;
using Core.Helpers;
using Dallanix.Logic.Models;
using Dallanix.Data.Extensions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Data.Mongo;
using Dallanix.Data.Models;
using MongoDB.Bson;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Interfaces.MongoDocument;
using System.Threading;

namespace Dallanix.Logic.Logics.Dashboard
{
    /// <summary>
    /// The handlers, _currentProfile, _documentReferenceService and _mongoHandler used below are
    /// not declared in this class, so they come from BaseDashboardLogic.
    /// </summary>
    public class OutstandingDocumentLogic : Dallanix.Logic.Logics.Charts.BaseDashboardLogic, IOutstandingDocumentLogic
    {

        /// <summary>
        /// The payroll handler is kept here and not passed to the base constructor; only
        /// GetOutstandingPaymentsAsync reads it.
        /// </summary>
        protected IDataHandler<Payroll> _payrollHandler;

        /// <summary>
        /// Caps each per-type list and also the final list. Queries take one more than this, so a
        /// count of 301 shows at least one record was left out, and the load-more flag is raised.
        /// </summary>
        private int MAX_LIMIT_DOC = 300;
        /// <summary>
        /// Forwards every handler except the payroll handler to the base class.
        /// </summary>
        public OutstandingDocumentLogic(ICurrentProfile currentProfile
            , IDataHandler<DocumentReference> documentReferenceHandler
            , IDataHandler<Quotation> quotationHandler
            , IDataHandler<BillingNote> billingNoteHandler
            , IDataHandler<Invoice> invoiceHandler
            , IDataHandler<Receipt> receiptHandler
            , IDataHandler<CashInvoice> cashInvoiceHandler
            , IDataHandler<PurchaseOrder> purchaseOrderHandler
            , IDataHandler<Purchase> purchaseHandler
            , IDataHandler<CreditNote> creditNoteHandler
            , IDataHandler<DebitNote> debitNoteHandler
            , IDataHandler<WithholdingTax> withholdingTaxHandler
            , IDataHandler<ExpenseList> expenseHandler
            , IDataHandler<PayrollDetail> payrollDetailHandler
            , IDocumentReferenceService documentReferenceService
            , IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler
            , IDataHandler<Payroll> payrollHandler

            ) : base(currentProfile, documentReferenceHandler, quotationHandler, billingNoteHandler, invoiceHandler, receiptHandler, cashInvoiceHandler, purchaseOrderHandler, purchaseHandler, creditNoteHandler, debitNoteHandler, withholdingTaxHandler, expenseHandler, payrollDetailHandler, documentReferenceService, mongoHandler
                )
        {
            this._payrollHandler = payrollHandler;
        }


        /// <summary>
        /// Returns the outstanding receivable documents whose PublishedOn lies in the query's date
        /// range, inclusive at both ends. Billing notes linked to listed invoices are hidden.
        /// Outstanding-status invoices are reduced by their partial receipts. Credit notes count
        /// negatively, so TotalValue is a net amount.
        /// </summary>
        public async Task<IDocumentListResult> GetOutstandingInvoicesAsync(Core.Helpers.SimpleQuery query, System.Threading.CancellationToken ct)
        {
            var (startingDate, endingDate) = query.ToDateRange();
            // Each status list is used with Contains inside a query expression, so a document is
            // kept only if its status is listed here.
            var includeBillingNoteStatus = new List<BillingNoteStatus>
            {
                BillingNoteStatus.Approved,
                BillingNoteStatus.InProgress
            };

            // Receipt and Outstanding invoices are fetched too but handled apart below.
            // Receipt-status ones only serve to hide billing notes. Outstanding ones get their
            // value reduced.
            var includeInvoiceStatus = new List<InvoiceStatus>
            {
                InvoiceStatus.Approved,
                InvoiceStatus.InProgress,
                InvoiceStatus.PartialReceipt,
                InvoiceStatus.Receipt,
                InvoiceStatus.Outstanding
            };

            var includeCreditNoteStatus = new List<CreditNoteStatus>{
                CreditNoteStatus.Approved
                , CreditNoteStatus.Outstanding
            };

            var includeDebitNoteStatus= new List<DebitNoteStatus>
            {
                DebitNoteStatus.Approved,
                DebitNoteStatus.Outstanding
            };

            // Receipts and cash invoices are kept only in Savedraft status.
            var includeReceiptStatus = new List<ReceiptStatus>
            {
                ReceiptStatus.Savedraft,
            };

            var includeCashInvoiceStatus = new List<CashInvoiceStatus>
            {
                CashInvoiceStatus.Savedraft,
            };

            // All conditions share one shape: same company as the profile, not deleted, listed
            // status, and PublishedOn within the range. Billing notes also exclude batch
            // documents.
            Expression<Func<BillingNote, bool>> billingNoteCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeBillingNoteStatus.Contains(c.Status)
                                                    && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate) 
                                                    && !c.IsBatchDocument;
            Expression<Func<Invoice, bool>> invoiceCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeInvoiceStatus.Contains(c.Status)
                                                    && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate);

            Expression<Func<CreditNote, bool>> creditNoteCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeCreditNoteStatus.Contains(c.Status)
                                                    && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate);

            Expression<Func<DebitNote, bool>> debitNoteCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeDebitNoteStatus.Contains(c.Status)
                                                    && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate);

            // Left unassigned here and set twice below: once for the partial receipts of
            // Outstanding invoices and once for the Savedraft receipts.
            Expression<Func<Receipt, bool>> receiptCondition;

            Expression<Func<CashInvoice, bool>> cashInvoiceCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeCashInvoiceStatus.Contains(c.Status)
                                        && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate);

            bool isShowLoadMore = false;

            // Ordering by the year, month and day of DueDate compares due dates without their time
            // of day. A document with no due date gets 0 for each part, so it comes first. Ties go
            // to the higher DocumentSerial, then the higher DocumentSerialNoPrefix. Take below
            // follows this order, so the kept records are the earliest due.
            var billingNotes = _billingNoteHandler.GetQuery(billingNoteCondition)
                                                    .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                    .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);

            var invoices = _invoiceHandler.GetQuery(invoiceCondition)
                                                    .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                    .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);


            var creditNotes = _creditNoteHandler.GetQuery(creditNoteCondition)
                                                    .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                    .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);

            var debitNotes = _debitNoteHandler.GetQuery(debitNoteCondition)
                                                    .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                    .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);



            //---Because IqQueryable can't Empty object and can't casting to IDocument
            IQueryable<IDocument> cashInvoices = new List<IDocument>().AsQueryable();
            var company = _currentProfile.Company;
            // Cash invoices are queried only when the company uses them. Otherwise cashInvoices
            // stays the empty list and adds nothing to totals or results.
            if (company.CompanyPreferences.UseCashInvoice)
                cashInvoices = _cashInvoiceHandler.GetQuery(cashInvoiceCondition).OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                     .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                     .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                     .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);

            // Take runs in the database. AsEnumerable makes the cast to IDocument happen on the
            // loaded entities rather than in the query.
            var billingNotesList = billingNotes
                    .Take(MAX_LIMIT_DOC + 1)
                    .AsEnumerable()
                    .Select(s => (IDocument)s)
                    .ToList();


            // Invoices stay typed as Invoice so their Status can be compared with InvoiceStatus
            // values below. They become IDocument only when copied into invoicesList2.
            var invoiceList = invoices.Take(MAX_LIMIT_DOC + 1).ToList();


            var creditNotesList = creditNotes
                .Take(MAX_LIMIT_DOC + 1)
                .AsEnumerable()
                .Select(s => (IDocument)s)
                .ToList();

            var debitNotesList = debitNotes
                .Take(MAX_LIMIT_DOC + 1)
                .AsEnumerable()
                .Select(s => (IDocument)s)
                .ToList();


            var cashInvoicesList = cashInvoices.
                Take(MAX_LIMIT_DOC + 1)
                .AsEnumerable()
                .Select(s => (IDocument)s)
                .ToList();




            // The flag is raised on per-type counts taken before any filtering. For example, 301
            // billing notes still show load more even if 50 are removed by invoice references.
            if (billingNotesList.Count() > MAX_LIMIT_DOC
                || invoiceList.Count() > MAX_LIMIT_DOC
                || creditNotesList.Count() > MAX_LIMIT_DOC
                || debitNotesList.Count() > MAX_LIMIT_DOC
                || cashInvoicesList.Count() > MAX_LIMIT_DOC
                )
            {
                isShowLoadMore = true;
            }
            // Negating credit note values makes them subtract in TotalValue and in the Total
            // written onto each MongoDB document. For example, an invoice of 1000 and a credit
            // note of 200 give a TotalValue of 800.
            creditNotesList.ForEach(a =>
            {
                a.Value = a.Value * -1;
            });

            // invoiceListApproved holds the invoices in Receipt status, and invoiceListPartial
            // holds those in Outstanding status.
            var invoiceListApproved = invoiceList.Where(c => c.Status == InvoiceStatus.Receipt).ToList();
            var invoiceListPartial = invoiceList.Where(c => c.Status == InvoiceStatus.Outstanding).ToList();
            // Receipt-status invoices leave the displayed list here, but their ids are still used
            // below to hide billing notes.
            invoiceList = invoiceList.Where(c => c.Status != InvoiceStatus.Receipt).ToList();


            var invoiceListIds = invoiceList.Select(c => c.Id).ToList();
            var invoiceListApprovedIds = invoiceListApproved.Select(c => c.Id).ToList();
            var invoiceListPartialIds = invoiceListPartial.Select(c => c.Id).ToList();


            // Stops before the reference lookups and receipt queries if the caller has cancelled.
            ct.ThrowIfCancellationRequested();


            // Looks up CopyFrom references from billing notes to invoices, covering both the
            // remaining and the Receipt-status invoices. Any billing note whose Id comes back as a
            // DocumentId is removed, so it is not listed alongside a linked invoice.
            var billingNoteRef = _documentReferenceService.GetRefDocsForDashboard(
                     invoiceListIds.Union(invoiceListApprovedIds).ToList(),
                      Dallanix.Data.DocumentTypes.BillingNote,
                      new List<DocumentTypes> { DocumentTypes.Invoice },
                    new List<DocumentReferenceTypes> { DocumentReferenceTypes.CopyFrom }
                  ).ToList();

            if (billingNoteRef.Count() > 0)
            {
                var blIds = billingNoteRef.Select(c => c.DocumentId);
                billingNotesList = billingNotesList.Where(c => !blIds.Contains(c.Id)).ToList();
            }

            // Only Outstanding-status invoices are reduced, and the lookup is skipped when there
            // are none.
            if (invoiceListPartialIds.Count() > 0)
            {
                // Fetches the receipts linked to these invoices through PartialReceipt references.
                // The code below treats ReferenceId as the invoice and DocumentId as the receipt.
                var recInvoiceRef = _documentReferenceService.GetRefDocsForDashboard(
                             invoiceListPartialIds,
                              Dallanix.Data.DocumentTypes.Receipt,
                              new List<DocumentTypes> { DocumentTypes.Invoice },
                            new List<DocumentReferenceTypes> { DocumentReferenceTypes.PartialReceipt }
                          );

                var recRefIds = recInvoiceRef.Select(r => r.DocumentId).ToList();
                // Partial receipts are loaded by id only, with no status or date test. A receipt
                // published outside the range therefore still reduces its invoice.
                receiptCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                && !c.IsDelete
                                                && recRefIds.Contains(c.Id);
                var recPartail = _receiptHandler.FindList(receiptCondition)
                    .Select(s => (IDocument)s)
                    .ToList();

                // These invoices are the same objects held in invoiceList, so the reduced Value
                // also shows in invoicesList2 and the totals. For example, an invoice of 1000 with
                // partial receipts of 300 and 200 is listed at 500.
                invoiceListPartial.ForEach(i =>
                {
                    var recIds = recInvoiceRef.Where(n => n.ReferenceId == i.Id).Select(c => c.DocumentId).ToList();

                    i.Value = i.Value - recPartail.Where(e => recIds.Contains(e.Id)).Sum(s => s.Value);

                });
            }

            // PartialReceipt-status invoices are not listed themselves; their ids only serve to
            // find receipts. invoicesList2 keeps the Approved, InProgress and Outstanding ones.
            var invoicesListIds = invoiceList.Where(c => c.Status == InvoiceStatus.PartialReceipt).Select(s => s.Id).ToList();
            var invoicesList2 = invoiceList.Where(c => c.Status != InvoiceStatus.PartialReceipt).Select(s => (IDocument)s).ToList();

            // Stays empty when the company does not use partial receipts. In that case,
            // PartialReceipt-status invoices add nothing at all.
            var invoicesListPartial = new List<IDocument>();
            if (company.CompanyPreferences.UsePartialReceipt)
            {
                var receiptInvoiceRef = _documentReferenceService.GetRefDocsForDashboard(
                                                                    invoicesListIds,
                                                                    Dallanix.Data.DocumentTypes.Receipt,
                                                                     new List<DocumentTypes> { DocumentTypes.Invoice },
                                                                 new List<DocumentReferenceTypes> { DocumentReferenceTypes.CopyFrom }
                                                               );

                var receiptInvoiceRefIds = receiptInvoiceRef.Select(s => s.DocumentId).ToList();

                // The status test applies to every receipt. Because && binds tighter than ||, a
                // Savedraft receipt qualifies if it lies in the date range, or if it has a
                // CopyFrom reference to one of the PartialReceipt-status invoices.
                receiptCondition = c => c.CompanyId == _currentProfile.Company.Id
                                        && !c.IsDelete
                                        && includeReceiptStatus.Contains(c.Status)
                                        && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate || receiptInvoiceRefIds.Contains(c.Id));

                invoicesListPartial = _receiptHandler.FindList(receiptCondition)
                        .Select(s => (IDocument)s)
                        .ToList();
            }
            // For a profile with CompanyMigrations, the receipts are narrowed to those returned by
            // the CopyFrom lookup or marked as batch documents. The cast to Receipt holds because
            // every element here was loaded through _receiptHandler.
            if ((_currentProfile.CompanyMigrations != null) && (invoicesListPartial.Count() > 0))
            {


                long[] invoicesIds = invoicesListPartial.Select(s => s.Id).ToArray();

                // Only the DocumentId of each returned reference is kept, to be compared with
                // receipt ids.
                var srefDocument = _documentReferenceService
                                .GetDocsForDashboard(
                                        invoicesIds,
                                        DocumentTypes.Receipt,
                                        null,
                                        new[] { DocumentReferenceTypes.CopyFrom }
                                ).Select(s => s.DocumentId).ToList();



                invoicesListPartial = invoicesListPartial.Where(c => srefDocument.Contains(c.Id) || ((Receipt)c).IsBatchDocument).ToList();


            }


            // The array order only sets the concatenation order, because the helper re-sorts the
            // merged list. LINQ ordering is stable, so full ties keep this order. No payrolls are
            // passed on this path.
            var documentList = await _toDocumentListResultModel(ct
                                                                , null
                                                                , new List<IDocument>[] {
                                                             billingNotesList,
                                                             invoicesList2,
                                                             invoicesListPartial,
                                                             cashInvoicesList,
                                                              creditNotesList,
                                                              debitNotesList,
                                                          }
                                                            );
            // Total and TotalValue were computed before this cut, so they can cover more documents
            // than the trimmed List shows.
            if (documentList.List.Count() > MAX_LIMIT_DOC)
            {
                isShowLoadMore = true;
                documentList.List = documentList.List.Take(MAX_LIMIT_DOC).ToList();
            }
            documentList.IsShowLoadMore = isShowLoadMore;
            return documentList;
        }


        /// <summary>
        /// Returns the outstanding payable documents. These are expenses by ExpenseDate and
        /// purchases by PublishedOn, both in Approved or PartialPaid status. Payrolls by EndDate
        /// are added when the user may view payroll. Every range test is inclusive at both ends.
        /// </summary>
        public async Task<IDocumentListResult> GetOutstandingPaymentsAsync(Core.Helpers.SimpleQuery query, CancellationToken ct)
        {
            var (startingDate, endingDate) = query.ToDateRange();

            var includeExpenseStatus = new List<ExpenseStatus>
            {
                ExpenseStatus.Approved,
                ExpenseStatus.PartialPaid
            };

            Expression<Func<ExpenseList, bool>> expenseCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includeExpenseStatus.Contains(c.Status)
                                                    && (c.ExpenseDate >= startingDate && c.ExpenseDate <= endingDate);

            var includePurchaseStatus = new List<PurchaseStatus>{
                PurchaseStatus.Approved,
                PurchaseStatus.PartialPaid
            };
            Expression<Func<Purchase, bool>> purchaseCondition = c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && includePurchaseStatus.Contains(c.Status)
                                                    && (c.PublishedOn >= startingDate && c.PublishedOn <= endingDate);

            bool isShowLoadMore = false;
            var expenses = _expenseHandler.GetQuery(expenseCondition)
                                                     .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                                                     .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                                                     .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                                                     .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);


            var purchases = _purchaseHandler.GetQuery(purchaseCondition)
                    .OrderBy(o => o.DueDate.HasValue ? o.DueDate.Value.Year : 0)
                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Month : 0)
                    .ThenBy(o => o.DueDate.HasValue ? o.DueDate.Value.Day : 0)
                    .ThenByDescending(o => o.DocumentSerial)
                                                    .ThenByDescending(o => o.DocumentSerialNoPrefix);

            // These are the payroll statuses to exclude: the query below keeps only payrolls whose
            // Status is not in this list.
            var payrollStatusList = new List<PayrollStatus>{
                PayrollStatus.Export ,
                PayrollStatus.Exporting ,
                PayrollStatus.Approved ,
                PayrollStatus.InProcess ,
                PayrollStatus.NotAllApproved ,
                PayrollStatus.NotAllInProcess
            };

            // Stays empty unless the profile has the payroll view permission, so without it no
            // payroll is listed or totalled.
            IQueryable<Payroll> payrollSO = new List<Payroll>().AsQueryable();
            if (_currentProfile.HasPermission(ModulePermissionPayroll.View))
            {
                // PayrollDetail is loaded with each payroll because the helper computes NetTotal
                // from the details. The helper does not re-sort payrolls, so this EndDate,
                // StartDate, DatePayment order is their display order.
                payrollSO =
                        _payrollHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id
                                                && !c.IsDelete
                                                && !c.IsMigrate
                                                && (c.EndDate >= startingDate && c.EndDate <= endingDate)
                                                && !payrollStatusList.Contains(c.Status)
                                                 , s => s.PayrollDetail
                                           )
                                       .OrderBy(c => c.EndDate)
                                       .ThenBy(c => c.StartDate)
                                       .ThenBy(c => c.DatePayment);
            }

            var expnseOutStandingList = expenses
                                        .Take(MAX_LIMIT_DOC + 1)
                                        .AsEnumerable()
                                        .Select(s => (IDocument)s)
                                        .ToList();

            var purchaseOutStandingList = purchases
                                        .Take(MAX_LIMIT_DOC + 1)
                                        .AsEnumerable()
                                        .Select(s => (IDocument)s)
                                        .ToList();
            // Payrolls stay typed as Payroll because the helper handles them apart from the
            // IDocument lists.
            var payrollOutStandingList = payrollSO
                                        .Take(MAX_LIMIT_DOC + 1)
                                        .AsEnumerable()
                                        .ToList();



            if (expnseOutStandingList.Count() > MAX_LIMIT_DOC
                || purchaseOutStandingList.Count() > MAX_LIMIT_DOC
                || payrollOutStandingList.Count() > MAX_LIMIT_DOC
                )
            {
                isShowLoadMore = true;
            }
            // Payrolls go in as their own argument, while expenses and purchases are merged,
            // totalled and sorted as documents.
            var documentList = await _toDocumentListResultModel(ct, payrollOutStandingList, documentLists: new List<IDocument>[] {
                                                             expnseOutStandingList
                                                            ,purchaseOutStandingList
                                                        }
                                                            );

            // Payroll records sit at the front of the merged list, so when the cut applies they
            // are kept and the last documents are dropped.
            if (documentList.List.Count() > MAX_LIMIT_DOC)
            {
                isShowLoadMore = true;
                documentList.List = documentList.List.Take(MAX_LIMIT_DOC).ToList();
            }
            documentList.IsShowLoadMore = isShowLoadMore;
            return documentList;
        }


        /// <summary>
        /// Merges the lists, works out Total and TotalValue, pairs each document with its MongoDB
        /// document, and returns sorted grid records with payroll records in front. The work runs
        /// through Task.Run and checks ct between stages, so a cancellation surfaces as
        /// OperationCanceledException from the awaited task. Total counts only documents; payrolls
        /// add only to TotalValue.
        /// </summary>
        protected async Task<IDocumentListResult> _toDocumentListResultModel(CancellationToken ct, List<Payroll> payrolls, params List<IDocument>[] documentLists)
        {

            return await Task.Run(() =>
            {
                var total = 0;
                decimal totalValue = default(decimal);
                IEnumerable<IDocument> documents = null;
                foreach (var documentList in documentLists)
                {
                    total += documentList.Count();
                    // Each value is rounded to two places, with halves away from zero, before
                    // summing. So 10.005 counts as 10.01, and -10.005 as -10.01.
                    totalValue += documentList.Sum(s => Math.Round(s.Value, 2, MidpointRounding.AwayFromZero));
                    // The first list is used as is. Later ones are appended with Concat and
                    // materialised, so documents ends as one list in argument order.
                    if (documents == null)
                    {
                        documents = documentList;
                    }
                    else
                    {
                        documents = documents.Cast<IDocument>()
                            .Concat(documentList.Cast<IDocument>()).ToList();
                    }
                }
                ct.ThrowIfCancellationRequested();

                if (payrolls != null && payrolls.Count() > 0)
                {
                    // Payroll details in these statuses, or marked deleted, are left out of
                    // NetTotal.
                    var payrollDetailStatusList = new List<PayrollDetailStatus>{
                PayrollDetailStatus.Export ,
                PayrollDetailStatus.Exporting ,
                PayrollDetailStatus.Approved ,
                PayrollDetailStatus.InProcess ,
                PayrollDetailStatus.NotAllApproved ,
                PayrollDetailStatus.NotAllInProcess
            };
                    payrolls.ForEach(document =>
                    {
                        // Overwrites NetTotal on each Payroll object with the sum of its details,
                        // each rounded to two places. A detail without Amount counts as 0. For
                        // example, details of 100.005 and 50 give 150.01.
                        document.NetTotal = document.PayrollDetail
                        .Where(c => !payrollDetailStatusList.Contains(c.Status) && !c.IsDelete)
                        .Sum(c => Math.Round((c.Amount.HasValue ? c.Amount.Value : 0.0M), 2, MidpointRounding.AwayFromZero));
                    });
                    totalValue += payrolls.Sum(s => Math.Round(s.NetTotal, 2, MidpointRounding.AwayFromZero));
                }
                // Each document is wrapped with Current set; CurrentJson is filled in below only
                // when a MongoDB document matches.
                var listModels = documents.Select(document => new Data.Models.DocumentModels.DocumentModel<IDocument, Data.Mongo.IMongoDocument>
                {
                    Current = document
                }).ToList();

                // Every DocumentId must parse as a 24-digit hexadecimal ObjectId. All ids are then
                // fetched from MongoDB in one call.
                var jsons = listModels.Select(d => new ObjectId(d.Current.DocumentId)).ToList();


                var _mongoList = _mongoHandler.FindDocuments(jsons);
                if (_mongoList != null)
                {
                    listModels.ForEach(doc =>
                    {
                        ct.ThrowIfCancellationRequested();
                        // Compares the MongoDB document's Id as a string with DocumentId and takes
                        // the first match. A document with no match keeps CurrentJson unset. The
                        // match's Total is set to the document's Value, so it carries the credit
                        // note negation and the partial receipt deduction.
                        var docJson = _mongoList.Where(m => ((Data.Models.Mongo.BaseMongoDocument)m).Id.ToString() == doc.Current.DocumentId).FirstOrDefault();
                        if (docJson != null)
                        {
                            ((Data.Models.Mongo.BaseMongoDocument)docJson).Total = doc.Current.Value;
                            doc.CurrentJson = docJson;
                        }
                    });
                }

                // Ranks document types for ties on due date. Every type in the merged lists must
                // be a key here, because the indexer throws KeyNotFoundException for any other.
                var enumOrder = new Dictionary<DocumentTypes, int>
                {
                    {DocumentTypes.BillingNote,   1},
                    {DocumentTypes.Invoice,     2},
                    {DocumentTypes.PurchaseOrder, 3},
                    {DocumentTypes.Purchase,       4},
                    {DocumentTypes.Receipt, 5},
                    {DocumentTypes.ExpenseList,    6},
                    {DocumentTypes.CreditNote,      7},
                    {DocumentTypes.DebitNote,8 },
                    {DocumentTypes.CashInvoice,   9},
                };

                // A missing due date gives null for each part, and null sorts before any number,
                // so undated documents come first, as in the database queries. Within one due
                // date, types follow enumOrder, then the higher DocumentSerial comes first. For
                // example, a billing note and an invoice due the same day list the billing note
                // first.
                listModels = listModels
                    .OrderBy(o => o.Current.DueDate.HasValue ? o.Current.DueDate.Value.Year : (int?)null)
                    .ThenBy(o => o.Current.DueDate.HasValue ? o.Current.DueDate.Value.Month : (int?)null)
                    .ThenBy(o => o.Current.DueDate.HasValue ? o.Current.DueDate.Value.Day : (int?)null)
                    .ThenBy(o => enumOrder[o.Current.GetDocumentType()])
                    .ThenByDescending(o => o.Current.DocumentSerial)
                    .ThenByDescending(o => o.Current.DocumentSerialNoPrefix)
                    .ToList();

                ct.ThrowIfCancellationRequested();
                // Every lookup list handed to ToGridRecord below is empty, and refs fills three
                // parameters.
                var banks = new List<Bank>();
                var emptyBankAccounts = new List<BankAccount>();

                var deletableIds = new List<long>();
                var refs = new List<DocumentReference>();
                var resultModel = new DocumentListResult();
                var emptyPartailReference = new List<PartialReference>();
                // Only one page is produced, so CurrentPage is always 1.
                resultModel.CurrentPage = 1;
                resultModel.Total = total;
                resultModel.TotalValue = totalValue;
                resultModel.List = listModels.Select(s => s.ToGridRecord(refs
                                                            , refs
                                                            , banks
                                                            , emptyBankAccounts
                                                            , deletableIds
                                                            , _currentProfile
                                                            , refs
                                                            , emptyPartailReference
                                                            )).ToList();
                if (payrolls != null && payrolls.Count() > 0)
                {
                    // Union puts the payroll records before the document records, and it also
                    // drops duplicates according to the record type's equality.
                    var convert = payrolls.Select(s => s.ToGridRecord()).ToList();
                    resultModel.List = convert.Union(resultModel.List).ToList();
                }

                return resultModel;
            });
        }




    }

}

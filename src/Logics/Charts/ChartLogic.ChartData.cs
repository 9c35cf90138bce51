/*
 * Builds month-by-month totals for a company over a period. GetChartData loads each document type
 * once through _getChartDocuments, which applies the same company, not-deleted and
 * published-in-window filter. It then gathers the receipts that reference invoices, credit notes
 * and debit notes, so collected amounts can be worked out. It creates one empty row per month
 * before any figure is written, and _fillMonthly copies each monthly series into the row with the
 * matching year and month. The migration adjustment runs only after every series is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Logics.Charts
{
    public partial class ChartLogic : BaseDashboardLogic, IChartLogic
    {
        /// <summary>
        /// One row per month of the period of filterChart, oldest first, with the monthly totals and
        /// collected amounts of every document type. The VAT columns are filled only when isVat is
        /// true. For a migrated company the collected invoice amount is taken from the voided
        /// invoices' receipts.
        /// </summary>
        public List<DocumentTotalMonthlyModel> GetChartData(FilterChart filterChart, bool isVat)
        {
            // GetPeriod yields the start and end of the requested period as the tuple's first and
            // second items.
            var period = GetPeriod(filterChart);
            var start = period.Item1.Date;
            // End is exclusive: it is midnight one day past the period's last date, so documents
            // published at any time on that last day still fall before it.
            var end = period.Item2.Date.AddDays(1);
            var companyId = _currentProfile.Company.Id;

            var billingNotes = _getChartDocuments(_billingNoteHandler, start, end);
            var invoices = _getChartDocuments(_invoiceHandler, start, end);
            var receipts = _getChartDocuments(_receiptHandler, start, end);
            var cashInvoices = _getChartDocuments(_cashInvoiceHandler, start, end);
            var purchaseOrders = _getChartDocuments(_purchaseOrderHandler, start, end);
            var purchases = _getChartDocuments(_purchaseHandler, start, end);
            var creditNotes = _getChartDocuments(_creditNoteHandler, start, end);
            var debitNotes = _getChartDocuments(_debitNoteHandler, start, end);
            var withholdingTaxes = _getChartDocuments(_withholdingTaxHandler, start, end);
            var expenses = _getChartDocuments(_expenseHandler, start, end);
            // Payroll details are dated by their payroll's EndDate rather than a published date,
            // and both the detail and its payroll must be undeleted.
            var payrollDetails = _payrollDetailHandler.FindList(c => c.Payroll.CompanyId == companyId && !c.IsDelete && !c.Payroll.IsDelete
                                                                     && c.Payroll.EndDate >= start && c.Payroll.EndDate < end, c => c.Payroll).ToList();

            var invoiceIds = invoices.Select(s => s.Id).ToList();
            var creditNoteIds = creditNotes.Select(s => s.Id).ToList();
            var debitNoteIds = debitNotes.Select(s => s.Id).ToList();
            var receiptInvoiceRef = _getReceiptReferences(DocumentTypes.Invoice, invoiceIds);
            var receiptCreditNoteRef = _getReceiptReferences(DocumentTypes.CreditNote, creditNoteIds);
            var receiptDebitNoteRef = _getReceiptReferences(DocumentTypes.DebitNote, debitNoteIds);
            // Distinct is needed because one receipt may appear in several references, and its id
            // would otherwise be listed once per reference.
            var receiptIds = receiptInvoiceRef.Concat(receiptCreditNoteRef).Concat(receiptDebitNoteRef).Select(s => s.DocumentId).Distinct().ToList();
            // These receipts are matched by company and id only, with no date window, so a receipt
            // published outside the period still counts toward documents published inside it.
            var referencedReceipts = _receiptHandler.FindList(c => c.CompanyId == companyId && receiptIds.Contains(c.Id)).ToList();

            var model = new List<DocumentTotalMonthlyModel>();
            // Rows start on the first day of the start month and stop before end. For a period
            // from the middle of one month to the last day of the second month after it, end is
            // the first day of the third month after it, which fails the test, so three rows are
            // made.
            for (var month = new DateTime(start.Year, start.Month, 1); month < end; month = month.AddMonths(1))
            {
                model.Add(new DocumentTotalMonthlyModel(month.Year, month.Month));
            }

            // Each series writes only into the months it contains, so a month with no documents
            // keeps the row's defaults; VAT columns are assigned only when isVat is true.
            _fillMonthly(model, GetTotalBillingNoteMonthly(billingNotes), (row, item) => { row.TotalBillingNote = item.Value; if (isVat) row.VatBillingNote = item.Vat; });
            _fillMonthly(model, GetTotalInvoiceMonthly(invoices), (row, item) => { row.TotalInvoice = item.Value; if (isVat) row.VatInvoice = item.Vat; });
            _fillMonthly(model, GetCollectedInvoiceMonthly(invoices, referencedReceipts, receiptInvoiceRef), (row, item) => row.CollectedInvoice = item.Value);
            _fillMonthly(model, GetTotalCashInvoiceMonthly(cashInvoices), (row, item) => { row.TotalCashInvoice = item.Value; if (isVat) row.VatCashInvoice = item.Vat; });
            _fillMonthly(model, GetCollectedCashInvoiceMonthly(cashInvoices), (row, item) => row.CollectedCashInvoice = item.Value);
            _fillMonthly(model, GetTotalReceiptMonthly(receipts), (row, item) => { row.TotalReceipt = item.Value; if (isVat) row.VatReceipt = item.Vat; });
            _fillMonthly(model, GetCollectedReceiptMonthly(receipts), (row, item) => row.CollectedReceipt = item.Value);
            _fillMonthly(model, GetTotalExpenseMonthly(expenses), (row, item) => { row.TotalExpense = item.Value; if (isVat) row.VatExpense = item.Vat; });
            _fillMonthly(model, GetCollectedExpenseMonthly(expenses), (row, item) => row.CollectedExpense = item.Value);
            _fillMonthly(model, GetPaidPurchaseOrderMonthly(purchaseOrders), (row, item) => row.CollectedPurchaseOrder = item.Value);
            _fillMonthly(model, GetPaidByPushPayPurchaseOrderMonthly(purchaseOrders), (row, item) => row.CollectedPushPayPurchaseOrder = item.Value);
            _fillMonthly(model, GetTotalPurchaseMonthly(purchases), (row, item) => { row.TotalPurchase = item.Value; if (isVat) row.VatPurchase = item.Vat; });
            _fillMonthly(model, GetCollectedPurchaseMonthly(purchases), (row, item) => row.CollectedPurchase = item.Value);
            _fillMonthly(model, GetPaidByPushPayPurchaseMonthly(purchases), (row, item) => row.CollectedPushPayPurchase = item.Value);
            _fillMonthly(model, GetWithholdingTaxMonthly(withholdingTaxes), (row, item) => row.TotalWithholdingTax = item.Value);
            _fillMonthly(model, GetTotalCreditNoteMonthly(creditNotes), (row, item) => { row.TotalCreditNote = item.Value; if (isVat) row.VatCreditNote = item.Vat; });
            _fillMonthly(model, GetCollectedCNMonthly(creditNotes, referencedReceipts, receiptCreditNoteRef), (row, item) => row.CollectedCreditNote = item.Value);
            _fillMonthly(model, GetTotalDebitNoteMonthly(debitNotes), (row, item) => { row.TotalDebitNote = item.Value; if (isVat) row.VatDebitNote = item.Vat; });
            _fillMonthly(model, GetCollectedDNMonthly(debitNotes, referencedReceipts, receiptDebitNoteRef), (row, item) => row.CollectedDebitNote = item.Value);
            _fillMonthly(model, GetTotalPayrollMonthly(payrollDetails), (row, item) => row.TotalExpensesPayroll = item.Value);
            _fillMonthly(model, GetCollectedPayrollMonthly(payrollDetails), (row, item) => row.CollectedExpensesPayroll = item.Value);
            _fillMonthly(model, GetIncomesPayrollMonthly(payrollDetails), (row, item) => row.TotalIncomesPayroll = item.Value);

            // This runs after every fill, so the values it writes are not overwritten by the
            // series above.
            if (_currentProfile.CompanyMigrations != null)
            {
                var voidedInvoices = invoices.Where(c => c.Status == InvoiceStatus.Voided).ToList();
                ManageMigrateMonthly(model, voidedInvoices, referencedReceipts, receiptInvoiceRef);
            }

            return model;
        }

        private List<T> _getChartDocuments<T>(IDataHandler<T> handler, DateTime start, DateTime end) where T : class, IDocument
        {
            var companyId = _currentProfile.Company.Id;
            // The window is half-open, with PublishedOn from start inclusive up to end exclusive,
            // matching the month rows built in GetChartData.
            return handler.FindList(c => c.CompanyId == companyId && !c.IsDelete && c.PublishedOn >= start && c.PublishedOn < end).ToList();
        }

        /// <summary>
        /// Receipt references (not deleted) pointing at the documents of the given type and ids.
        /// </summary>
        private List<DocumentReference> _getReceiptReferences(DocumentTypes referenceDocumentType, List<long> ids)
        {
            var companyId = _currentProfile.Company.Id;
            return _documentReferenceHandler.FindList(c => c.CompanyId == companyId && !c.IsDelete && c.DocumentType == DocumentTypes.Receipt
                                                          && c.ReferenceDocumentType == referenceDocumentType && ids.Contains(c.ReferenceId)).ToList();
        }

        /// <summary>
        /// Walks each year of a monthly series and each month in it, and finds the model row by
        /// year and month; entries for months that have no row are dropped.
        /// </summary>
        private void _fillMonthly(List<DocumentTotalMonthlyModel> model, List<MonthlyViewModel> monthly, Action<DocumentTotalMonthlyModel, MonthlyItemViewModel> assign)
        {
            foreach (var year in monthly)
            {
                foreach (var item in year.Months)
                {
                    // Item.Name is compared against the row's Month as the month number. This is a
                    // linear search for each item, so the first matching row wins.
                    var row = model.FirstOrDefault(c => c.Year == year.Year && c.Month == item.Name);
                    if (row != null)
                    {
                        assign(row, item);
                    }
                }
            }
        }
    }
}

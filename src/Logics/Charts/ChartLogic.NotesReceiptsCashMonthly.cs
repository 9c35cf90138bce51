/*
 * Turns lists of debit notes, credit notes, receipts and cash invoices into yearly and monthly
 * totals for charts. It also copies monthly collected amounts for voided invoices into the flat
 * monthly model. Each query method filters documents by status and groups them by the year of
 * PublishedOn. Within each year it groups the per-document items by month number and sums them.
 * Years come back ascending, with months ascending inside each year. Months and years with no
 * matching document are absent, and an empty input yields an empty list.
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
        /// Only debit notes in the Created state count, and the amount summed is Collected rather
        /// than the face value, left unrounded. Two notes in March 2023 collecting 100.50 and 49.50
        /// give one item for year 2023 with Name 3 and Value 150.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedDebitNoteMonthly(List<DebitNote> list)
        {
            return list.Where(c => c.Status == Data.DebitNoteStatus.Created).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month, Value = s.Collected }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => d.Value) }).OrderBy(o => o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Because of how the conditional binds, VATValue ?? 0 applies only to notes that are not
        /// inline VAT. VAT is rounded to two places, away from zero, per note before summing. Value
        /// is also rounded per note inside the sum, so two notes of 10.005 give 20.02, not the
        /// 20.01 that rounding the total would give.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalCreditNoteMonthly(List<CreditNote> list)
        {
            return list.Where(c => c.Status != Data.CreditNoteStatus.Deleted).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month, Value = s.Value, Vat = Math.Round((s.IsInlineVat ? s.InlineVatValue : s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero) }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => Math.Round(d.Value,2, MidpointRounding.AwayFromZero)),Vat = s.Sum(d =>d.Vat) }).OrderBy(o=>o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Deleted receipts and batch documents are left out. Value and VAT are each rounded to two
        /// places per receipt before the monthly sums.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalReceiptMonthly(List<Receipt> list)
        {
            return list.Where(c => c.Status != ReceiptStatus.Deleted && !c.IsBatchDocument).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month,Value = Math.Round(s.Value, 2, MidpointRounding.AwayFromZero), Vat = Math.Round((s.IsInlineVat ? s.InlineVatValue : s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero) }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => d.Value), Vat = s.Sum(d=>d.Vat) }).OrderBy(o=>o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }
        
        /// <summary>
        /// Only Created receipts count, and their Value is rounded per receipt before summing; VAT
        /// is not produced.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedReceiptMonthly(List<Receipt> receiptList)
        {
            return receiptList.Where(c => c.Status == Data.ReceiptStatus.Created).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month, Value = Math.Round(s.Value, 2, MidpointRounding.AwayFromZero) }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => d.Value) }).OrderBy(o => o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Unlike the credit note and receipt totals, Value is summed exactly as stored with no
        /// rounding, while VAT is still rounded per invoice.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalCashInvoiceMonthly(List<CashInvoice> list)
        {
            return list.Where(c => c.Status != Data.CashInvoiceStatus.Deleted).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month, Value = s.Value, Vat = Math.Round((s.IsInlineVat ? s.InlineVatValue : s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero) }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => d.Value), Vat = s.Sum(d => d.Vat) }).OrderBy(o => o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }

        protected List<MonthlyViewModel> GetCollectedCashInvoiceMonthly(List<CashInvoice> list)
        {
            return list.Where(c => c.Status == Data.CashInvoiceStatus.Created).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel() { Year = c.Select(s => s.PublishedOn.Year).First(), Months = c.Select(s => new MonthlyItemViewModel() { Name = s.PublishedOn.Month, Value = Math.Round(s.Value, 2, MidpointRounding.AwayFromZero) }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel() { Name = s.Select(d => d.Name).First(), Value = s.Sum(d => d.Value) }).OrderBy(o => o.Name).ToList() }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Each month returned by GetCollectedInvoiceVoidMonthly overwrites CollectedInvoice on the
        /// matching row rather than adding to it. Single throws InvalidOperationException unless
        /// model holds exactly one row for that year and month. So model must already contain one
        /// row for every month the void-invoice data can produce.
        /// </summary>
        private void ManageMigrateMonthly(List<DocumentTotalMonthlyModel> model, List<Data.Invoice> allInvoicesVoid,List<Receipt> receiptHasInvoiceRef, List<DocumentReference> receiptInvoiceVoidRef)
        {
            foreach (var item in GetCollectedInvoiceVoidMonthly(allInvoicesVoid, receiptHasInvoiceRef, receiptInvoiceVoidRef))
            {
                foreach (var month in item.Months)
                    model.Where(c=>c.Year == item.Year && c.Month == month.Name).Single().CollectedInvoice = month.Value;
            }
        }
    }
}

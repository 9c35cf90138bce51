/*
 * Turns lists of invoices, purchase orders, purchases, expenses, withholding tax, debit notes and
 * credit notes into totals per calendar month, grouped by year. Every method follows the same
 * steps. It optionally filters by status, then groups records by the year of PublishedOn. Inside
 * each year it maps each record to a month number and an amount, merges duplicate months by
 * summing, and sorts months and then years in ascending order. The methods share no state and can
 * be called in any order. Months with no records are left out rather than given a zero entry.
 */
using Dallanix.Data;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class ProfitAndLostModelExtensions
    {
        /// <summary>
        /// Skips voided invoices and sums Value. For example, invoices of 100 and 50 in January
        /// 2023, 30 in March 2023 and 20 in February 2022 give [{2022: [2 → 20]}, {2023: [1 → 150,
        /// 3 → 30]}]. An empty list, or one where every invoice is voided, gives an empty result.
        /// </summary>
        static List<MonthlyViewModel> GetTotalInvoiceMonthly(this List<Invoice> invoiceList)
        {
            // First() cannot throw here, because GroupBy never yields an empty group. Every
            // element of a group shares the same year, so the first one stands for all of them.
            var data = invoiceList.Where(c => c.Status != InvoiceStatus.VOIDED).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }
        /// <summary>
        /// Counts only paid invoices and sums Collected instead of Value. Payments are still placed
        /// in the month the invoice was published, not the month the money arrived.
        /// </summary>
        static List<MonthlyViewModel> GetCollectedInvoiceMonthly(this List<Invoice> invoiceList)
        {
            var data = invoiceList.Where(c => c.Status == InvoiceStatus.PAID).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Collected
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Only paid purchase orders count, and their Value is summed by publication month.
        /// </summary>
        static List<MonthlyViewModel> GetPaidPurchaseOrderMonthly(this List<PurchaseOrder> poList)
        {
            var data = poList.Where(c => c.Status == PurchaseOrderStatus.PAID).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Only paid purchases count. Drafts and every other status are dropped before grouping.
        /// </summary>
        static List<MonthlyViewModel> GetPaidPurchaseMonthly(this List<Purchase> puList)
        {

            var data = puList.Where(c => c.Status == PurchaseStatus.PAID).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Applies no status filter, so every expense in the list is counted. For a taxed entry the
        /// VAT-inclusive amount is used: IsTax true with Value 100 and ValueIncludeVat 107 adds 107
        /// to that month.
        /// </summary>
        static List<MonthlyViewModel> GetExpenseMonthly(this List<ExpenseList> expList)
        {

            var data = expList.GroupBy(g => g.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.IsTax ? s.ValueIncludeVat : s.Value
                }).GroupBy(g => g.Name).ToList().Select(sub => new MonthlyItemViewModel
                {
                    Name = sub.Select(d => d.Name).First(),
                    Value = sub.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Includes every withholding tax entry with no status check and sums Value by publication
        /// month.
        /// </summary>
        static List<MonthlyViewModel> GetWithholdingTaxMonthly(this List<WithholdingTax> whtList)
        {

            var data = whtList.GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Leaves out voided debit notes, so debit notes in any other status add their Value.
        /// </summary>
        static List<MonthlyViewModel> GetTotalDebitNoteMonthly(this List<DebitNote> debitNoteList)
        {
            var data = debitNoteList.Where(c => c.Status != DebitNoteStatus.VOIDED).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }
        /// <summary>
        /// Sums Collected only for paid debit notes. The result can be set against the totals from
        /// the debit note method above to show what is still outstanding per month.
        /// </summary>
        static List<MonthlyViewModel> GetCollectedDebitNoteMonthly(this List<DebitNote> debitNoteList)
        {
            var data = debitNoteList.Where(c => c.Status == DebitNoteStatus.PAID).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Collected
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }

        /// <summary>
        /// Leaves out voided credit notes and sums Value. There is no collected variant for credit
        /// notes.
        /// </summary>
        static List<MonthlyViewModel> GetTotalCreditNoteMonthly(this List<CreditNote> creditNoteList)
        {
            var data = creditNoteList.Where(c => c.Status != CreditNoteStatus.VOIDED).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel
                {
                    Name = s.PublishedOn.Month,
                    Value = s.Value
                }).GroupBy(g => g.Name).ToList().Select(s => new MonthlyItemViewModel
                {
                    Name = s.Select(d => d.Name).First(),
                    Value = s.Sum(d => d.Value)
                }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();

            return data;
        }
        /// <summary>
        /// One month's total inside a year.
        /// </summary>
        private class MonthlyItemViewModel
        {
            /// <summary>
            /// Holds the month number taken from PublishedOn.Month, not a text name. Because it is
            /// an int, the OrderBy on it sorts months numerically.
            /// </summary>
            public int Name { get; set; }
            /// <summary>
            /// The sum of the chosen amount for that month. The decimal type avoids rounding drift
            /// when summing currency.
            /// </summary>
            public decimal Value { get; set; }
        }
        /// <summary>
        /// One year of totals. Months lists only the months that had records, in ascending order.
        /// </summary>
        private class MonthlyViewModel
        {
            public int Year { get; set; }
            public List<MonthlyItemViewModel> Months { get; set; }
        }

    }
}

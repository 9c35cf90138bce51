/*
 * Builds chart series that total money per calendar month, grouped by year, for debit notes,
 * purchase orders, purchases and expenses. Each method filters its list by a set of statuses,
 * groups the records by the year of their date, then groups each year's records by month number
 * and sums them. Months and years are both sorted ascending. Only years and months with at least
 * one matching record appear, so gaps are not filled with zero entries. The methods share no state
 * and work only on their arguments.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Logics.Charts
{
    public partial class ChartLogic : BaseDashboardLogic, IChartLogic
    {
        /// <summary>
        /// Totals the collected amount of paid debit notes per month, taking each note's amount
        /// from _getCollectedDN, which is given that note and both receipt lists. Each note's
        /// amount is rounded to two decimals, away from zero, before it is summed. For example,
        /// notes of 10.125 and 4.375 in March become 10.13 and 4.38, giving a March total of 14.51.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedDNMonthly(List<DebitNote> debitNotes, List<Receipt> receiptHasDebitRef, List<DocumentReference> receiptDebitNoteRef)
        {
            // Notes with any status other than PAID or PAID_TRANSACTION_FEE_APPLIED are dropped
            // before grouping, so they never reach _getCollectedDN.
            var list = (from c in debitNotes.Where(c => c.Status == DebitNoteStatus.PAID || c.Status == DebitNoteStatus.PAID_TRANSACTION_FEE_APPLIED)
                        group c by c.PublishedOn.Year into c
                        select new MonthlyViewModel()
                        {
                            // Every member of the group has the same year, so the first one gives
                            // the group key. The group is never empty, so First cannot throw here.
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months = (from g in (from s in c
                                                 select new MonthlyItemViewModel()
                                                 {
                                                     // Name holds the month number, 1 to 12, rather than
                                                     // a month name. Ordering by Name therefore sorts the
                                                     // months in calendar order.
                                                     Name = s.PublishedOn.Month,
                                                     Value = Math.Round(_getCollectedDN(s, receiptHasDebitRef, receiptDebitNoteRef), 2, MidpointRounding.AwayFromZero)
                                                 }).GroupBy(g => g.Name).ToList()
                                      select new MonthlyItemViewModel()
                                      {
                                          // Merges all items that fall in the same month into one,
                                          // so each month appears at most once per year.
                                          Name = g.Select(d => d.Name).First(),
                                          Value = g.Sum(d => d.Value)
                                      }).OrderBy(o => o.Name).ToList()
                        }).OrderBy(o => o.Year).ToList();
            // If no debit note has a paid status, the result is an empty list rather than null.
            return list;
        }

        /// <summary>
        /// Counts only orders whose status is exactly PAID. Orders paid with a transaction fee
        /// belong to GetPaidByPushPayPurchaseOrderMonthly, so the two series do not overlap. Values
        /// are summed without rounding.
        /// </summary>
        protected List<MonthlyViewModel> GetPaidPurchaseOrderMonthly(List<PurchaseOrder> list)
        {
            return (from c in list.Where(c => c.Status == PurchaseOrderStatus.PAID)
                    group c by c.PublishedOn.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.PublishedOn.Year).First(),
                        Months = (from g in (from s in c
                                             select new MonthlyItemViewModel()
                                             {
                                                 Name = s.PublishedOn.Month,
                                                 Value = s.Value
                                             }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      Name = g.Select(d => d.Name).First(),
                                      Value = g.Sum(d => d.Value)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Keeps fee-applied orders, either full or partial, and only when Collected is above zero.
        /// The amount summed is Value, not Collected, so a partial order with Collected above zero
        /// adds its full Value.
        /// </summary>
        protected List<MonthlyViewModel> GetPaidByPushPayPurchaseOrderMonthly(List<PurchaseOrder> list)
        {
            return (from c in list.Where(c => (c.Status == PurchaseOrderStatus.PAID_TRANSACTION_FEE_APPLIED
                    || c.Status == PurchaseOrderStatus.PAID_PARTIAL_TRANSACTION_FEE_APPLIED) && c.Collected > 0)
                    group c by c.PublishedOn.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.PublishedOn.Year).First(),
                        Months = (from g in (from s in c
                                             select new MonthlyItemViewModel()
                                             {
                                                 Name = s.PublishedOn.Month,
                                                 Value = s.Value
                                             }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      Name = g.Select(d => d.Name).First(),
                                      Value = g.Sum(d => d.Value)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Same shape as GetPaidPurchaseOrderMonthly, but for purchases: only the PAID status
        /// counts, and Value is summed per month unrounded.
        /// </summary>
        protected List<MonthlyViewModel> GetPaidPurchaseMonthly(List<Purchase> list)
        {
            return (from c in list.Where(c => c.Status == PurchaseStatus.PAID)
                    group c by c.PublishedOn.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.PublishedOn.Year).First(),
                        Months = (from g in (from s in c
                                             select new MonthlyItemViewModel()
                                             {
                                                 Name = s.PublishedOn.Month,
                                                 Value = s.Value
                                             }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      Name = g.Select(d => d.Name).First(),
                                      Value = g.Sum(d => d.Value)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Purchase version of GetPaidByPushPayPurchaseOrderMonthly. It keeps both fee-applied
        /// statuses, requires Collected above zero, and sums Value.
        /// </summary>
        protected List<MonthlyViewModel> GetPaidByPushPayPurchaseMonthly(List<Purchase> list)
        {
            return (from c in list.Where(c => (c.Status == PurchaseStatus.PAID_TRANSACTION_FEE_APPLIED || c.Status == PurchaseStatus.PAID_PARTIAL_TRANSACTION_FEE_APPLIED) && c.Collected > 0)
                    group c by c.PublishedOn.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.PublishedOn.Year).First(),
                        Months = (from g in (from s in c
                                             select new MonthlyItemViewModel()
                                             {
                                                 Name = s.PublishedOn.Month,
                                                 Value = s.Value
                                             }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      Name = g.Select(d => d.Name).First(),
                                      Value = g.Sum(d => d.Value)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Totals every expense, with no status filter, grouping by ExpenseDate instead of
        /// PublishedOn. Each month item also carries a summed Vat alongside its Value.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalExpenseMonthly(List<ExpenseList> list)
        {
            return (from c in list
                    group c by c.ExpenseDate.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.ExpenseDate.Year).First(),
                        Months = (from sub in (from s in c
                                               select new MonthlyItemViewModel()
                                               {
                                                   // Value is ValueIncludeVat when IsTax is set, else
                                                   // Value. Because ?? binds tighter than ?:, Vat is
                                                   // InlineVatValue for inline expenses, otherwise
                                                   // VATValue, with null counted as 0. Each expense's
                                                   // Vat is rounded to two decimals before the month
                                                   // sum. For example, a non-inline expense with
                                                   // VATValue null adds 0 to its month's Vat.
                                                   Name = s.ExpenseDate.Month,
                                                   Value = s.IsTax ? s.ValueIncludeVat : s.Value,
                                                   Vat = Math.Round((s.IsInlineVat ? s.InlineVatValue : s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero)
                                               }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      // Value and Vat are summed over the same month's items, so
                                      // the two totals always cover the same expenses.
                                      Name = sub.Select(d => d.Name).First(),
                                      Value = sub.Sum(d => d.Value),
                                      Vat = sub.Sum(d => d.Vat)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Counts only expenses in PAID or PAID_WITH_TRANSACTION_FEE_APPLIED. Unlike
        /// GetTotalExpenseMonthly, it fills only Value, so Vat stays at its default in these items.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedExpenseMonthly(List<ExpenseList> list)
        {
            // Uses the same IsTax choice between ValueIncludeVat and Value as the total series. A
            // month's collected figure can then be compared directly with its total.
            return (from c in list.Where(g => g.Status == ExpenseStatus.PAID || g.Status == ExpenseStatus.PAID_WITH_TRANSACTION_FEE_APPLIED)
                    group c by c.ExpenseDate.Year into c
                    select new MonthlyViewModel()
                    {
                        Year = c.Select(s => s.ExpenseDate.Year).First(),
                        Months = (from sub in (from s in c
                                               select new MonthlyItemViewModel()
                                               {
                                                   Name = s.ExpenseDate.Month,
                                                   Value = s.IsTax ? s.ValueIncludeVat : s.Value
                                               }).GroupBy(g => g.Name).ToList()
                                  select new MonthlyItemViewModel()
                                  {
                                      Name = sub.Select(d => d.Name).First(),
                                      Value = sub.Sum(d => d.Value)
                                  }).OrderBy(o => o.Name).ToList()
                    }).OrderBy(o => o.Year).ToList();
        }
    }
}

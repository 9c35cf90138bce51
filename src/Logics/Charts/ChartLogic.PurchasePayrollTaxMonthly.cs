/*
 * Turns purchases, payroll details, withholding taxes and debit notes into per-year, per-month
 * totals, each returned as a list of MonthlyViewModel ordered by year, with each year's months
 * ordered by month number. Every method follows one pattern: filter the records where needed,
 * group them by the year of a date, project each record to a MonthlyItemViewModel keyed by month,
 * then regroup by month and sum. Months with no records get no entry, and an empty input gives an
 * empty list. The methods share no state and can be called in any order.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.Logics.Charts
{
    public partial class ChartLogic : BaseDashboardLogic, IChartLogic
    {
        /// <summary>
        /// Sums purchase value and VAT per month. Each purchase's VAT is rounded to two decimals,
        /// away from zero, before summing, so two VATs of 0.125 give 0.13 + 0.13 = 0.26 rather than
        /// 0.25. Value is summed unrounded.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalPurchaseMonthly(List<Purchase> list)
        {
            // Year is read from the group's first record, which equals the group key. The inner
            // ToList builds the per-record items before they are regrouped by month. VAT is
            // InlineVatValue for inline-VAT purchases, otherwise VATValue with null counted as
            // zero.
            return list.GroupBy(g => g.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.PublishedOn.Month, Value = s.Value, Vat = Math.Round(s.IsInlineVat ? s.InlineVatValue : (s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero) })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(sub =>
                        new MonthlyItemViewModel
                        {
                            Name = sub.Select(d => d.Name).First(),
                            Value = sub.Sum(d => d.Value),
                            Vat = sub.Sum(d => d.Vat)
                        }
                    ).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Works like the total purchase series but only over purchases whose status is Paid. It
        /// fills Value only, so Vat stays at its default on every item.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedPurchaseMonthly(List<Purchase> list)
        {
            return list.Where(g => g.Status == PurchaseStatus.Paid).GroupBy(g => g.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.PublishedOn.Month, Value = s.Value })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(sub =>
                        new MonthlyItemViewModel
                        {
                            Name = sub.Select(d => d.Name).First(),
                            Value = sub.Sum(d => d.Value)
                        }
                    ).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Sums each payroll detail's Deduction per month. Both year and month come from the parent
        /// payroll's EndDate, so each detail's Payroll must be set.
        /// </summary>
        protected List<MonthlyViewModel> GetIncomesPayrollMonthly(List<PayrollDetail> list)
        {
            return list.GroupBy(g => g.Payroll.EndDate.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.Payroll.EndDate.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.Payroll.EndDate.Month, Value = s.Deduction })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(sub =>
                        new MonthlyItemViewModel
                        {
                            Name = sub.Select(d => d.Name).First(),
                            Value = sub.Sum(d => d.Value)
                        }
                    ).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// A detail's cost is salary, overtime, commission, bonus, allowance, cola, medical
        /// expense, accommodation, director remuneration, other addition, advance and social
        /// security value, minus other deduction. For example, salary 1000, bonus 200 and other
        /// deduction 50, with the rest zero, give 1150; details in the same month are then added.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalPayrollMonthly(List<PayrollDetail> list)
        {
            return list.GroupBy(g => g.Payroll.EndDate.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.Payroll.EndDate.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.Payroll.EndDate.Month, Value = s.Salary + s.Overtime + s.Commission + s.Bonus + s.Allowance + s.Cola + s.MedicalExpense + s.Accommodation + s.DirectorRemuneration + s.OtherAddition + s.Advance + s.SocialSecurityValue - s.OtherDeduction })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(sub => new MonthlyItemViewModel
                    {
                        Name = sub.Select(d => d.Name).First(),
                        Value = sub.Sum(d => d.Value)
                    }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Uses the same cost formula as the total payroll series, but only for details whose
        /// payroll is Approved, Paid or Consolidated. Details of payrolls in any other status are
        /// dropped before grouping.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedPayrollMonthly(List<PayrollDetail> list)
        {
            return list.Where(g => g.Payroll.Status == PayrollStatus.Approved || g.Payroll.Status == PayrollStatus.Paid || g.Payroll.Status == PayrollStatus.Consolidated).GroupBy(g => g.Payroll.EndDate.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.Payroll.EndDate.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.Payroll.EndDate.Month, Value = s.Salary + s.Overtime + s.Commission + s.Bonus + s.Allowance + s.Cola + s.MedicalExpense + s.Accommodation + s.DirectorRemuneration + s.OtherAddition + s.Advance + s.SocialSecurityValue - s.OtherDeduction })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(sub => new MonthlyItemViewModel
                    {
                        Name = sub.Select(d => d.Name).First(),
                        Value = sub.Sum(d => d.Value)
                    }).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// A plain monthly sum of withholding tax Value by PublishedOn, with no filter and no
        /// rounding.
        /// </summary>
        protected List<MonthlyViewModel> GetWithholdingTaxMonthly(List<WithholdingTax> list)
        {
            return list.GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.PublishedOn.Month, Value = s.Value })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(s =>
                        new MonthlyItemViewModel
                        {
                            Name = s.Select(d => d.Name).First(),
                            Value = s.Sum(d => d.Value)
                        }
                    ).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }

        /// <summary>
        /// Skips cancelled debit notes. Unlike purchases, each note's Value is also rounded to two
        /// decimals, away from zero, inside the month sum, so 10.005 counts as 10.01. VAT follows
        /// the purchase rule and is rounded per note.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalDebitNoteMonthly(List<DebitNote> list)
        {
            return list.Where(c => c.Status != DebitNoteStatus.Cancelled).GroupBy(c => c.PublishedOn.Year).Select(c => new MonthlyViewModel
            {
                Year = c.Select(s => s.PublishedOn.Year).First(),
                Months = c.Select(s => new MonthlyItemViewModel { Name = s.PublishedOn.Month, Value = s.Value, Vat = Math.Round((s.IsInlineVat ? s.InlineVatValue : s.VATValue ?? 0), 2, MidpointRounding.AwayFromZero) })
                    .ToList()
                    .GroupBy(g => g.Name)
                    .Select(s =>
                        new MonthlyItemViewModel
                        {
                            Name = s.Select(d => d.Name).First(),
                            Value = s.Sum(d => Math.Round(d.Value, 2, MidpointRounding.AwayFromZero)),
                            Vat = s.Sum(d => d.Vat)
                        }
                    ).OrderBy(o => o.Name).ToList()
            }).OrderBy(o => o.Year).ToList();
        }
    }
}

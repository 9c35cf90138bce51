/*
 * Works out how much a fixed asset depreciates in a fiscal year and in each month of it. An
 * asset's active span runs from its depreciation start to the earlier of its sell date and the
 * last day of its tax life. Calculate counts the span's days inside the year, prorates the yearly
 * amount over them and updates the asset's running totals. ReCalculate replays Calculate year by
 * year from the opening values, and the monthly methods spread an annual amount that has already
 * been computed over months by day count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Services
{
    public class DepreciationCalculatorService : IDepreciationCalculatorService
    {
        public int GetUsedDaysInRange(DepreciationDetailResult depreciationDetail, DateTime beginPeriod, DateTime endPeriod)
        {
            // A fully depreciated asset, whose tax amount has fallen to its residual value, uses
            // no more days.
            if (depreciationDetail.TaxAmount == depreciationDetail.ResidualValue)
            {
                return 0;
            }

            // With depreciation brought forward, counting starts at the calculation start date,
            // falling back to the asset start date when that date is unset.
            var beginDate = depreciationDetail.DepreciationBroughtForward ? depreciationDetail.DepreciationCalculationStartDate.GetValueOrDefault(depreciationDetail.StartDate) : depreciationDetail.StartDate;
            var lifeTimeDate = depreciationDetail.StartDate.AddDays(-1).AddYears((int)depreciationDetail.TaxLife);
            // The end is the sell date when it comes before the end of the tax life; otherwise it
            // is the end of the tax life.
            var endDate = depreciationDetail.SellDate.HasValue ? depreciationDetail.SellDate.Value > lifeTimeDate ? lifeTimeDate : depreciationDetail.SellDate.Value : lifeTimeDate;

            if (beginDate > endDate)
            {
                return 0;
            }

            // Day counts include both ends, so a span from day 10 to day 19 counts 9 + 1 = 10
            // days.
            if (beginDate >= beginPeriod && endDate <= endPeriod)
            {
                return (int)(endDate - beginDate).TotalDays + 1;
            }

            if (beginDate >= beginPeriod && endDate > endPeriod && beginDate <= endPeriod)
            {
                return (int)(endPeriod - beginDate).TotalDays + 1;
            }

            if (beginDate < beginPeriod && endDate <= endPeriod && endDate >= beginPeriod)
            {
                return (int)(endDate - beginPeriod).TotalDays + 1;
            }

            // Spans lying wholly before or after the period use no days. Any span left at this
            // point starts before the period and ends after it, so the whole period counts.
            if (beginDate < beginPeriod && endDate < beginPeriod) return 0;
            if (endDate > endPeriod && beginDate > endPeriod) return 0;
            return (int)(endPeriod - beginPeriod).TotalDays + 1;
        }

        public decimal GetAnnualDepreciationAmount(DepreciationDetailResult depreciationDetail, DateTime beginPeriod, DateTime endPeriod)
        {
            var beginDate = depreciationDetail.DepreciationBroughtForward ? depreciationDetail.DepreciationCalculationStartDate.GetValueOrDefault(depreciationDetail.StartDate) : depreciationDetail.StartDate;
            var lifeTimeDate = depreciationDetail.StartDate.AddYears((int)depreciationDetail.TaxLife).AddDays(-1);
            var endDate = depreciationDetail.SellDate.HasValue ? depreciationDetail.SellDate.Value > lifeTimeDate ? lifeTimeDate : depreciationDetail.SellDate.Value : lifeTimeDate;

            var depreciableAmount = depreciationDetail.DepreciableAmount;
            var percentage = depreciationDetail.AnnualDepreciationPercent;
            // Both steps round to two places; for example, 10000 at 20 percent gives 100 × 20 =
            // 2000.
            var yearlyDepreciationAmount = ((depreciableAmount / 100).ToRounding(2) * percentage).ToRounding(2);

            // The twelve-month window is measured back from endPeriod, not from beginPeriod. An
            // end on the last day of a non-leap calendar year gives a window from the first day of
            // that year, holding 365 days.
            var lastPeriodBeginDate = endPeriod.AddYears(-1);
            var lastPeriodEndDate = lastPeriodBeginDate.AddDays(1).Date;
            var daysInYear = (decimal)((int)(endPeriod - lastPeriodEndDate).TotalDays + 1);

            if (depreciationDetail.SellDate.HasValue && depreciationDetail.SellDate.Value < beginDate)
            {
                return decimal.Zero;
            }

            // Because endDate is the earlier of the sell date and the end of the tax life, this
            // case means the tax life ends inside the window without an earlier sale. The whole
            // remaining value above the residual is then written off.
            if (lifeTimeDate <= endDate && lifeTimeDate >= lastPeriodEndDate && lifeTimeDate <= endPeriod)
            {
                return (depreciationDetail.TaxAmount - depreciationDetail.ResidualValue).ToRounding(2);
            }

            // If the asset was sold before its tax life ended inside the window, the remaining
            // value is instead prorated over the days from the window start to the end of the tax
            // life.
            if (lifeTimeDate >= lastPeriodEndDate && lifeTimeDate <= endPeriod)
            {
                yearlyDepreciationAmount = (depreciationDetail.TaxAmount - depreciationDetail.ResidualValue).ToRounding(2);
                daysInYear = (int)(lifeTimeDate - lastPeriodEndDate).TotalDays + 1;
            }

            if (daysInYear == decimal.Zero)
            {
                return decimal.Zero;
            }

            // This prorates by the Days field, so Days must already hold this period's used days;
            // Calculate sets it first. Example: 2000 a year over 184 of 365 days gives 1008.219…,
            // which rounds to 1008.22.
            var value = yearlyDepreciationAmount * ((decimal)depreciationDetail.Days / daysInYear);

            // The result is capped: anything above the current tax amount becomes the remaining
            // value above the residual.
            if (value > depreciationDetail.TaxAmount)
            {
                return (depreciationDetail.TaxAmount - depreciationDetail.ResidualValue).ToRounding(2);
            }

            return value.ToRounding(2);
        }

        public DepreciationDetailResult Calculate(DepreciationDetailResult item, DateTime beginDate, DateTime endDate)
        {
            // The current totals are saved as brought-forward values before this period adds to
            // them, so after the call those fields hold the figures from before this period.
            item.TotalDepreciationAmountBroughtForward = item.TotalDepreciationAmount;
            item.DepreciableAmount = item.DepreciableAmount;
            item.TaxAmountBroughtForward = item.TaxAmount;

            if (item.DepreciableAsset)
            {
                // Days is set before the annual amount because GetAnnualDepreciationAmount
                // prorates by it. Only assets with an expense category above 0 get a non-zero
                // amount.
                item.Days = GetUsedDaysInRange(item, beginDate, endDate);

                if (item.ExpenseCategoryId > 0)
                {
                    item.AnnualDepreciationAmount = GetAnnualDepreciationAmount(item, beginDate, endDate);
                }
                else
                {
                    item.AnnualDepreciationAmount = decimal.Zero;
                }

                item.TotalDepreciationAmount = item.TotalDepreciationAmountBroughtForward + item.AnnualDepreciationAmount;

                // Accumulated depreciation counts only what was added on top of the opening
                // accumulated amount. The tax amount is whatever remains of the purchase price.
                item.AccumulatedDepreciationAmount = item.TotalDepreciationAmount - item.AccumulatedDepreciationBroughtForward;

                item.TaxAmount = item.AssetPurchasePrice - item.TotalDepreciationAmount;
            }

            return item;
        }

        /// <summary>
        /// Restarts from the opening accumulated depreciation and passes each fiscal year the asset
        /// is in range of through Calculate, so the years must come in chronological order.
        /// Example: a purchase price of 10000, nothing brought forward and 2000 a year give tax
        /// amounts of 8000 and then 6000.
        /// </summary>
        public DepreciationDetailResult ReCalculate(DepreciationDetailResult asset, List<FiscalYear> fiscalYears)
        {
            asset.AccumulatedDepreciationAmount = 0;
            asset.TotalDepreciationAmount = asset.AccumulatedDepreciationBroughtForward;
            asset.TaxAmount = asset.AssetPurchasePrice - asset.TotalDepreciationAmount;

            if (asset.DepreciableAsset)
            {
                foreach (var year in fiscalYears)
                {
                    if (asset.IsInRange(year.BeginPeriod, year.EndPeriod))
                    {
                        asset = Calculate(asset, year.BeginPeriod, year.EndPeriod);
                    }
                }
            }

            return asset;
        }

        public List<DepreciationDetailSummary> CalculateDepreciationDetailsSummaryInMonth(Data.Models.Depreciation depreciation, List<BeginDateEndDateMonth> monthList, int monthIndex)
        {
            return depreciation.DepreciationDetails.Select(s => CalculateDepreciationDetailSummaryInMonth(s, monthList, monthIndex)).ToList();
        }

        /// <summary>
        /// Returns one month's share of the asset's annual amount. It assumes
        /// AnnualDepreciationAmount and Days already hold this year's results, and monthIndex is a
        /// position in monthList.
        /// </summary>
        public DepreciationDetailSummary CalculateDepreciationDetailSummaryInMonth(Data.Models.DepreciationDetail asset, List<BeginDateEndDateMonth> monthList, int monthIndex)
        {
            decimal total = 0;
            decimal depreciationAmountPerMonth = 0;

            var lifeTimeDate = asset.StartDate.AddYears((int)asset.TaxLife).AddDays(-1);
            var endDate = asset.SellDate.HasValue ? asset.SellDate.Value > lifeTimeDate ? lifeTimeDate : asset.SellDate.Value : lifeTimeDate;

            var startDate = asset.DepreciationBroughtForward ? asset.DepreciationCalculationStartDate.GetValueOrDefault(asset.StartDate) : asset.StartDate;

            // A start outside the month list counts from the first month. An end after the last
            // month counts up to the last month; an end before the list leaves the index at -1, so
            // every month returns 0.
            var startIndex = monthList.FindIndex(month => month.BeginDate <= startDate && startDate <= month.EndDate);
            if (startIndex < 0)
            {
                startIndex = 0;
            }

            var endIndex = monthList.FindIndex(month => month.BeginDate <= endDate && endDate <= month.EndDate);
            if (endIndex == -1 && endDate > monthList.LastOrDefault().EndDate)
            {
                endIndex = monthList.Count - 1;
            }

            if (asset.Days == 0)
            {
                return new DepreciationDetailSummary { DepreciationDetail = asset, MonthDepreciationAmount = 0 };
            }

            if (monthIndex > endIndex)
            {
                return new DepreciationDetailSummary { DepreciationDetail = asset, MonthDepreciationAmount = 0 };
            }

            if (monthIndex < startIndex)
            {
                return new DepreciationDetailSummary { DepreciationDetail = asset, MonthDepreciationAmount = 0 };
            }

            // Walks the months from the start, adding up each month's rounded share until it
            // reaches the requested month. Example: 1200 a year over 365 days gives a 31-day month
            // 1200 × 31 / 365 = 101.917…, which rounds to 101.92.
            for (int i = startIndex; i <= endIndex; i++)
            {
                depreciationAmountPerMonth = 0;

                var currentEndDate = monthList[i].EndDate;
                var currentBeginDate = monthList[i].BeginDate;

                var compareEndDate = currentEndDate;
                if (endDate < currentEndDate && endDate >= currentBeginDate)
                {
                    compareEndDate = endDate;
                }

                var compareBeginDate = currentBeginDate;
                if (startDate > currentBeginDate && startDate <= currentEndDate)
                {
                    compareBeginDate = startDate;
                }

                // A partial first or last month counts only the days from the start date or up to
                // the end date.
                var daysInMonth = (int)(compareEndDate - compareBeginDate).TotalDays + 1;

                // The month holding the end date, and the last month in the list, take whatever is
                // left of the annual amount. Rounding differences therefore land there, and across
                // all months the shares add up to the annual amount.
                if (endDate >= currentBeginDate && endDate <= currentEndDate)
                {
                    depreciationAmountPerMonth = asset.AnnualDepreciationAmount - total;
                    break;
                }

                if (i == monthList.Count - 1)
                {
                    depreciationAmountPerMonth = asset.AnnualDepreciationAmount - total;
                    break;
                }

                depreciationAmountPerMonth = asset.Days == 0 ? decimal.Zero : (asset.AnnualDepreciationAmount * daysInMonth / (decimal)asset.Days).ToRounding(2);

                total += depreciationAmountPerMonth;

                // Stops once the requested month's share is computed; the earlier months were
                // needed only for the running total.
                if (i >= monthIndex)
                {
                    break;
                }
            }

            return new DepreciationDetailSummary { DepreciationDetail = asset, MonthDepreciationAmount = depreciationAmountPerMonth };
        }
    }
}

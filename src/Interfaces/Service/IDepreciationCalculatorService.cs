/*
 * Contract for fixed-asset depreciation: it counts used days and the annual amount within a
 * period, calculates or recalculates a DepreciationDetailResult, and summarises a depreciation's
 * details for one month of a month list.
 */
using Dallanix.Data;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface IDepreciationCalculatorService
    {
        int GetUsedDaysInRange(
            DepreciationDetailResult fixedAssets,
            DateTime beginPeriod, DateTime endPeriod);

        decimal GetAnnualDepreciationAmount(
            DepreciationDetailResult fixedAssets,
            DateTime beginPeriod, DateTime endPeriod);

        DepreciationDetailResult Calculate(DepreciationDetailResult depreciationDetails,
            DateTime beginDate,
            DateTime endDate);

        /// <summary>
        /// ReCalculate takes a list of fiscal years instead of explicit begin and end dates.
        /// </summary>
        DepreciationDetailResult ReCalculate(DepreciationDetailResult asset, List<FiscalYear> fiscalYears);

        List<DepreciationDetailSummary> CalculateDepreciationDetailsSummaryInMonth(
            Data.Models.Depreciation depreciation,
            List<BeginDateEndDateMonth> monthList,
            int monthIndex);
    }
}

/*
 * Builds balance sheet reports from chart-of-account balances at the end of a chosen period, with
 * an optional second period for comparison. MakeData loads the asset, liability and equity charts
 * with their balances at a date. GetReport splits those rows by category, overwrites the
 * retained-earnings row, builds each category tree through GetNode and takes totals from the first
 * top-level node. GetReportWithCompare calls GetReport once, or twice when comparing, then copies
 * the totals, computes differences and converts the node lists into the compare model.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Dallanix.Logic.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger.Logics
{
    public class BalanceSheetLogic : BaseAccountingReportLogics
    {
        public BalanceSheetLogic(
            ICurrentProfile currentProfile,
            FiscalYearLogic fiscalYearLogic,
            IDataHandler<ChartOfAccount> chartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<JournalEntry> journalEntryHandler,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler)
            : base(currentProfile, fiscalYearLogic, chartOfAccountHandler, bookOfAccountMongoHandler, journalEntryHandler, systemChartOfAccountHandler)
        { }

        /// <summary>
        /// Returns a comparison report. When useCompare is false, only the current period is read
        /// and all compare fields keep their defaults.
        /// </summary>
        public BalanceSheetReportCompare GetReportWithCompare(FilterBy filterBy, string value, bool useCompare, string valueCompare, int maxDepth, bool showZero = true)
        {
            var span = ApmHelper.GetSpan($"{nameof(BalanceSheetLogic)}:{nameof(MakeData)}");
            var asOfDate = GetEndOfPeriodDate(filterBy, value);
            // When useCompare is false, this value is only passed to the report constructor.
            var asOfDateCompare = DateTime.Now;
            if (useCompare)
            {
                asOfDateCompare = GetEndOfPeriodDate(filterBy, valueCompare);
            }

            var report = new BalanceSheetReportCompare(filterBy, asOfDate, useCompare, asOfDateCompare);

            // The current-period report supplies the totals and company name. The compare report
            // below contributes only its totals and node lists.
            var reportCorrent = GetReport(filterBy, value, maxDepth, showZero);
            report.TotalAssets = reportCorrent.TotalAssets;
            report.TotalLiabilities = reportCorrent.TotalLiabilities;
            report.TotalEquity = reportCorrent.TotalEquity;
            report.TotalLiabilitiesWithEquity = reportCorrent.TotalLiabilitiesWithEquity;
            report.CompanyName = reportCorrent.CompanyName;

            if (useCompare)
            {
                var reportCompare = GetReport(filterBy, valueCompare, maxDepth, showZero);
                report.TotalAssetsCompare = reportCompare.TotalAssets;
                report.TotalLiabilitiesCompare = reportCompare.TotalLiabilities;
                report.TotalEquityCompare = reportCompare.TotalEquity;
                report.TotalLiabilitiesWithEquityCompare = reportCompare.TotalLiabilitiesWithEquity;

                // Each difference is current minus compare. For example, assets of 1500 against
                // 1200 give 300.
                report.TotalAssetsDifference = report.TotalAssets - report.TotalAssetsCompare;
                report.TotalAssetsDifferencePercent = report.TotalAssets.DifferencePercent(report.TotalAssetsCompare);

                report.TotalLiabilitiesDifference = report.TotalLiabilities - report.TotalLiabilitiesCompare;
                report.TotalLiabilitiesDifferencePercent = report.TotalLiabilities.DifferencePercent(report.TotalLiabilitiesCompare);

                report.TotalEquityDifference = report.TotalEquity - report.TotalEquityCompare;
                report.TotalEquityDifferencePercent = report.TotalEquity.DifferencePercent(report.TotalEquityCompare);

                report.TotalLiabilitiesWithEquityDifference = report.TotalLiabilitiesWithEquity - report.TotalLiabilitiesWithEquityCompare;
                report.TotalLiabilitiesWithEquityDifferencePercent = report.TotalLiabilitiesWithEquity.DifferencePercent(report.TotalLiabilitiesWithEquityCompare);

                // Both lists are converted to the compare model before merging with
                // ConcatAndGroup. The current list is the receiver and the compare list is the
                // argument.
                report.Assets = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Assets).ConcatAndGroup(_castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCompare.Assets));
                report.Liabilities = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Liabilities).ConcatAndGroup(_castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCompare.Liabilities));
                report.Equity = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Equity).ConcatAndGroup(_castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCompare.Equity));
            }
            else
            {
                report.Assets = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Assets);
                report.Liabilities = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Liabilities);
                report.Equity = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCorrent.Equity);
            }

            ApmHelper.StopSpan(span);
            return report;
        }

        /// <summary>
        /// Converts by serializing to JSON and deserializing into T, so properties are matched by
        /// name. Properties that T lacks are dropped, and those that S lacks get default values.
        /// The result is a new object graph.
        /// </summary>
        private T _castChild<S, T>(S parent)
        {
            var json = JsonConvert.SerializeObject(parent);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Builds a single-period balance sheet as of the end of the period chosen by filterBy and
        /// value.
        /// </summary>
        public BalanceSheetReport GetReport(FilterBy filterBy, string value, int maxDepth, bool showZero = true)
        {
            var span = ApmHelper.GetSpan($"{nameof(BalanceSheetLogic)}:{nameof(GetReport)}");

            var asOfDate = GetEndOfPeriodDate(filterBy, value);
            // The retained-earnings calculation below uses the date of the preceding period.
            var previousDate = GetPreviousPeriodDate(filterBy, value);

            var accountingReports = MakeData(asOfDate, showZero);
            var assets = accountingReports.Where(c => c.Category == ChartOfAccountCategory.Asset).ToList();
            var liabilities = accountingReports.Where(c => c.Category == ChartOfAccountCategory.Liability).ToList();
            var equity = accountingReports.Where(c => c.Category == ChartOfAccountCategory.Equity).ToList();
            var depth = 0;
            var report = new BalanceSheetReport(filterBy, asOfDate);

            // A Thai culture selects the local company name, and any other culture selects the
            // foreign name. A blank result falls back to the local name.
            var language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            report.CompanyName = language == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign;
            if (string.IsNullOrWhiteSpace(report.CompanyName))
            {
                report.CompanyName = _currentProfile.Company.NameLocal;
            }


            decimal retainedEarning = decimal.Zero;
            // If no mapping with this system code exists for the company, or the balances have no
            // matching row, retainedEarning stays zero. In that case the row keeps the balance
            // MakeData gave it.
            var retainedEarningsSummary = _systemChartOfAccountHandler.Find(c => c.SystemCode == 142 && c.CompanyId == _currentProfile.Company.Id);
            if (retainedEarningsSummary != null)
            {
                var chartOfAccountSumByDate = accountingReports.Where(c => c.ChartOfAccountId == retainedEarningsSummary.ChartOfAccountId).FirstOrDefault();
                if (chartOfAccountSumByDate != null)
                {
                    // Retained earnings up to the previous period are added to net profit for the
                    // selected period. For example, 10,000 plus 2,500 gives 12,500. The category
                    // lists hold the same row objects as accountingReports, so assigning Value
                    // here also changes the row inside whichever category contains it.
                    retainedEarning = GetRetainedEarning(previousDate) + GetNetProfit(filterBy, value);
                    chartOfAccountSumByDate.Value = retainedEarning;
                }
            }



            // Assets
            var assetList = assets.Where(c => c.Depth == depth).ToList();
            // Assets store the list GetNode returns. Liabilities and equity below store their own
            // depth-0 list and discard the return value.
            var assetNodes = GetNode(assetList, assets, depth, maxDepth, showZero);
            report.Assets = assetNodes;

            // Liability
            depth = 0;
            var liabilityList = liabilities.Where(c => c.Depth == depth).ToList();
            GetNode(liabilityList, liabilities, depth, maxDepth, showZero);
            report.Liabilities = liabilityList;

            // Equity
            depth = 0;
            var equityList = equity.Where(c => c.Depth == depth).ToList();
            GetNode(equityList, equity, depth, maxDepth, showZero);
            report.Equity = equityList;

            // Each total is the Value of the first top-level node, or 0 when the list is empty.
            // Any further top-level nodes are not counted.
            report.TotalAssets = report.Assets.FirstOrDefault() == null ? 0 : report.Assets.First().Value;
            report.TotalLiabilities = report.Liabilities.FirstOrDefault() == null ? 0 : report.Liabilities.First().Value;
            report.TotalEquity = report.Equity.FirstOrDefault() == null ? 0 : report.Equity.First().Value;
            // For example, liabilities of 800 plus equity of 700 give 1500.
            report.TotalLiabilitiesWithEquity = report.TotalLiabilities + report.TotalEquity;

            ApmHelper.StopSpan(span);
            return report;
        }

        /// <summary>
        /// Loads the charts selected by _assetsLiabilitiesEquity, fetches their balances as of date
        /// by chart id, and combines the charts and balances into report rows.
        /// </summary>
        public override List<AccountingReportModel> MakeData(DateTime date, bool showZero)
        {
            var span = ApmHelper.GetSpan($"{nameof(BalanceSheetLogic)}:{nameof(MakeData)}");
            var Nodes = GetChartOfAccounts(_assetsLiabilitiesEquity);

            var chartId = Nodes.Select(s => s.Id).ToList();
            var results = FindBalanceOfCharts(chartId, date);

            var accountingModels = FindBalanceOfChartOfAccounts(Nodes, results);

            ApmHelper.StopSpan(span);
            return accountingModels;
        }

    }
}

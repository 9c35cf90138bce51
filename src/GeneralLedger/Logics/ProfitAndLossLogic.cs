/*
 * Builds profit-and-loss reports for the current company from approved general journal entries
 * within a date range. GetReport resolves the range and calls MakeData to sum book-of-account
 * amounts onto chart-of-account nodes. It then splits those rows into a revenue tree and an
 * expense tree with GetNode, and takes each tree's first root value as that section's total.
 * GetReportWithCompare calls GetReport once, or twice when comparing, and turns the rows into
 * compare models through a JSON round trip. Each public method opens an APM span and stops it just
 * before returning.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Dallanix.Logic.GeneralLedger.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger.Logics
{
    /// <summary>
    /// Profit-and-loss report logic that relies on the base class for date ranges, chart-of-account
    /// lookups, book-of-account queries and per-account sums.
    /// </summary>
    public class ProfitAndLossLogic : BaseAccountingReportLogics
    {
        public ProfitAndLossLogic(ICurrentProfile currentProfile, FiscalYearLogic fiscalYearLogic, IDataHandler<ChartOfAccount> chartOfAccountHandler, BookOfAccountMongoHandler bookOfAccountMongoHandler, IDataHandler<JournalEntry> journalEntryHandler, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler) : base(currentProfile, fiscalYearLogic, chartOfAccountHandler, bookOfAccountMongoHandler, journalEntryHandler, systemChartOfAccountHandler)
        {
        }

        /// <summary>
        /// The header dates come from value, or from valueCompare for the compare period.
        /// Differences are current minus compare: for example, NetProfit 1200 and NetProfitCompare
        /// 1000 give NetProfitDifference 200. Without useCompare, only the current figures and rows
        /// are filled.
        /// </summary>
        public ProfitAndLossReportCompare GetReportWithCompare(FilterBy filterBy, string value, bool useCompare, string valueCompare, int maxDepth, bool showZero = true)
        {
            var span = Helpers.ApmHelper.GetSpan(nameof(ProfitAndLossLogic) + ":" + nameof(GetReportWithCompare));
            DateTime endDate;
            DateTime beginDate;
            MakeDateRangeExpression(filterBy, value, out beginDate, out endDate);
            // These are set to now only so they are definitely assigned; they keep that value
            // unless useCompare replaces them.
            DateTime beginDateCompare = DateTime.Now;
            DateTime endDateCompare = DateTime.Now;
            if (useCompare)
            {
                MakeDateRangeExpression(filterBy, valueCompare, out beginDateCompare, out endDateCompare);
            }

            var profitAndLossReport = new ProfitAndLossReportCompare(filterBy, beginDate, endDate, useCompare, beginDateCompare, endDateCompare);

            // GetReport resolves the same date range again internally; the dates above only feed
            // the report header.
            var report = GetReport(filterBy, value, maxDepth, showZero);
            profitAndLossReport.CompanyName = report.CompanyName;
            profitAndLossReport.NetProfit = report.NetProfit;
            profitAndLossReport.TotalRevenue = report.TotalRevenue;
            profitAndLossReport.TotalExpenses = report.TotalExpenses;
            profitAndLossReport.CompanyName = report.CompanyName;

            if (useCompare)
            {
                var reportCompare = GetReport(filterBy, valueCompare, maxDepth, showZero);
                profitAndLossReport.NetProfitCompare = reportCompare.NetProfit;
                profitAndLossReport.TotalRevenueCompare = reportCompare.TotalRevenue;
                profitAndLossReport.TotalExpensesCompare = reportCompare.TotalExpenses;
                profitAndLossReport.NetProfitDifference = profitAndLossReport.NetProfit - profitAndLossReport.NetProfitCompare;
                // The percentage comes from the DifferencePercent extension, applied to the
                // current value with the compare value as its argument.
                profitAndLossReport.NetProfitDifferencePercent = profitAndLossReport.NetProfit.DifferencePercent(profitAndLossReport.NetProfitCompare);
                profitAndLossReport.TotalRevenueDifference = profitAndLossReport.TotalRevenue - profitAndLossReport.TotalRevenueCompare;
                profitAndLossReport.TotalRevenueDifferencePercent = profitAndLossReport.TotalRevenue.DifferencePercent(profitAndLossReport.TotalRevenueCompare);
                profitAndLossReport.TotalExpensesDifference = profitAndLossReport.TotalExpenses - profitAndLossReport.TotalExpensesCompare;
                profitAndLossReport.TotalExpensesDifferencePercent = profitAndLossReport.TotalExpenses.DifferencePercent(profitAndLossReport.TotalExpensesCompare);
                // Both period lists are converted into compare models and then combined by
                // ConcatAndGroup, current list first.
                profitAndLossReport.Revenue = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(report.Revenue).ConcatAndGroup(_castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCompare.Revenue));
                profitAndLossReport.Expenses = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(report.Expenses).ConcatAndGroup(_castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(reportCompare.Expenses));
            }
            else
            {
                profitAndLossReport.Revenue = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(report.Revenue);
                profitAndLossReport.Expenses = _castChild<List<AccountingReportModel>, List<AccountingReportModelCompare>>(report.Expenses);
            }
            Helpers.ApmHelper.StopSpan(span);
            return profitAndLossReport;
        }

        /// <summary>
        /// Converts by serializing parent to JSON and deserializing it as T, so members are matched
        /// by name and the result is a new object graph separate from parent. Members of T with no
        /// counterpart in the JSON keep their defaults.
        /// </summary>
        private T _castChild<S, T>(S parent)
        {
            var serializeOptions = JsonConvert.SerializeObject(parent);
            return JsonConvert.DeserializeObject<T>(serializeOptions);
        }

        /// <summary>
        /// Returns the report for one period. Revenue and Expenses hold only depth-0 rows, with
        /// deeper rows attached by GetNode up to maxDepth.
        /// </summary>
        public ProfitAndLossReport GetReport(FilterBy filterBy, string value, int maxDepth, bool showZero = true)
        {
            var span = Helpers.ApmHelper.GetSpan(nameof(ProfitAndLossLogic) + ":" + nameof(GetReport));
            DateTime endDate;
            DateTime beginDate;
            // Get beginDate and endDate from filterBy
            var expression = MakeDateRangeExpression(filterBy, value, out beginDate, out endDate);

            var data = MakeData(expression, beginDate, endDate, showZero);

            // Rows in any other category are dropped from the report.
            var revenues = data.Where(c => c.Category == ChartOfAccountCategory.REVENUES).ToList();
            var expenseses = data.Where(c => c.Category == ChartOfAccountCategory.EXPENSES).ToList();

            var depth = 0;

            var profitAndLossReport = new ProfitAndLossReport(filterBy, beginDate, endDate);
            var cultureName = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            // A Thai UI culture selects the company's local name and any other culture selects the
            // foreign name. An empty or blank result falls back to the local name.
            profitAndLossReport.CompanyName = (cultureName == "th") ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign;
            if (string.IsNullOrWhiteSpace(profitAndLossReport.CompanyName))
                profitAndLossReport.CompanyName = _currentProfile.Company.NameLocal;

            // Depth-0 rows are the roots. GetNode receives them along with the full revenue list,
            // maxDepth and showZero, and the roots list becomes the section.
            var revenueModels = revenues.Where(c => c.Depth == depth).ToList();
            GetNode(revenueModels, revenues, depth, maxDepth, showZero);
            profitAndLossReport.Revenue = revenueModels;

            // Reset so the expense pass starts from the roots as well.
            depth = 0;
            var expenseModels = expenseses.Where(c => c.Depth == depth).ToList();
            GetNode(expenseModels, expenseses, depth, maxDepth, showZero);
            profitAndLossReport.Expenses = expenseModels;
            // Each total is the first root's Value, or 0 when the section is empty. For example,
            // revenue 5000 and expenses 3200 give a NetProfit of 1800.
            profitAndLossReport.TotalRevenue = profitAndLossReport.Revenue.FirstOrDefault() != null ? profitAndLossReport.Revenue.First().Value : 0;
            profitAndLossReport.TotalExpenses = profitAndLossReport.Expenses.FirstOrDefault() != null ? profitAndLossReport.Expenses.First().Value : 0;
            profitAndLossReport.NetProfit = profitAndLossReport.TotalRevenue - profitAndLossReport.TotalExpenses;
            Helpers.ApmHelper.StopSpan(span);
            return profitAndLossReport;
        }

        /// <summary>
        /// Sums book-of-account amounts for journals that touch the profit-and-loss accounts and
        /// maps those sums onto the revenue and expense chart nodes.
        /// </summary>
        public List<AccountingReportModel> MakeData(System.Linq.Expressions.Expression<Func<BookOfAccount, bool>> expression, DateTime beginDate, DateTime endDate, bool showZero)
        {
            var span = Helpers.ApmHelper.GetSpan(nameof(ProfitAndLossLogic) + ":" + nameof(MakeData));

            // Get COAs
            var nodes = GetChartOfAccounts(_revenueExpenses);
            // The system entry with SystemCode 200 names the chart-of-account folder whose range
            // bounds the accounts gathered below.
            var profitAndLossFolder = _systemChartOfAccountHandler.Find(s => s.CompanyId == _currentProfile.Company.Id && s.SystemCode == 200);
            var profitAndLossFolderId = _chartOfAccountHandler.Find(c => c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id && profitAndLossFolder.ChartOfAccountId == c.Id);

            // Only non-folder accounts strictly inside the folder's Left/Right range are kept. For
            // example, with a folder at Left 10 and Right 30, an account at Left 12 and Right 13
            // is included.
            var profitAndLossCoaIds = _chartOfAccountHandler.FindList(c => c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id && c.IsFolder == false
                && c.Left > profitAndLossFolderId.Left && c.Right < profitAndLossFolderId.Right).Select(c => c.Id).ToArray();


            // Both ends of the date range are inclusive, and only approved general journal entries
            // of the current company are included.
            var journalIds = _journalEntryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.DocumentType == DocumentTypes.GeneralJournal 
            && c.Status == JournalEntryStatus.APPROVED && c.DocumentDate >= beginDate && c.DocumentDate <= endDate)
                .Select(s => s.Id)
                .ToList();

            // get books of account from journals
            var allBooks = GetBookOfAccounts(journalIds, expression);
            // This narrows the list to journals with at least one line on those accounts. A
            // journal is listed once per matching line, so an id can repeat.
            journalIds = allBooks.Where(b => profitAndLossCoaIds.Contains(b.ChartOfAccountId))
                .Select(a => a.JournalEntryId)
                .ToList();

            var journalIdsForProfitAndLoss = new List<long>();
            if (journalIds.Count > 0)
            {
                // A journal qualifies when any of its lines posts to a revenue or expense account.
                // A repeated id in journalIds is checked and added again each time it appears.
                foreach (var journalid in journalIds)
                {
                    var books = allBooks.Where(a => a.JournalEntryId == journalid).ToList();
                    if (books.Count > 0)
                    {
                        var isProfitAndLoss = books.Where(b => b.ChartOfAccount.Category == ChartOfAccountCategory.REVENUES
                            || b.ChartOfAccount.Category == ChartOfAccountCategory.EXPENSES).ToList();

                        if (isProfitAndLoss.Count > 0)
                            journalIdsForProfitAndLoss.Add(journalid);
                    }

                }
            }

            // find profit and loss
            var resultFindSum = FindSumGroupByChartofAccountDebitrCredit(beginDate, endDate, journalIdsForProfitAndLoss.ToArray());

            // The sums are placed onto the revenue and expense nodes loaded at the start, and the
            // resulting rows are returned to GetReport.
            var data = FindSumValueOfChartOfAccounts(nodes, resultFindSum);
            Helpers.ApmHelper.StopSpan(span);
            return data;
        }
    }
}

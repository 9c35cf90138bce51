/*
 * Provides shared ledger queries and period date arithmetic for accounting reports, scoped to the
 * company held in _currentProfile. Figures come from posted book-of-account records in MongoDB,
 * either as the latest stored running balance per chart of account up to a date or as summed debit
 * and credit movements over a range. Charts of accounts are read as a nested-set tree (Left/Right)
 * and turned into Node rows with a depth. Those rows are joined to book records by chart id to
 * produce AccountingReportModel rows, which GetNode assembles into a report tree that rolls values
 * up from children. Most methods wrap their work in an APM span opened by ApmHelper.GetSpan and
 * stopped before returning.
 */
using Dallanix.Data;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.GeneralLedger.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics.Interfaces;
using MongoDB.Driver;
using Dallanix.Data.Handlers;
using System.Linq.Expressions;
using Elastic.Apm.Api;

namespace Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics
{
    /// <summary>
    /// Derived report logics build on these helpers; the MakeData overloads are the entry points
    /// they override.
    /// </summary>
    public abstract class BaseAccountingReportLogics : IAccountingReportLogic
    {
        #region â–  Fields â– 

        protected ICurrentProfile _currentProfile;
        protected IDataHandler<ChartOfAccount> _chartOfAccountHandler;
        protected BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        protected IDataHandler<JournalEntry> _journalEntryHandler;
        protected IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;
        protected FiscalYearLogic _fiscalYearLogic;

        /// <summary>
        /// Categories whose balance FindBalanceOfChartOfAccounts copies into DebitValue.
        /// </summary>
        protected List<ChartOfAccountCategory> _debitCategories = new List<ChartOfAccountCategory>()
        {
            ChartOfAccountCategory.Asset,
            ChartOfAccountCategory.Expense
        };

        /// <summary>
        /// Categories whose balance FindBalanceOfChartOfAccounts copies into CreditValue; Revenue
        /// is here, while Expense is in the debit list.
        /// </summary>
        protected List<ChartOfAccountCategory> _creditCategories = new List<ChartOfAccountCategory>()
        {
            ChartOfAccountCategory.Liability,
            ChartOfAccountCategory.Equity,
            ChartOfAccountCategory.Revenue
        };

        protected List<ChartOfAccountCategory> _assetsLiabilitiesEquity = new List<ChartOfAccountCategory>()
        {
            ChartOfAccountCategory.Asset,
            ChartOfAccountCategory.Liability,
            ChartOfAccountCategory.Equity
        };

        /// <summary>
        /// The profit-and-loss categories, used by GetRetainedEarning and GetNetProfit to load the
        /// revenue and expense charts.
        /// </summary>
        protected List<ChartOfAccountCategory> _revenueExpenses = new List<ChartOfAccountCategory>()
        {
            ChartOfAccountCategory.Revenue,
            ChartOfAccountCategory.Expense
        };

        #endregion

        #region â–  Constructor â– 

        public BaseAccountingReportLogics(ICurrentProfile currentProfile,
                                      FiscalYearLogic fiscalYearLogic,
                                      IDataHandler<ChartOfAccount> chartOfAccountHandler,
                                      BookOfAccountMongoHandler bookOfAccountMongoHandler,
                                      IDataHandler<JournalEntry> journalEntryHandler,
                                      IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler)
        {
            _currentProfile = currentProfile;
            _fiscalYearLogic = fiscalYearLogic;
            _chartOfAccountHandler = chartOfAccountHandler;
            _bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            _journalEntryHandler = journalEntryHandler;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
        }

        #endregion

        #region â–  Methods â– 

        /// <summary>
        /// Delegates the whole query to the Mongo handler, passing the current company's id and the
        /// cut-off date.
        /// </summary>
        public List<BookOfAccount> FindBalance(DateTime dateAt)
        {
            var bookCharts = new List<BookOfAccount>();

            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindBalanceOfCharts");
            bookCharts = _bookOfAccountMongoHandler.FindBalance(_currentProfile.Company.Id, dateAt);
            ApmHelper.StopSpan(apmSpan_SG);

            return bookCharts;
        }

        /// <summary>
        /// Runs one database query per id, so the cost grows with the list. The result keeps the
        /// order of chartOfAccountIds, and an id with no posted records still yields an entry, with
        /// a zero balance.
        /// </summary>
        public List<BookOfAccount> FindBalanceOfCharts(List<long> chartOfAccountIds, DateTime fiscalYearEnd)
        {
            var bookCharts = new List<BookOfAccount>();

            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindBalanceOfCharts");
            bookCharts = chartOfAccountIds.Select(chartOfAccountId => FindBalanceOfChart(_currentProfile.Company.Id, chartOfAccountId, fiscalYearEnd)).ToList();
            ApmHelper.StopSpan(apmSpan_SG);

            return bookCharts;
        }

        /// <summary>
        /// Reads the running balance stored on the most recent posted record for one chart on or
        /// before fiscalYearEnd; it does not sum movements. When no record matches, it returns a
        /// zero-balance entry with JournalEntryId 0 and RowNumber 0.
        /// </summary>
        public BookOfAccount FindBalanceOfChart(long companyId, long chartOfAccountId, DateTime fiscalYearEnd)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindBalanceOfChart");

            var collectionName = MongoDBCollection.BookOfAccount.ToString();
            var bookCollection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(collectionName);

            var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
            filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.ChartOfAccountId, chartOfAccountId);
            filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Posted);
            // Lte keeps records posted exactly at fiscalYearEnd.
            filter &= Builders<BookOfAccount>.Filter.Lte(eq => eq.PostedDate, fiscalYearEnd);

            // Tie-breaking order for records posted at the same time: the later approval wins,
            // then the higher journal entry id, then the higher row number. For example, two
            // records posted on the same day with the same approval time, in journal entries 41
            // and 57, resolve to entry 57.
            var sortByBalanceDate = Builders<BookOfAccount>.Sort.Descending(s => s.PostedDate)
                                                               .Descending(s => s.ApprovedOn)
                                                               .Descending(s => s.JournalEntryId)
                                                               .Descending(s => s.RowNumber);
            // The sort and Limit(1) run on the server, so only the single latest record is
            // fetched.
            var last = bookCollection.Aggregate().Match(filter).Sort(sortByBalanceDate).Limit(1).FirstOrDefault();
            var result = new BookOfAccount()
            {
                ChartOfAccountId = chartOfAccountId,
                Balance = 0,
                JournalEntryId = 0,
                RowNumber = default(int)
            };
            if (last != null)
            {
                ApmHelper.StopSpan(apmSpan_SG);
                // Only the chart id, balance, journal entry id and row number are carried over;
                // every other field of the returned record keeps its default.
                return new BookOfAccount()
                {
                    ChartOfAccountId = chartOfAccountId,
                    Balance = last.Balance,
                    JournalEntryId = last.JournalEntryId,
                    RowNumber = last.RowNumber,
                };
            }
            ApmHelper.StopSpan(apmSpan_SG);

            return result;
        }

        /// <summary>
        /// The excluded journal entry ids are optional; with none given, every entry in the range
        /// counts. The grouping and summing are done by the handler's SumChartOfAccount.
        /// </summary>
        public List<BookOfAccount> FindSumGroupByChartofAccountDebitrCredit(DateTime startDate, DateTime endDate, params long[] excludeJournalEntryId)
        {
            var bookOfAccounts = new List<BookOfAccount>();

            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindSumGroupByChartofAccountDebitrCredit");
            bookOfAccounts = _bookOfAccountMongoHandler.SumChartOfAccount(_currentProfile.Company.Id, startDate, endDate, excludeJournalEntryId);
            ApmHelper.StopSpan(apmSpan_SG);

            return bookOfAccounts;
        }

        public List<JournalEntry> GetJournalEntries()
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetJournalEntries");
            // Only entries with Approved status for the current company are returned.
            var journalEntries = _journalEntryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.Status == JournalEntryStatus.Approved).ToList();
            ApmHelper.StopSpan(apmSpan_SG);
            return journalEntries;
        }


        public List<BookOfAccount> GetBookOfAccounts(List<long> journalEntryIds, Expression<Func<BookOfAccount, bool>> exp)
        {
            var bookOfAccounts = new List<BookOfAccount>();

            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetBookOfAccounts");
            // The caller's predicate is ANDed with a membership test on JournalEntryId, which the
            // MongoDB driver translates to an $in filter, so an empty id list matches no records.
            var filter = Builders<BookOfAccount>.Filter.Where(exp) & Builders<BookOfAccount>.Filter.Where(c => journalEntryIds.Contains(c.JournalEntryId));
            bookOfAccounts = _bookOfAccountMongoHandler.FindList(filter);
            ApmHelper.StopSpan(apmSpan_SG);

            return bookOfAccounts;
        }

        /// <summary>
        /// Loads the company's non-deleted charts in the given categories and flattens them into
        /// depth-annotated nodes in tree order. The nested-set query pairs every chart with every
        /// chart (a cross join via 1 equals 1) and keeps the pairs whose node Left falls inside the
        /// parent's Left..Right, the node itself included. Grouping by node then counts its
        /// ancestors plus itself, so Depth is that count minus one. For example, a root spanning
        /// 1..10, a child spanning 2..5 and a grandchild spanning 3..4 give the grandchild three
        /// matches and Depth 2. The pairing is quadratic in the number of charts.
        /// </summary>
        public List<Node> GetChartOfAccounts(List<ChartOfAccountCategory> categories)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetChartOfAccounts");
            var chartOfAccounts = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && categories.Contains(c.Category) && c.IsDelete == false).ToList();
            // The two-letter language of the current thread's culture decides the display name
            // below.
            var lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();

            var treeNodes = (from a in (from parent in chartOfAccounts
                                        join node in chartOfAccounts
                                        on 1 equals 1
                                        where node.Left >= parent.Left
                                        && node.Left <= parent.Right
                                        select new { parent = parent, node = node })
                             group a.node by a.node.Id into nodeGroup
                             orderby nodeGroup.FirstOrDefault().Left
                             select new Node
                             {
                                 // Under a Thai culture, or when no foreign name is stored, the
                                 // local name is shown; otherwise the foreign name is used.
                                 // IsControlAccount is taken from the chart's IsFolder flag.
                                 Id = nodeGroup.FirstOrDefault().Id,
                                 Code = nodeGroup.FirstOrDefault().Code,
                                 Name = lang == "th" || String.IsNullOrEmpty(nodeGroup.FirstOrDefault().NameForeign) ? nodeGroup.FirstOrDefault().NameLocal : nodeGroup.FirstOrDefault().NameForeign,
                                 Depth = nodeGroup.Count() - 1,
                                 Category = nodeGroup.FirstOrDefault().Category,
                                 IsControlAccount = nodeGroup.FirstOrDefault().IsFolder
                             }).ToList();

            // Left and Right are copied in a second pass because the grouped projection does not
            // set them, and GetNode later depends on them to find descendants.
            treeNodes.ForEach(node =>
            {
                node.Left = chartOfAccounts.Where(c => c.Id == node.Id).Select(s => s.Left).FirstOrDefault();
                node.Right = chartOfAccounts.Where(c => c.Id == node.Id).Select(s => s.Right).FirstOrDefault();
            });

            ApmHelper.StopSpan(apmSpan_SG);
            return treeNodes;
        }

        /// <summary>
        /// Maps a filter kind and its string value to the last day of the selected period. Year,
        /// month and quarter values are parsed with int.Parse and dates with the yyyy-MM-dd format,
        /// so malformed input throws instead of returning a default.
        /// </summary>
        protected DateTime GetEndOfPeriodDate(FilterBy filterBy, string value)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetEndOfPeriodDate");
            DateTime newVal;
            switch (filterBy)
            {
                case FilterBy.FiscalYear:
                    // FiscalYear is handled as a calendar year ending on day 31 of month 12,
                    // without consulting FiscalYearLogic.
                    var year = int.Parse(value);
                    newVal = new DateTime(year, 12, 31);
                    break;
                case FilterBy.FiscalPeriod:
                    // For FiscalPeriod, the value is parsed as an integer and handed to
                    // GetFiscalYear, and that record's EndPeriod is returned.
                    var fiscalYear = _fiscalYearLogic.GetFiscalYear(int.Parse(value));
                    newVal = fiscalYear.EndPeriod;
                    break;
                case FilterBy.Month:
                    // The value is expected as year-month, split on the dash.
                    var ym = value.Split('-');
                    var currentYear = int.Parse(ym[0]);
                    var currentMonth = int.Parse(ym[1]);
                    // DaysInMonth accounts for leap years, so month 2 ends on day 29 in a leap
                    // year and day 28 otherwise.
                    newVal = new DateTime(currentYear, currentMonth, DateTime.DaysInMonth(currentYear, currentMonth));
                    break;
                case FilterBy.Quarter:
                    var yq = value.Split('-');
                    var affixYear = int.Parse(yq[0]);
                    var quarter = int.Parse(yq[1]);
                    // Quarter q starts in month (q-1)*3+1; quarter 3 starts in month 7, and adding
                    // three months then stepping back one day lands on day 30 of month 9.
                    var affixDate = new DateTime(affixYear, (quarter - 1) * 3 + 1, 1);
                    newVal = affixDate.AddMonths(3).AddDays(-1);
                    break;
                case FilterBy.BetweenDate:
                    var dateFormat = "yyyy-MM-dd";
                    // BetweenDate passes only the end of the range, which is returned as parsed.
                    newVal = DateTime.ParseExact(value, dateFormat, null);
                    break;
                case FilterBy.AsAtDate:
                    var dateFormatAsAtDate = "yyyy-MM-dd";
                    // A null format provider makes ParseExact use the current culture.
                    var d = DateTime.ParseExact(value, dateFormatAsAtDate, null);
                    newVal = d.Date;
                    break;
                default:
                    // An unrecognised filter yields DateTime.MinValue.
                    newVal = default(DateTime);
                    break;
            }
            ApmHelper.StopSpan(apmSpan_SG);

            return newVal;
        }

        /// <summary>
        /// Works out the start and end of the selected period through the out parameters and
        /// returns a predicate for the current company's posted records dated within them.
        /// GetNetProfit uses only the out dates.
        /// </summary>
        protected Expression<Func<BookOfAccount, bool>> MakeDateRangeExpression(FilterBy filterBy, string value, out DateTime beginDate, out DateTime endDate)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:MakeDateRangeExpression");
            switch (filterBy)
            {
                case FilterBy.FiscalYear:
                    var year = int.Parse(value);
                    // FiscalYear spans the calendar year from day 1 of month 1 to day 31 of month
                    // 12.
                    beginDate = new DateTime(year, 1, 1);
                    endDate = new DateTime(year, 12, 31);
                    break;
                case FilterBy.FiscalPeriod:
                    var fiscalYearId = int.Parse(value);
                    var fiscalYear = _fiscalYearLogic.GetFiscalYear(fiscalYearId);
                    beginDate = fiscalYear.BeginPeriod;
                    endDate = fiscalYear.EndPeriod;
                    break;
                case FilterBy.Month:
                    var ym = value.Split('-');
                    var currentYear = int.Parse(ym[0]);
                    var currentMonth = int.Parse(ym[1]);

                    beginDate = new DateTime(currentYear, currentMonth, 1);
                    // Stepping one month forward from day 1 and back one day gives the month's
                    // last day, leap years included.
                    endDate = beginDate.AddMonths(1).AddDays(-1);
                    break;
                case FilterBy.Quarter:
                    var yq = value.Split('-');
                    var affixYear = int.Parse(yq[0]);
                    var quarter = int.Parse(yq[1]);
                    beginDate = new DateTime(affixYear, (quarter - 1) * 3 + 1, 1);
                    endDate = beginDate.AddMonths(3).AddDays(-1);
                    break;
                case FilterBy.BetweenDate:
                    var toDateValue = value;
                    var toDateFormat = "yyyy-MM-dd";
                    // For BetweenDate and AsAtDate, the value is the end of the range and the
                    // start is the BeginPeriod of the fiscal year that contains it.
                    endDate = DateTime.ParseExact(toDateValue, toDateFormat, null);
                    var endDateFiscalYear = _fiscalYearLogic.GetFiscalYear(endDate.Year);
                    // GetFiscalYear is called with the calendar year of the end date. When the end
                    // date's month comes after that record's EndPeriod month, the following year's
                    // record is used instead. For example, with a fiscal year ending in month 6,
                    // an end date in month 9 of year Y is looked up under Y+1. Only month numbers
                    // are compared.
                    if (endDate.Month > endDateFiscalYear.EndPeriod.Month)
                    {
                        endDateFiscalYear = _fiscalYearLogic.GetFiscalYear(endDate.AddYears(1).Year);
                    }
                    beginDate = endDateFiscalYear.BeginPeriod;
                    break;
                case FilterBy.AsAtDate:
                    var dateValue = value;
                    var dateFormat = "yyyy-MM-dd";
                    endDate = DateTime.ParseExact(dateValue, dateFormat, null);
                    var asAtDateFiscalYear = _fiscalYearLogic.GetFiscalYear(endDate.Year);
                    if (endDate.Month > asAtDateFiscalYear.EndPeriod.Month)
                    {
                        asAtDateFiscalYear = _fiscalYearLogic.GetFiscalYear(endDate.AddYears(1).Year);
                    }
                    beginDate = asAtDateFiscalYear.BeginPeriod;
                    break;
                default:
                    // An unrecognised filter leaves both dates at DateTime.MinValue.
                    beginDate = endDate = default(DateTime);
                    break;
            }

            // The out parameters are copied to locals because C# does not allow a lambda to
            // capture out parameters.
            var beginDate2 = beginDate;
            var endDate2 = endDate;

            // Both bounds are inclusive, and records without a PostedDate are excluded. The
            // company id is read through _currentProfile when the expression is evaluated, not
            // when it is built.
            Expression<Func<BookOfAccount, bool>> expression = (c => c.CompanyId == _currentProfile.Company.Id && c.BookOfAccountStatus == BookOfAccountStatus.Posted && c.PostedDate.HasValue && (c.PostedDate >= beginDate2 && c.PostedDate <= endDate2));

            ApmHelper.StopSpan(apmSpan_SG);
            return expression;

        }

        /// <summary>
        /// Returns the last day before the selected period begins. The report uses it as the
        /// cut-off for the opening or comparison balance.
        /// </summary>
        protected DateTime GetPreviousPeriodDate(FilterBy filterBy, string value)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetPreviousPeriodDate");
            DateTime newVal;
            switch (filterBy)
            {
                case FilterBy.FiscalYear:
                    var year = int.Parse(value);
                    // FiscalYear Y maps to day 31 of month 12 of year Y-1.
                    newVal = new DateTime(year - 1, 12, 31);
                    break;
                case FilterBy.FiscalPeriod:
                    var fiscalYear = _fiscalYearLogic.GetFiscalYear(int.Parse(value));
                    newVal = fiscalYear.BeginPeriod.AddDays(-1);
                    break;
                case FilterBy.Month:
                    var ym = value.Split('-');
                    var currentYear = int.Parse(ym[0]);
                    var currentMonth = int.Parse(ym[1]);
                    var endOfDate = new DateTime(currentYear, currentMonth, DateTime.DaysInMonth(currentYear, currentMonth));
                    // AddMonths clamps to the shorter month, so the last day is recomputed
                    // afterwards. Month 4 ends on day 30, stepping back gives day 30 of month 3,
                    // and DaysInMonth then moves it to day 31.
                    endOfDate = endOfDate.AddMonths(-1);
                    newVal = new DateTime(endOfDate.Year, endOfDate.Month, DateTime.DaysInMonth(endOfDate.Year, endOfDate.Month));
                    break;
                case FilterBy.Quarter:
                    var yq = value.Split('-');
                    var affixYear = int.Parse(yq[0]);
                    var quarter = int.Parse(yq[1]);
                    var affixDate = new DateTime(affixYear, (quarter - 1) * 3 + 1, 1);
                    // The day before the quarter's first day; quarter 1 of year Y gives day 31 of
                    // month 12 of year Y-1.
                    newVal = affixDate.AddDays(-1);
                    break;
                case FilterBy.BetweenDate:
                    var dateFormatBetweenDate = "yyyy-MM-dd";
                    var today = DateTime.ParseExact(value, dateFormatBetweenDate, null);
                    var fiscalYearBetweenDate = _fiscalYearLogic.GetFiscalYear(today.Year);
                    // Uses the same fiscal-year rollover rule as MakeDateRangeExpression, so the
                    // result is the day before the fiscal year containing the parsed date begins.
                    if (today.Month > fiscalYearBetweenDate.EndPeriod.Month)
                    {
                        fiscalYearBetweenDate = _fiscalYearLogic.GetFiscalYear(today.AddYears(1).Year);
                    }
                    newVal = fiscalYearBetweenDate.BeginPeriod.AddDays(-1);
                    break;
                case FilterBy.AsAtDate:
                    var dateFormatAsAtdate = "yyyy-MM-dd";
                    var todayTemp = DateTime.ParseExact(value, dateFormatAsAtdate, null);
                    var fiscalYearAsAtDate = _fiscalYearLogic.GetFiscalYear(todayTemp.Year);
                    if (todayTemp.Month > fiscalYearAsAtDate.EndPeriod.Month)
                    {
                        fiscalYearAsAtDate = _fiscalYearLogic.GetFiscalYear(todayTemp.AddYears(1).Year);
                    }
                    // AsAtDate follows the same rule as BetweenDate.
                    newVal = fiscalYearAsAtDate.BeginPeriod.AddDays(-1);
                    break;
                default:
                    newVal = default(DateTime);
                    break;
            }
            ApmHelper.StopSpan(apmSpan_SG);

            return newVal;
        }

        /// <summary>
        /// Computes revenue minus expense from the latest running balance of each revenue and
        /// expense chart on or before date, rather than from movements in a range. For example,
        /// revenue balances of 500 and expense balances of 320 give 180.
        /// </summary>
        protected decimal GetRetainedEarning(DateTime date)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetRetainedEarning");
            var chartOfAccounts = GetChartOfAccounts(_revenueExpenses);
            List<long> chartOfAccountIds = chartOfAccounts.Select(s => s.Id).ToList();
            var bookOfAccounts = FindBalanceOfCharts(chartOfAccountIds, date);
            var chartOfAccountModels = this.FindBalanceOfChartOfAccounts(chartOfAccounts, bookOfAccounts);
            _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && (c.SystemCode == 148 || c.SystemCode == 128 || c.SystemCode == 143));

            // Value here is the stored Balance picked by FindBalanceOfChartOfAccounts, or 0 for
            // charts without posted records.
            var reserveRevenue = chartOfAccountModels.Where(c => c.Category == ChartOfAccountCategory.Revenue).Sum(s => s.Value);
            var reserveExpense = chartOfAccountModels.Where(c => c.Category == ChartOfAccountCategory.Expense).Sum(s => s.Value);
            ApmHelper.StopSpan(apmSpan_SG);
            return reserveRevenue - reserveExpense;
        }

        /// <summary>
        /// Computes revenue minus expense from movements posted within the selected period, using
        /// the dates from MakeDateRangeExpression.
        /// </summary>
        protected decimal GetNetProfit(FilterBy filterBy, string value)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetNetProfit");

            DateTime beginDate, endDate;
            MakeDateRangeExpression(filterBy, value, out beginDate, out endDate);
            var bookOfAccounts = _bookOfAccountMongoHandler.SumChartOfAccount(_currentProfile.Company.Id, beginDate, endDate);
            var chartOfAccounts = GetChartOfAccounts(_revenueExpenses);
            // FindSumValueOfChartOfAccounts signs each movement by category, so credits raise
            // revenue and debits raise expense before the subtraction below.
            var chartOfAccountModels = this.FindSumValueOfChartOfAccounts(chartOfAccounts, bookOfAccounts);
            var reserveRevenue = chartOfAccountModels.Where(c => c.Category == ChartOfAccountCategory.Revenue).Sum(s => s.Value);
            var reserveExpense = chartOfAccountModels.Where(c => c.Category == ChartOfAccountCategory.Expense).Sum(s => s.Value);
            ApmHelper.StopSpan(apmSpan_SG);
            return reserveRevenue - reserveExpense;

        }

        /// <summary>
        /// Recursively attaches children to each node in nodes and rolls their values up to the
        /// parent, mutating the models in place. Membership is decided by nested-set ranges: a
        /// child's Left must fall inside the parent's Left..Right. Below maxDepth, only rows
        /// exactly at depth are taken. From maxDepth on, deeper levels are flattened so that the
        /// tree stops at that depth.
        /// </summary>
        protected List<AccountingReportModel> GetNode(List<AccountingReportModel> nodes, List<AccountingReportModel> allNodes, int depth, int maxDepth = 6, bool showZero = true)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:GetNode");

            List<long> ignoreNodeIds = new List<long>();

            nodes.ForEach((parent) =>
            {
                List<AccountingReportModel> children = null;
                if (depth < maxDepth)
                {
                    // Direct children are the rows at the requested depth inside the parent's
                    // range, ordered by Code.
                    children = allNodes
                                .Where(c => c.Depth == depth && c.Left >= parent.Left && c.Left <= parent.Right)
                                .OrderBy(o => o.Code)
                                .ToList();
                    if (children.Count() >= 1)
                    {
                        parent.Children = children;
                        // The recursion runs first, so each child's value is already rolled up
                        // (and, when zero rows are hidden, zero children already removed from this
                        // list) before the parent sums it.
                        GetNode(parent.Children, allNodes, depth + 1, maxDepth, showZero);
                        parent.Value = children.Sum(s => s.Value);
                    }
                }
                else if (depth >= maxDepth)
                {
                    // At the depth limit, every descendant at depth or deeper is collected, so
                    // values below the limit can still be folded in.
                    children = allNodes
                                .Where(c => c.Depth >= depth && c.Left >= parent.Left && c.Left <= parent.Right)
                                .OrderBy(o => o.Code)
                                .ToList();

                    if (children.Count() >= 1)
                    {
                        if (parent.IsFolder)
                        {
                            // A folder parent takes the sum over all collected descendants across
                            // every level.
                            parent.Value = children.Sum(s => s.Value);
                        }
                        // Only rows at exactly depth become visible children. Each folder among
                        // them is given the sum of its own deeper descendants.
                        var chilrentDepth = children.Where(c => c.Depth == depth).ToList();
                        chilrentDepth.ForEach(l =>
                        {
                            if (l.IsFolder)
                            {
                                l.Value = children.Where(c =>
                                                                c.Depth >= depth + 1 &&
                                                                c.Left >= l.Left &&
                                                                c.Left <= l.Right
                                                            ).OrderBy(o => o.Code).Sum(s => s.Value);
                            }
                        });
                        // When showZero is false, zero-valued children are dropped here because
                        // the recursion does not go further.
                        parent.Children = showZero ? chilrentDepth : chilrentDepth.Where(c => c.Value != decimal.Zero).ToList();
                    }
                }

                // Parents and children that end with a zero value are remembered by chart id for
                // the removal below.
                if (parent.Value == decimal.Zero)
                {
                    ignoreNodeIds.Add(parent.ChartOfAccountId);
                }

                if (parent.Children != null && parent.Children.Count() > 0)
                {
                    ignoreNodeIds.AddRange(parent.Children.Where(c => c.Value == decimal.Zero).Select(s => s.ChartOfAccountId).ToArray());
                }
            });

            if (!showZero)
            {
                // Removal applies to this level's list by ChartOfAccountId. Because the recursive
                // call receives a parent's Children list itself, that call prunes the parent's
                // children in place.
                nodes.RemoveAll(c => ignoreNodeIds.Contains(c.ChartOfAccountId));
            }

            ApmHelper.StopSpan(apmSpan_SG);
            return nodes;
        }

        /// <summary>
        /// Produces one model per chart whose Value is the signed sum of all its joined book
        /// records. Revenue and Equity count credits as positive and debits as negative; every
        /// other category, Liability included, counts debits as positive. For example, a revenue
        /// chart with a credit of 1000 and a debit of 200 gives 800. Charts with no records get 0.
        /// The model is built from the group's first row, which is enough because every row in a
        /// group carries the same chart. Results are ordered by Code.
        /// </summary>
        public List<AccountingReportModel> FindSumValueOfChartOfAccounts(List<Node> chartOfAccounts, List<BookOfAccount> bookOfAccounts)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindSumValueOfChartOfAccounts");
            var chartModels = _getChartWithBookOfAccounts(chartOfAccounts, bookOfAccounts)
                .Select(s => s.Select(r => new AccountingReportModel()
                {
                    ChartOfAccountId = r.ChartOfAccount.Id,
                    Code = r.ChartOfAccount.Code,
                    NameLocal = r.ChartOfAccount.Name,
                    Value = s.Sum(x => x.BookOfAccount == null ? 0 : ((x.ChartOfAccount.Category == ChartOfAccountCategory.Revenue || x.ChartOfAccount.Category == ChartOfAccountCategory.Equity)
                            ? (x.BookOfAccount.DebitCredit == FinancialTransactionType.Credit ? x.BookOfAccount.Value : -x.BookOfAccount.Value)
                            : (x.BookOfAccount.DebitCredit == FinancialTransactionType.Debit ? x.BookOfAccount.Value : -x.BookOfAccount.Value))),
                    Category = r.ChartOfAccount.Category,
                    IsFolder = r.ChartOfAccount.IsControlAccount,
                    ParentId = default(int?),
                    Left = r.ChartOfAccount.Left,
                    Right = r.ChartOfAccount.Right,
                    Depth = r.ChartOfAccount.Depth
                })
                .ToList().FirstOrDefault()).OrderBy(c => c.Code).ToList();
            ApmHelper.StopSpan(apmSpan_SG);
            return chartModels;
        }

        /// <summary>
        /// Produces one model per chart from its single latest book record, chosen by the same
        /// ordering as FindBalanceOfChart, and reports that record's running Balance. The balance
        /// is copied into CreditValue or DebitValue by category, and the other field stays 0. A
        /// chart with no records has only a null-book row, so all three values are 0.
        /// </summary>
        public List<AccountingReportModel> FindBalanceOfChartOfAccounts(List<Node> chartOfAccounts, List<BookOfAccount> bookOfAccounts)
        {
            var apmSpan_SG = ApmHelper.GetSpan("BaseAccountingReportLogics:FindBalanceOfChartOfAccounts");
            var chartModels = _getChartWithBookOfAccounts(chartOfAccounts, bookOfAccounts)
                .Select(s => s
                .OrderByDescending(t => t.BookOfAccount?.PostedDate)
                .ThenByDescending(t => t.BookOfAccount?.ApprovedOn)
                .ThenByDescending(t => t.BookOfAccount?.JournalEntryId)
                .ThenByDescending(t => t.BookOfAccount?.RowNumber)
                .Select(r => new AccountingReportModel()
                {
                    ChartOfAccountId = r.ChartOfAccount.Id,
                    Code = r.ChartOfAccount.Code,
                    NameLocal = r.ChartOfAccount.Name,
                    Category = r.ChartOfAccount.Category,
                    Value = r.BookOfAccount != null ? r.BookOfAccount.Balance : 0,
                    CreditValue = r.BookOfAccount != null && _creditCategories.Contains(r.ChartOfAccount.Category) ? r.BookOfAccount.Balance : 0,
                    DebitValue = r.BookOfAccount != null && _debitCategories.Contains(r.ChartOfAccount.Category) ? r.BookOfAccount.Balance : 0,
                    IsFolder = r.ChartOfAccount.IsControlAccount,
                    ParentId = default(int?),
                    Left = r.ChartOfAccount.Left,
                    Right = r.ChartOfAccount.Right,
                    Depth = r.ChartOfAccount.Depth
                })
                .FirstOrDefault()).OrderBy(c => c.Code).ToList();
            ApmHelper.StopSpan(apmSpan_SG);
            return chartModels;
        }

        /// <summary>
        /// Left-joins charts to book records by chart id and groups the rows per chart. A chart
        /// with matches yields one row per record; a chart without any yields a single row whose
        /// BookOfAccount is null, so every chart appears once. Groups follow the order of
        /// chartOfAccounts, and a duplicated chart id collapses into one group.
        /// </summary>
        protected IEnumerable<IGrouping<long, ChartWithBookAccounts>> _getChartWithBookOfAccounts(List<Node> chartOfAccounts, List<BookOfAccount> bookOfAccounts)
        {
            return (from chart in chartOfAccounts
                    join book in bookOfAccounts on chart.Id equals book.ChartOfAccountId into g
                    from x in g.Select(x => new ChartWithBookAccounts { ChartOfAccount = chart, BookOfAccount = x }).DefaultIfEmpty(new ChartWithBookAccounts { ChartOfAccount = chart, BookOfAccount = null })
                    select x into s
                    group s by s.ChartOfAccount.Id into g
                    select g);
        }

        public virtual List<AccountingReportModel> MakeData(DateTime expression, bool showZero)
        {
            throw new NotImplementedException();
        }

        public virtual List<AccountingReportModel> MakeData(DateTime expression, DateTime begin, DateTime end, DateTime previousExpression, bool showZero, bool showDraft)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

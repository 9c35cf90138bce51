/*
 * Builds a trial balance for the current company from book-of-account entries stored in MongoDB,
 * plus a drill-down of the entries behind a single account line. GetReport and GetJournalEntry
 * turn a filter and its value into period dates through base-class helpers, then read entries
 * through MakeData or FindBooksByChartOfAccount. MakeData merges three things into one row per
 * account: an opening balance as of previousDate for the categories in _assetsLiabilitiesEquity,
 * the debit and credit movement inside the period, and, when asked, draft entries of approved
 * journal entries. In each row the plain fields hold the opening figures, the 2 fields the
 * movement and the 3 fields the closing figures. The drill-down path lists each entry, can attach
 * the source sales or purchase document from the relational store, and for to-date filters rolls
 * the entries up per month with a running balance.
 */
#region Using Directives
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Dallanix.Logic.Helpers;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Data.Models;
#endregion
namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Keeps no state of its own; every query works through the handlers and the current profile
    /// held by BaseAccountingReportLogics.
    /// </summary>
    public class TrialBalanceLogic : BaseAccountingReportLogics
    {
        /// <summary>
        /// Only forwards the profile, the fiscal-year logic and the data handlers to the base
        /// class, which keeps them for the query helpers used below.
        /// </summary>
        public TrialBalanceLogic(ICurrentProfile currentProfile,
            FiscalYearLogic fiscalYearLogic,
            IDataHandler<ChartOfAccount> chartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<JournalEntry> journalEntryHandler,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler) : base(currentProfile, fiscalYearLogic, chartOfAccountHandler, bookOfAccountMongoHandler, journalEntryHandler, systemChartOfAccountHandler)
        {
        }

        /// <summary>
        /// Produces the full trial balance for one period; showZero and showDraft are passed
        /// straight to MakeData, which does all the balance work, and this method only names the
        /// company, totals the columns and splits rows by category.
        /// </summary>
        public TrialBalanceReport GetReport(FilterBy filterBy, string value, bool showZero = true, bool showDraft = false)
        {
            // endDate labels the report, begin and end bound the movement columns, and
            // previousDate is the cut-off for the opening balances; all four come from the same
            // filterBy and value, so they describe one period.
            var endDate = GetEndOfPeriodDate(filterBy, value);
            MakeDateRangeExpression(filterBy, value, out var begin, out var end);
            var previousDate = GetPreviousPeriodDate(filterBy, value);
            var books = MakeData(endDate, begin, end, previousDate, showZero, showDraft);
            var report = new TrialBalanceReport(filterBy, endDate);

            // The company name follows the UI culture: a two-letter Thai culture gets NameLocal
            // and any other culture gets NameForeign.
            var currentCulture = CultureInfo.CurrentCulture;
            var currentTwoLetterISOLanguageName = currentCulture.TwoLetterISOLanguageName.ToLower();
            report.CompanyName = currentTwoLetterISOLanguageName == "th"
                ? _currentProfile.Company.NameLocal
                : _currentProfile.Company.NameForeign;
            // Falls back to the local name when no foreign name is set, so the header is never
            // blank just because a non-Thai culture was picked.
            if(string.IsNullOrWhiteSpace(report.CompanyName)) report.CompanyName = _currentProfile.Company.NameLocal;

            // Totals run over every row MakeData returned, control-account rows included, and use
            // absolute values, so a negative debit still adds to the debit total. For example,
            // debits of 100 and -20 give a total of 120.
            report.TotalDebit = books.Sum(s => Math.Abs(s.DebitValue));
            report.TotalCredit = books.Sum(s => Math.Abs(s.CreditValue));

            // Totals for the period-movement columns, built the same way as the opening totals
            // above.
            report.TotalDebit2 = books.Sum(s => Math.Abs(s.DebitValue2));
            report.TotalCredit2 = books.Sum(s => Math.Abs(s.CreditValue2));

            // Totals for the closing columns, which MakeData has already rounded to two places.
            report.TotalDebit3 = books.Sum(s => Math.Abs(s.DebitValue3));
            report.TotalCredit3 = books.Sum(s => Math.Abs(s.CreditValue3));

            // Each category list leaves out rows marked IsFolder, that is control accounts, and
            // copies debit and credit as absolute values while keeping the signed Value, Value2
            // and Value3.
            report.Assets = books.Where(c => c.Category == ChartOfAccountCategory.Asset && !c.IsFolder).Select(s => new ChartOfAccountItem
            {
                Id = s.ChartOfAccountId,
                Code = s.Code,
                NameLocal = s.NameLocal,
                Value = s.Value,
                DebitValue = Math.Abs(s.DebitValue),
                CreditValue = Math.Abs(s.CreditValue),
                Value2 = s.Value2,
                DebitValue2 = Math.Abs(s.DebitValue2),
                CreditValue2 = Math.Abs(s.CreditValue2),
                Value3 = s.Value3,
                DebitValue3 = Math.Abs(s.DebitValue3),
                CreditValue3 = Math.Abs(s.CreditValue3),
                IsFolder = s.Value2 != decimal.Zero,
            }).ToList();

            // Same projection as the asset list, restricted to liability accounts.
            report.Liabilities = books.Where(c => c.Category == ChartOfAccountCategory.Liability && !c.IsFolder).Select(s => new ChartOfAccountItem
            {
                Id = s.ChartOfAccountId,
                Code = s.Code,
                NameLocal = s.NameLocal,
                Value = s.Value,
                DebitValue = Math.Abs(s.DebitValue),
                CreditValue = Math.Abs(s.CreditValue),
                Value2 = s.Value2,
                DebitValue2 = Math.Abs(s.DebitValue2),
                CreditValue2 = Math.Abs(s.CreditValue2),
                Value3 = s.Value3,
                DebitValue3 = Math.Abs(s.DebitValue3),
                CreditValue3 = Math.Abs(s.CreditValue3),
                IsFolder = s.Value2 != decimal.Zero,
            }).ToList();

            // Same projection as the asset list, restricted to equity accounts.
            report.Equity = books.Where(c => c.Category == ChartOfAccountCategory.Equity && !c.IsFolder).Select(s => new ChartOfAccountItem
            {
                Id = s.ChartOfAccountId,
                Code = s.Code,
                NameLocal = s.NameLocal,
                Value = s.Value,
                DebitValue = Math.Abs(s.DebitValue),
                CreditValue = Math.Abs(s.CreditValue),
                Value2 = s.Value2,
                DebitValue2 = Math.Abs(s.DebitValue2),
                CreditValue2 = Math.Abs(s.CreditValue2),
                Value3 = s.Value3,
                DebitValue3 = Math.Abs(s.DebitValue3),
                CreditValue3 = Math.Abs(s.CreditValue3),
                IsFolder = s.Value2 != decimal.Zero,
            }).ToList();

            // Same projection as the asset list, restricted to revenue accounts.
            report.Revenue = books.Where(c => c.Category == ChartOfAccountCategory.Revenue && !c.IsFolder).Select(s => new ChartOfAccountItem
            {
                Id = s.ChartOfAccountId,
                Code = s.Code,
                NameLocal = s.NameLocal,
                Value = s.Value,
                DebitValue = Math.Abs(s.DebitValue),
                CreditValue = Math.Abs(s.CreditValue),
                Value2 = s.Value2,
                DebitValue2 = Math.Abs(s.DebitValue2),
                CreditValue2 = Math.Abs(s.CreditValue2),
                Value3 = s.Value3,
                DebitValue3 = Math.Abs(s.DebitValue3),
                CreditValue3 = Math.Abs(s.CreditValue3),
                IsFolder = s.Value2 != decimal.Zero,
            }).ToList();

            // Same projection as the asset list, restricted to expense accounts.
            report.Expenses = books.Where(c => c.Category == ChartOfAccountCategory.Expense && !c.IsFolder).Select(s => new ChartOfAccountItem
            {
                Id = s.ChartOfAccountId,
                Code = s.Code,
                NameLocal = s.NameLocal,
                Value = s.Value,
                DebitValue = Math.Abs(s.DebitValue),
                CreditValue = Math.Abs(s.CreditValue),
                Value2 = s.Value2,
                DebitValue2 = Math.Abs(s.DebitValue2),
                CreditValue2 = Math.Abs(s.CreditValue2),
                Value3 = s.Value3,
                DebitValue3 = Math.Abs(s.DebitValue3),
                CreditValue3 = Math.Abs(s.CreditValue3),
                IsFolder = s.Value2 != decimal.Zero,
            }).ToList();

            // The report holds its own lists, copied from the MakeData rows, so those rows are not
            // shared with callers.
            return report;
        }

        /// <summary>
        /// Returns the entries behind one trial-balance line: one row per book entry, or, for
        /// month, quarter and year to date filters, one row per calendar month with the entries as
        /// children and a running balance. The showZero flag is accepted but this method does not
        /// read it.
        /// </summary>
        public List<AccountingReportModel> GetJournalEntry(FilterBy filterBy, string value, int chartOfAccountId, bool showZero = true, bool showDraft = false, bool showDoc = false)
        {
            var endDate = GetEndOfPeriodDate(filterBy, value);
            MakeDateRangeExpression(filterBy, value, out var begin, out var end);
            var previousDate = GetPreviousPeriodDate(filterBy, value);
            // Entries are read for the current company and chartOfAccountId between begin and end;
            // with showDraft, draft entries of approved journal entries dated in the range are
            // included as well.
            var books = FindBooksByChartOfAccount(_currentProfile.Company.Id, chartOfAccountId, begin, end, showDraft);
            // An account with no entries in the range gives an empty list, which also avoids
            // calling First on an empty list below.
            if (books.Count == 0)
            {
                return new List<AccountingReportModel>();
            }

            // The chart is taken from the first entry, because every entry read above belongs to
            // the requested chartOfAccountId; its Category decides the debit and credit split and
            // whether an opening balance is used.
            var chart = books.First().ChartOfAccount;
            var bookOfAccounts = GroupByJournalEntryId(chart.Category, books, showDoc);
            // Only the to-date filters group by month; any other filter value returns the
            // per-entry rows unchanged.
            switch (filterBy)
            {
                case FilterBy.MonthToDate:
                case FilterBy.QuarterToDate:
                case FilterBy.YearToDate:
                    // Lists every year and month from begin to end, so months without entries
                    // still show up as empty rows in the monthly view.
                    var monthRange = _getMonthRange(begin, end);
                    // previousDate sets the opening balance that the monthly running balance
                    // starts from.
                    bookOfAccounts = GroupByMonth(chart, bookOfAccounts, previousDate, monthRange);
                    break;
            }

            return bookOfAccounts;
        }

        /// <summary>
        /// Builds one row per account with opening (Value, DebitValue, CreditValue), movement (the
        /// 2 fields) and closing (the 3 fields) figures, sorted by Code and rounded to two places.
        /// The order of steps matters: opening balances first, then movements, then the join that
        /// puts both into one row, then the retained-earnings override, then the zero filter and
        /// the closing calculation.
        /// </summary>
        public override List<AccountingReportModel> MakeData(DateTime endDate, DateTime begin, DateTime end, DateTime previousDate, bool showZero, bool showDraft)
        {
            // A tracing span brackets the whole method and is stopped just before the return.
            var span = ApmHelper.GetSpan("TrialBalanceLogic:MakeData");
            // The combined list covers all five categories, so one chart read serves both the
            // balance-sheet and the income-statement branches.
            var categories = new List<ChartOfAccountCategory> { ChartOfAccountCategory.Asset, ChartOfAccountCategory.Expense }.Concat(new List<ChartOfAccountCategory> { ChartOfAccountCategory.Liability, ChartOfAccountCategory.Equity, ChartOfAccountCategory.Revenue }).ToList();
            var chartOfAccounts = GetChartOfAccounts(categories);
            // Balance-sheet charts are the only ones that get an opening balance; revenue and
            // expense charts are read only for period movement.
            var assetLiabilitiesChartOfAccounts = chartOfAccounts.Where(c => _assetsLiabilitiesEquity.Contains(c.Category)).ToList();
            var revenueExpensesChartOfAccounts = chartOfAccounts.Where(c => _revenueExpenses.Contains(c.Category)).ToList();
            var chartOfAccountIds = chartOfAccounts.Select(s => s.Id).ToList();
            // Posted balances as of previousDate for every chart id; FindBalanceOfChartOfAccounts
            // then turns them into one opening row per balance-sheet chart.
            var bookOfAccounts = FindBalanceOfCharts(chartOfAccountIds, previousDate);
            var result = FindBalanceOfChartOfAccounts(assetLiabilitiesChartOfAccounts, bookOfAccounts);
            // Draft opening balances are added on top of the posted ones so that unposted but
            // approved entries are reflected in the opening column.
            if (showDraft)
            {
                var draftBookOfAccounts = FindDraftBalance(_currentProfile.Company.Id, previousDate);
                var draftBalance = FindBalanceOfChartOfAccounts(assetLiabilitiesChartOfAccounts, draftBookOfAccounts);

                // Left join by ChartOfAccountId: each posted opening row is paired with its draft
                // balance row, if there is one.
                result = (from book in result
                          join draft in draftBalance on book.ChartOfAccountId equals draft.ChartOfAccountId into draftgroup
                          from combinedBoook in draftgroup.DefaultIfEmpty()
                          select new
                          {
                              Book = book,
                              Draft = combinedBoook
                          } into combined
                          select combined).Select(combinedBoook =>
                          {
                              var c = combinedBoook.Book;
                              // The draft balance is added into the posted Value, and then both
                              // sides are rebuilt from the combined Value: credit-category rows
                              // carry it as CreditValue and debit-category rows as DebitValue. The
                              // side a category uses comes from _creditCategories and
                              // _debitCategories.
                              c.Value += combinedBoook.Draft.Value;
                              c.CreditValue = (_creditCategories.Contains(c.Category)) ? c.Value : decimal.Zero;
                              c.DebitValue = (_debitCategories.Contains(c.Category)) ? c.Value : decimal.Zero;
                              return c;
                          }).ToList();
            }

            // Period movement for begin to end, summed per chart and debit/credit side by a
            // base-class query.
            var sumBookOfAccounts = FindSumGroupByChartofAccountDebitrCredit(begin, end);

            // The same movement data is split into a balance-sheet set and an income-statement
            // set, so each uses its own chart list.
            var bookOfAccountsAssetLiability = FindSumCreditDebitValueOfChartOfAccounts(assetLiabilitiesChartOfAccounts, sumBookOfAccounts);
            var bookOfAccountsIncomeExpense = FindSumCreditDebitValueOfChartOfAccounts(revenueExpensesChartOfAccounts, sumBookOfAccounts);
            // Draft movements are added per chart to the posted movements in both sets, keeping
            // the three values as separate sums.
            if (showDraft)
            {
                // Draft rows grouped by chart and side, in the same shape as the posted sums, so
                // the same summing helper can read them.
                var sumDraftChartOfAccounts = SumDraftChartOfAccount(_currentProfile.Company.Id, begin, end);
                var sumBookOfAccountsDraftAssetLiability = FindSumCreditDebitValueOfChartOfAccounts(assetLiabilitiesChartOfAccounts, sumDraftChartOfAccounts);
                var sumBookOfAccountsDraftIncomeExpense = FindSumCreditDebitValueOfChartOfAccounts(revenueExpensesChartOfAccounts, sumDraftChartOfAccounts);

                // Left join of the posted balance-sheet movement rows with their draft
                // counterparts by ChartOfAccountId.
                bookOfAccountsAssetLiability = (from book in bookOfAccountsAssetLiability
                                                join draft in sumBookOfAccountsDraftAssetLiability on book.ChartOfAccountId equals draft.ChartOfAccountId into draftgroup
                                                from combinedBoook in draftgroup.DefaultIfEmpty()
                                                select new
                                                {
                                                    Book = book,
                                                    Draft = combinedBoook
                                                } into combined
                                                select combined).Select(combinedBoook =>
                                                {
                                                    var c = combinedBoook.Book;
                                                    // Value, CreditValue and DebitValue are each summed
                                                    // separately rather than rebuilt from Value, because
                                                    // a movement has both a debit and a credit side.
                                                    c.Value = c.Value + combinedBoook.Draft.Value;
                                                    c.CreditValue = c.CreditValue + combinedBoook.Draft.CreditValue;
                                                    c.DebitValue = c.DebitValue + combinedBoook.Draft.DebitValue;
                                                    return c;
                                                }).ToList();

                // Same merge for revenue and expense movement rows.
                bookOfAccountsIncomeExpense = (from book in bookOfAccountsIncomeExpense
                                               join draft in sumBookOfAccountsDraftIncomeExpense on book.ChartOfAccountId equals draft.ChartOfAccountId into draftgroup
                                               from combinedBoook in draftgroup.DefaultIfEmpty()
                                               select new
                                               {
                                                   Book = book,
                                                   Draft = combinedBoook
                                               } into combined
                                               select combined).Select(combinedBoook =>
                                               {
                                                   var c = combinedBoook.Book;
                                                   c.Value = c.Value + combinedBoook.Draft.Value;
                                                   c.CreditValue = c.CreditValue + combinedBoook.Draft.CreditValue;
                                                   c.DebitValue = c.DebitValue + combinedBoook.Draft.DebitValue;
                                                   return c;
                                               }).ToList();
            }

            // Puts movement and opening into one row per movement row. The movement rows drive the
            // join, and opening rows are attached by ChartOfAccountId.
            var joinBookOfAccounts = (from book in bookOfAccountsAssetLiability.Concat(bookOfAccountsIncomeExpense)
                                      join aprevious in result on book.ChartOfAccountId equals aprevious.ChartOfAccountId into groupResult
                                      from combinedBoook in groupResult.DefaultIfEmpty()
                                      select new
                                      {
                                          Current = book,
                                          Prev = combinedBoook
                                      } into combined
                                      select combined).Select(combinedBoook =>
                                      {
                                          // When an opening row exists, it is returned with the
                                          // movement copied into its 2 fields, so the plain fields
                                          // keep the opening figures.
                                          if (combinedBoook.Prev != null)
                                          {
                                              combinedBoook.Prev.Value2 = combinedBoook.Current.Value;
                                              combinedBoook.Prev.CreditValue2 = combinedBoook.Current.CreditValue;
                                              combinedBoook.Prev.DebitValue2 = combinedBoook.Current.DebitValue;
                                              return combinedBoook.Prev;
                                          }

                                          // With no opening row, which is always the case for
                                          // charts outside the balance-sheet set, the movement row
                                          // shifts its figures into the 2 fields and clears the
                                          // opening figures to zero.
                                          combinedBoook.Current.Value2 = combinedBoook.Current.Value;
                                          combinedBoook.Current.CreditValue2 = combinedBoook.Current.CreditValue;
                                          combinedBoook.Current.DebitValue2 = combinedBoook.Current.DebitValue;
                                          combinedBoook.Current.Value = decimal.Zero;
                                          combinedBoook.Current.CreditValue = decimal.Zero;
                                          combinedBoook.Current.DebitValue = decimal.Zero;
                                          return combinedBoook.Current;
                                      }).ToList();

            // Retained earnings start at zero and are only filled in when a system chart with
            // SystemCode 142 exists for this company and that chart has a row in the joined data.
            decimal retainedEarning = 0;
            var retainedEarningsSummary = _systemChartOfAccountHandler.Find(c => c.SystemCode == 142 && c.CompanyId == _currentProfile.Company.Id);
            if (retainedEarningsSummary != null)
            {
                var retainedEarningsSummaryModel = joinBookOfAccounts.Where(c => c.ChartOfAccountId == retainedEarningsSummary.ChartOfAccountId).FirstOrDefault();

                if (retainedEarningsSummaryModel != null)
                {
                    // The posted retained earning as of previousDate comes from the base class;
                    // with showDraft, the draft revenue minus expense up to the same date is added
                    // to it.
                    retainedEarning = GetRetainedEarning(previousDate);
                    if (showDraft)
                    {
                        var draftRetainedEarning = GetDraftRetainedEarning(previousDate);
                        retainedEarning += draftRetainedEarning;
                    }

                    // The retained-earnings row's opening and closing figures are replaced by the
                    // computed amount, which is placed on one side only: credit when zero or
                    // positive, debit when negative. For example, -500 gives DebitValue 500 and
                    // CreditValue 0.
                    retainedEarningsSummaryModel.Value = retainedEarning;
                    retainedEarningsSummaryModel.CreditValue = retainedEarning >= 0 ? Math.Abs(retainedEarning) : 0;
                    retainedEarningsSummaryModel.DebitValue = retainedEarning >= 0 ? 0 : Math.Abs(retainedEarning);

                    retainedEarningsSummaryModel.Value3 = retainedEarning;
                    retainedEarningsSummaryModel.CreditValue3 = retainedEarning >= 0 ? Math.Abs(retainedEarning) : 0;
                    retainedEarningsSummaryModel.DebitValue3 = retainedEarning >= 0 ? 0 : Math.Abs(retainedEarning);
                }
            }

            // With showZero off, a row is dropped only when its opening, movement and closing
            // values are all zero. This happens before the closing figures are recomputed below,
            // so it tests the values as they stand at this point.
            if (!showZero) joinBookOfAccounts = joinBookOfAccounts.Where(c => c.Value != decimal.Zero || c.Value2 != decimal.Zero || c.Value3 != decimal.Zero).ToList();

            // Rows are ordered by account Code before the closing pass; the ForEach below changes
            // rows in place and does not reorder them.
            var orderByJoinBookOfAccounts = joinBookOfAccounts.OrderBy(o => o.Code).ToList();

            // Rounds opening and movement figures to two places before the closing figure is
            // derived, so the closing figure is built from the rounded amounts.
            orderByJoinBookOfAccounts.ForEach(c =>
            {
                c.DebitValue = c.DebitValue.ToRounding(2);
                c.CreditValue = c.CreditValue.ToRounding(2);

                c.DebitValue2 = c.DebitValue2.ToRounding(2);
                c.CreditValue2 = c.CreditValue2.ToRounding(2);
                switch (c.Category)
                {
                    // All five category branches apply the same rule. A negative amount is moved
                    // to the opposite side as a positive one. Then closing = (opening debit -
                    // opening credit) + (movement debit - movement credit). A positive closing
                    // goes to DebitValue3 and a negative one to CreditValue3. For example, opening
                    // debit 100, movement debit 30 and movement credit 50 give Value3 80, so
                    // DebitValue3 is 80. A closing of exactly zero leaves DebitValue3 and
                    // CreditValue3 unchanged. Rows in any other category keep the closing fields
                    // they already had.
                    case ChartOfAccountCategory.Asset:
                        // Only one side is checked for a negative amount: when DebitValue is
                        // negative, the else branch for CreditValue is skipped.
                        if (c.DebitValue < decimal.Zero)
                        {
                            c.CreditValue = Math.Abs(c.DebitValue);
                            c.DebitValue = decimal.Zero;
                        }
                        else if (c.CreditValue < decimal.Zero)
                        {
                            c.DebitValue = Math.Abs(c.CreditValue);
                            c.CreditValue = decimal.Zero;
                        }

                        c.Value3 = (c.DebitValue - c.CreditValue) + (c.DebitValue2 - c.CreditValue2);
                        if (c.Value3 > decimal.Zero)
                        {
                            c.DebitValue3 = c.Value3;
                            c.CreditValue3 = decimal.Zero;
                        }
                        else if (c.Value3 < decimal.Zero)
                        {
                            c.CreditValue3 = Math.Abs(c.Value3);
                            c.DebitValue3 = decimal.Zero;
                        }
                        break;
                    // Same flip and closing rule as the asset branch.
                    case ChartOfAccountCategory.Liability:
                        if (c.DebitValue < decimal.Zero)
                        {
                            c.CreditValue = Math.Abs(c.DebitValue);
                            c.DebitValue = decimal.Zero;
                        }
                        else if (c.CreditValue < decimal.Zero)
                        {
                            c.DebitValue = Math.Abs(c.CreditValue);
                            c.CreditValue = decimal.Zero;
                        }

                        c.Value3 = (c.DebitValue - c.CreditValue) + (c.DebitValue2 - c.CreditValue2);
                        if (c.Value3 > decimal.Zero)
                        {
                            c.DebitValue3 = c.Value3;
                            c.CreditValue3 = decimal.Zero;
                        }
                        else if (c.Value3 < decimal.Zero)
                        {
                            c.CreditValue3 = Math.Abs(c.Value3);
                            c.DebitValue3 = decimal.Zero;
                        }
                        break;
                    // Same flip and closing rule as the asset branch.
                    case ChartOfAccountCategory.Equity:
                        if (c.DebitValue < decimal.Zero)
                        {
                            c.CreditValue = Math.Abs(c.DebitValue);
                            c.DebitValue = decimal.Zero;
                        }
                        else if (c.CreditValue < decimal.Zero)
                        {
                            c.DebitValue = Math.Abs(c.CreditValue);
                            c.CreditValue = decimal.Zero;
                        }

                        c.Value3 = (c.DebitValue - c.CreditValue) + (c.DebitValue2 - c.CreditValue2);
                        if (c.Value3 > decimal.Zero)
                        {
                            c.DebitValue3 = c.Value3;
                            c.CreditValue3 = decimal.Zero;
                        }
                        else if (c.Value3 < decimal.Zero)
                        {
                            c.CreditValue3 = Math.Abs(c.Value3);
                            c.DebitValue3 = decimal.Zero;
                        }
                        break;
                    // Same flip and closing rule as the asset branch.
                    case ChartOfAccountCategory.Revenue:
                        if (c.DebitValue < decimal.Zero)
                        {
                            c.CreditValue = Math.Abs(c.DebitValue);
                            c.DebitValue = decimal.Zero;
                        }
                        else if (c.CreditValue < decimal.Zero)
                        {
                            c.DebitValue = Math.Abs(c.CreditValue);
                            c.CreditValue = decimal.Zero;
                        }

                        c.Value3 = (c.DebitValue - c.CreditValue) + (c.DebitValue2 - c.CreditValue2);
                        if (c.Value3 > decimal.Zero)
                        {
                            c.DebitValue3 = c.Value3;
                            c.CreditValue3 = decimal.Zero;
                        }
                        else if (c.Value3 < decimal.Zero)
                        {
                            c.CreditValue3 = Math.Abs(c.Value3);
                            c.DebitValue3 = decimal.Zero;
                        }
                        break;
                    // Same flip and closing rule as the asset branch.
                    case ChartOfAccountCategory.Expense:
                        if (c.DebitValue < decimal.Zero)
                        {
                            c.CreditValue = Math.Abs(c.DebitValue);
                            c.DebitValue = decimal.Zero;
                        }
                        else if (c.CreditValue < decimal.Zero)
                        {
                            c.DebitValue = Math.Abs(c.CreditValue);
                            c.CreditValue = decimal.Zero;
                        }

                        c.Value3 = (c.DebitValue - c.CreditValue) + (c.DebitValue2 - c.CreditValue2);
                        if (c.Value3 > decimal.Zero)
                        {
                            c.DebitValue3 = c.Value3;
                            c.CreditValue3 = decimal.Zero;
                        }
                        else if (c.Value3 < decimal.Zero)
                        {
                            c.CreditValue3 = Math.Abs(c.Value3);
                            c.DebitValue3 = decimal.Zero;
                        }
                        break;
                }

                // The closing figures are rounded last, after the category logic has set them.
                c.DebitValue3 = c.DebitValue3.ToRounding(2);
                c.CreditValue3 = c.CreditValue3.ToRounding(2);
            });

            ApmHelper.StopSpan(span);
            return orderByJoinBookOfAccounts;
        }

        /// <summary>
        /// Turns raw entries into one summary row per group returned by the base helper
        /// _getChartWithBookOfAccounts, which pairs charts with their entries. Each row holds the
        /// debit total, the credit total and a signed Value. The helper is used for both posted and
        /// draft sums.
        /// </summary>
        public List<AccountingReportModel> FindSumCreditDebitValueOfChartOfAccounts(List<Node> chartOfAccounts, List<BookOfAccount> bookOfAccounts)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:FindSumCreditDebitValueOfChartOfAccounts");
            // For each group, the inner Select builds a model per item, but FirstOrDefault keeps
            // only the first, whose chart supplies the identity fields. The totals always come
            // from the loop over the whole group, so they cover every item.
            var results = (from s in _getChartWithBookOfAccounts(chartOfAccounts, bookOfAccounts)
                           select s.Select(r =>
                           {
                               decimal debitValue = 0;
                               decimal creditValue = 0;
                               decimal value = 0;
                               // Items without a BookOfAccount are skipped, so a chart with no
                               // entries yields zeros instead of failing.
                               foreach (var rr in s)
                               {
                                   if (rr.BookOfAccount != null)
                                   {
                                       // The sign of Value depends on the category. For charts in
                                       // _creditCategories, debits add and credits subtract. For
                                       // all other charts, credits add and debits subtract. For
                                       // example, a credit-category chart with a debit of 100 and
                                       // a credit of 40 gets Value 60.
                                       if (_creditCategories.Contains(rr.ChartOfAccount.Category))
                                       {
                                           if (rr.BookOfAccount.DebitCredit == FinancialTransactionType.Debit)
                                           {
                                               debitValue += rr.BookOfAccount.Value;
                                               value += rr.BookOfAccount.Value;
                                           }
                                           else
                                           {
                                               creditValue += rr.BookOfAccount.Value;
                                               value += -rr.BookOfAccount.Value;
                                           }
                                       }
                                       else
                                       {
                                           if (rr.BookOfAccount.DebitCredit == FinancialTransactionType.Credit)
                                           {
                                               creditValue += rr.BookOfAccount.Value;
                                               value += rr.BookOfAccount.Value;
                                           }
                                           else
                                           {
                                               debitValue += rr.BookOfAccount.Value;
                                               value += -rr.BookOfAccount.Value;
                                           }
                                       }
                                   }
                               }

                               // ParentId is left null and the nested-set Left, Right and Depth
                               // are copied from the chart. IsFolder marks control accounts, which
                               // GetReport then leaves out of its category lists.
                               return new AccountingReportModel()
                               {
                                   ChartOfAccountId = r.ChartOfAccount.Id,
                                   Code = r.ChartOfAccount.Code,
                                   NameLocal = r.ChartOfAccount.Name,
                                   Value = value,
                                   CreditValue = creditValue,
                                   DebitValue = debitValue,
                                   Category = r.ChartOfAccount.Category,
                                   IsFolder = r.ChartOfAccount.IsControlAccount,
                                   ParentId = null,
                                   Left = r.ChartOfAccount.Left,
                                   Right = r.ChartOfAccount.Right,
                                   Depth = r.ChartOfAccount.Depth
                               };
                           }).FirstOrDefault()).OrderBy(o => o.Code).ToList();

            ApmHelper.StopSpan(span);
            return results;
        }

        /// <summary>
        /// Reads raw entries of one chart for one company straight from the MongoDB collection.
        /// Only the listed fields are copied into the returned objects.
        /// </summary>
        public List<BookOfAccount> FindBooksByChartOfAccount(long companyId, int chartOfAccountId, DateTime startDate, DateTime endDate, bool withDraft = false)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:FindBooksByChartOfAccount");
            var booksCollection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());

            var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
            filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.ChartOfAccountId, chartOfAccountId);

            // Without drafts, only active entries whose PostedDate falls between startDate and
            // endDate are returned.
            if (!withDraft)
            {
                filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Active);
                filter &= Builders<BookOfAccount>.Filter.Gte(eq => eq.PostedDate, startDate);
                filter &= Builders<BookOfAccount>.Filter.Lte(eq => eq.PostedDate, endDate);
            }
            else
            {
                // The end is pushed to the last second of the endDate day. A midnight endDate thus
                // still includes journal entries dated later that same day.
                var endDateWithTime = endDate.AddDays(1).AddSeconds(-1);
                // Draft entries are tied to journal entries that are approved and dated in range,
                // so drafts are filtered by their journal entry's DocumentDate and not by
                // PostedDate.
                var filterJournalEntryIds = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id && j.Status == JournalEntryStatus.Approved && j.DocumentDate >= startDate && j.DocumentDate <= endDateWithTime).Select(j => j.Id).ToList();
                // Active posted entries in range OR draft entries of those approved journal
                // entries, all still restricted to the company and chart set above.
                filter &= Builders<BookOfAccount>.Filter.Or(
                    Builders<BookOfAccount>.Filter.And(
                        Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Active),
                        Builders<BookOfAccount>.Filter.Gte(eq => eq.PostedDate, startDate),
                        Builders<BookOfAccount>.Filter.Lte(eq => eq.PostedDate, endDate)),
                    Builders<BookOfAccount>.Filter.And(
                        Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Draft),
                        Builders<BookOfAccount>.Filter.In(eq => eq.JournalEntryId, filterJournalEntryIds))
                );
            }

            // The projection copies JournalEntry and ChartOfAccount along with each entry; the
            // drill-down code below reads both.
            var books = booksCollection.Aggregate().Match(filter).Project(r => new BookOfAccount
            {
                JournalEntryId = r.JournalEntryId,
                JournalEntry = r.JournalEntry,
                DebitCredit = r.DebitCredit,
                BookOfAccountStatus = r.BookOfAccountStatus,
                ChartOfAccount = r.ChartOfAccount,
                Value = r.Value
            }).ToList();

            ApmHelper.StopSpan(span);
            return books;
        }

        /// <summary>
        /// Builds one drill-down row per entry, with document date, id, type, serial, status and
        /// the amount split into DebitValue2 and CreditValue2. With showDoc, rows for
        /// system-generated journal entries show the source document in place of the journal entry.
        /// </summary>
        public List<AccountingReportModel> GroupByJournalEntryId(ChartOfAccountCategory chartOfAccountCategory, List<BookOfAccount> bookOfAccounts, bool showDoc)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:GroupByJournalEntryId");
            List<IDocument> documents = new List<IDocument>();
            IEnumerable<AccountingReportModel> results;
            if (showDoc)
            {
                // Source documents are loaded from the relational context, read only and without
                // change tracking. Each of the eight document types is loaded for the current
                // company, skipping deleted records.
                var db = _journalEntryHandler.Context() as InvoicingEntities;

                // Only system-generated journal entries that name a reference id of the matching
                // type contribute ids, so manual entries never cause a document lookup.
                var allBillingNoteIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.BillingNote && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var billingNotes = db.BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allBillingNoteIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allInvoiceIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.Invoice && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var invoices = db.Invoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allInvoiceIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allCashInvoiceIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.CashInvoice && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var cashInvoices = db.CashInvoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allCashInvoiceIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allCreditNoteIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.CreditNote && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var creditNotes = db.CreditNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allCreditNoteIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allDebitNoteIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.DebitNote && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var debitNotes = db.DebitNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allDebitNoteIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allReceiptIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.Receipt && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var receiptNotes = db.Receipt.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allReceiptIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allExpenseIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.Expense && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var expenses = db.ExpenseList.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allExpenseIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                var allPurchaseIds = bookOfAccounts.Where(s => s.JournalEntry.IsSystemDocument == true && s.JournalEntry.ReferenceDocumentType == DocumentTypes.Bill && s.JournalEntry.ReferenceId.HasValue).Select(s => s.JournalEntry.ReferenceId.Value).ToList();
                var purchases = db.Purchase.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && allPurchaseIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();

                // All loaded documents go into one list of IDocument, so a single join on (type,
                // id) can match any of the eight kinds.
                documents = billingNotes.Concat(invoices).Concat(cashInvoices).Concat(creditNotes).Concat(debitNotes).Concat(receiptNotes).Concat(expenses).Concat(purchases).ToList();

                results = (from book in bookOfAccounts
                           join doc in documents on
                             new
                             {
                                 // Entries without a reference type or id join on Unknown and 0,
                                 // which no loaded document matches, so they keep a null Doc from
                                 // the left join.
                                 DocumentType = (book.JournalEntry.ReferenceDocumentType.HasValue) ? book.JournalEntry.ReferenceDocumentType.Value : DocumentTypes.Unknown,
                                 Id = (book.JournalEntry.ReferenceId.HasValue) ? book.JournalEntry.ReferenceId.Value : 0
                             }
                             equals
                             new
                             {
                                 DocumentType = doc.GetDocumentType(),
                                 doc.Id
                             }
                             into docgroup
                           from combinedBook in docgroup.DefaultIfEmpty()
                           select new
                           {
                               Book = book,
                               Doc = combinedBook
                           } into combined
                           select combined).Select(combinedBoook =>
                           {
                               var book = combinedBoook.Book;
                               // The category decides which side each entry lands on; see
                               // _setDebitCredit for the sign handling.
                               _setDebitCredit(chartOfAccountCategory, book, out decimal creditValue2, out decimal debitValue2);
                               var statusString = "";
                               if (combinedBoook.Doc != null)
                               {
                                   statusString = _getStatusStringFromDocType(combinedBoook.Doc);
                               }

                               // The source-document fields are used only when the journal entry
                               // is system-generated and has a Reference; otherwise the journal
                               // entry's own id, type, serial and the book status are shown.
                               return new AccountingReportModel
                               {
                                   DocumentCreatedOn = book.PostedDate ?? book.JournalEntry.DocumentDate,
                                   DocumentId = (book.JournalEntry.IsSystemDocument && book.JournalEntry.Reference != null) ? book.JournalEntry.ReferenceId : book.JournalEntry.Id,
                                   DocumentType = (book.JournalEntry.IsSystemDocument && book.JournalEntry.Reference != null) ? book.JournalEntry.ReferenceDocumentType : book.JournalEntry.DocumentType,
                                   DocumentSerial = (book.JournalEntry.IsSystemDocument && book.JournalEntry.Reference != null) ? book.JournalEntry.Reference : book.JournalEntry.DocumentSerial,
                                   Value = book.Value,
                                   CreditValue2 = creditValue2,
                                   DebitValue2 = debitValue2,
                                   DocumentStatus = (book.JournalEntry.IsSystemDocument && book.JournalEntry.Reference != null) ? (combinedBoook.Doc?.StatusInt ?? (int)book.BookOfAccountStatus) : (int)book.BookOfAccountStatus,
                                   DocumentStatusString = (book.JournalEntry.IsSystemDocument && book.JournalEntry.Reference != null) ? statusString : book.BookOfAccountStatus.ToCamelize()
                               };
                           });

            }
            else
            {
                // Without showDoc, no relational lookups are made and every row shows the journal
                // entry's own fields.
                results = bookOfAccounts.Select(s =>
                {
                    _setDebitCredit(chartOfAccountCategory, s, out decimal creditValue2, out decimal debitValue2);
                    return new AccountingReportModel
                    {
                        DocumentCreatedOn = s.PostedDate ?? s.JournalEntry.DocumentDate,
                        DocumentId = s.JournalEntry.Id,
                        DocumentType = s.JournalEntry.DocumentType,
                        DocumentSerial = s.JournalEntry.DocumentSerial,
                        Value = s.Value,
                        CreditValue2 = creditValue2,
                        DebitValue2 = debitValue2,
                        DocumentStatus = (int)s.BookOfAccountStatus,
                        DocumentStatusString = s.BookOfAccountStatus.ToCamelize()
                    };
                });
            }

            // Rows are ordered by the fixed document-type rank; OrderBy is stable, so rows of the
            // same type keep the order in which the entries were read.
            var orderedResults = results.OrderBy(_orderByDocumentType).ThenBy((o) => o.Code).ToList();

            ApmHelper.StopSpan(span);
            return orderedResults;
        }

        /// <summary>
        /// Rolls drill-down rows up into one row per (year, month) in monthRange. Each month's
        /// opening balance is the previous month's closing balance, and the first month starts from
        /// the chart's balance at endPreviouDate.
        /// </summary>
        public List<AccountingReportModel> GroupByMonth(ChartOfAccount chart, List<AccountingReportModel> bookOfAccounts, DateTime endPreviouDate, IEnumerable<Tuple<int, int>> monthRange)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:GroupByMonth");
            decimal creditValue = 0, debitValue = 0;
            // Only balance-sheet charts start with a balance; revenue and expense charts start at
            // zero in the first month.
            if (_assetsLiabilitiesEquity.Contains(chart.Category))
            {
                var balance = FindBalanceOfChart(_currentProfile.Company.Id, chart.Id, endPreviouDate);
                // The balance goes on the side the category uses. A negative debit balance is
                // moved to the credit side. For example, an asset balance of -200 starts as credit
                // 200.
                creditValue = (_creditCategories.Contains(chart.Category)) ? balance.Balance : decimal.Zero;
                debitValue = (_debitCategories.Contains(chart.Category)) ? balance.Balance : decimal.Zero;
                if (debitValue < decimal.Zero)
                {
                    creditValue = Math.Abs(debitValue);
                    debitValue = decimal.Zero;
                }
            }

            // The GroupJoin keys on year and month, so entries from the same month of another year
            // never mix, and a month with no entries still produces a row.
            var results = monthRange.GroupJoin(bookOfAccounts,
                            range => new
                            {
                                Item1 = range.Item1,
                                Item2 = range.Item2
                            },
                            book => new
                            {
                                Item1 = book.DocumentCreatedOn.Year,
                                Item2 = book.DocumentCreatedOn.Month
                            },
                            (range, books) =>
                            {
                                // A month with entries becomes a folder row carrying the entries
                                // as Children, with the summed movement in the 2 fields and the
                                // date of its first entry.
                                if (books.Count() > 0)
                                {
                                    decimal monthCreditValue = 0, monthDebitValue = 0;
                                    foreach (var book in books)
                                    {
                                        monthDebitValue += book.DebitValue2;
                                        monthCreditValue += book.CreditValue2;
                                    }

                                    return new AccountingReportModel
                                    {
                                        DocumentCreatedOn = books.FirstOrDefault().DocumentCreatedOn,
                                        DocumentCreatedMonth = range.Item2,
                                        DocumentCreatedMonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(range.Item2),
                                        CreditValue2 = monthCreditValue,
                                        DebitValue2 = monthDebitValue,
                                        Children = books.ToList(),
                                        IsFolder = true
                                    };
                                }
                                else
                                {
                                    // An empty month carries only its number and month name, which
                                    // comes from the current UI culture; its movement stays zero,
                                    // so it just passes the balance on.
                                    return new AccountingReportModel
                                    {
                                        DocumentCreatedMonth = range.Item2,
                                        DocumentCreatedMonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(range.Item2),
                                        Children = new List<AccountingReportModel>(),
                                        IsFolder = false,
                                    };
                                }

                            }).ToList();

            // The running balance has to follow monthRange order, because each month's opening
            // balance is the closing balance of the month before it.
            foreach (var book in results)
            {
                book.CreditValue = creditValue;
                book.DebitValue = debitValue;

                // Closing = opening debit - opening credit + month debit - month credit. For
                // example, opening debit 100 and a month with debit 40 and credit 10 give 130, so
                // DebitValue3 is 130, which becomes the next month's opening debit.
                var value = book.DebitValue - book.CreditValue + (book.DebitValue2 - book.CreditValue2);
                if (value > decimal.Zero)
                {
                    book.DebitValue3 = Math.Abs(value);
                    book.CreditValue3 = decimal.Zero;
                }
                else
                {
                    book.CreditValue3 = Math.Abs(value);
                    book.DebitValue3 = decimal.Zero;
                }
                creditValue = book.CreditValue3;
                debitValue = book.DebitValue3;
            }

            ApmHelper.StopSpan(span);
            return results;
        }

        /// <summary>
        /// Sums draft entries per chart for approved journal entries dated up to the end of the
        /// fiscalYearEnd day. The result gives one row per chart with only ChartOfAccountId and
        /// Balance set.
        /// </summary>
        public List<BookOfAccount> FindDraftBalance(long companyId, DateTime fiscalYearEnd)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:FindDraftBalance");
            var booksCollection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());

            // Extends the cut-off to the last second of the given day, so entries dated later that
            // day are included.
            var endDateWithTime = fiscalYearEnd.AddDays(1).AddSeconds(-1);
            var filterJournalEntryIds = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id && j.Status == JournalEntryStatus.Approved && j.DocumentDate <= endDateWithTime).Select(j => j.Id).ToList();
            var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
            filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Draft);
            filter &= Builders<BookOfAccount>.Filter.In(eq => eq.JournalEntryId, filterJournalEntryIds);

            // The sign rule for Balance depends on the category. In _creditCategories, credits are
            // negated and debits kept. In other categories, debits are negated and credits kept.
            // For example, a debit of 100 on a credit-category chart adds +100.
            var books = booksCollection.Aggregate().Match(filter).Group(g => new { g.ChartOfAccountId }, g => new
            {
                GroupChartOfAccount = g.FirstOrDefault().ChartOfAccount,
                Balance = g.Sum(x => (_creditCategories.Contains(x.ChartOfAccount.Category)
                          ? ((int)x.DebitCredit == (int)FinancialTransactionType.Credit ? (x.Value * -1) : x.Value)
                          : ((int)x.DebitCredit == (int)FinancialTransactionType.Debit ? (x.Value * -1) : x.Value)))
            })
                  .Project(r => new BookOfAccount
                  {
                      ChartOfAccountId = r.GroupChartOfAccount.Id,
                      Balance = r.Balance
                  }).ToList();

            ApmHelper.StopSpan(span);
            return books;
        }

        /// <summary>
        /// Gives the draft part of retained earnings up to date: the summed Value of revenue rows
        /// minus that of expense rows, based on FindDraftBalance turned into per-chart rows by the
        /// base helper.
        /// </summary>
        protected decimal GetDraftRetainedEarning(DateTime date)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:GetDraftRetainedEarning");
            var bookOfAccounts = FindDraftBalance(_currentProfile.Company.Id, date);
            var chartOfRevExps = GetChartOfAccounts(_revenueExpenses);
            var result = FindBalanceOfChartOfAccounts(chartOfRevExps, bookOfAccounts);
            var revenue = result.Where(c => c.Category == ChartOfAccountCategory.Revenue).Sum(s => s.Value);
            var expense = result.Where(c => c.Category == ChartOfAccountCategory.Expense).Sum(s => s.Value);
            ApmHelper.StopSpan(span);
            // For example, draft revenue of 1,000 and draft expense of 600 give 400, which
            // MakeData adds to the posted retained earning.
            return (revenue - expense);
        }
        /// <summary>
        /// Sums draft entries of approved journal entries dated from startDate to the end of the
        /// endDate day. The sums are grouped per chart and debit/credit side, in the same shape as
        /// the posted period sums, so FindSumCreditDebitValueOfChartOfAccounts can read either.
        /// </summary>
        public List<BookOfAccount> SumDraftChartOfAccount(long companyId, DateTime startDate, DateTime endDate)
        {
            var span = ApmHelper.GetSpan("TrialBalanceLogic:SumDraftChartOfAccount");
            var booksCollection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());

            var endDateWithTime = endDate.AddDays(1).AddSeconds(-1);
            var filterJournalEntryIds = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id && j.Status == JournalEntryStatus.Approved && j.DocumentDate >= startDate && j.DocumentDate <= endDateWithTime).Select(j => j.Id).ToList();
            var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
            filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Draft);
            filter &= Builders<BookOfAccount>.Filter.In(eq => eq.JournalEntryId, filterJournalEntryIds);

            // The group key includes DebitCredit, so one chart can yield two rows: a debit sum and
            // a credit sum.
            var books = booksCollection.Aggregate().Match(filter).Group(g => new { g.ChartOfAccountId, g.DebitCredit }, g => new
            {
                groupChartOfAccount = g.FirstOrDefault().ChartOfAccount,
                groupDebitCredit = g.Key.DebitCredit,
                sum = g.Sum(x => x.Value),
                Count = g.Count(x => x.ChartOfAccountId.ToString() != null)
            })
                   .Project(r => new BookOfAccount
                   {
                       ChartOfAccountId = r.groupChartOfAccount.Id,
                       DebitCredit = r.groupDebitCredit,
                       Value = r.sum,
                       RowNumber = r.Count
                   })
                  .ToList();

            ApmHelper.StopSpan(span);
            return books;
        }

        /// <summary>
        /// Lists each (year, month) from the month of beginRangDate to the month of endRangDate,
        /// both included. For example, November of one year to February of the next gives (Y,11),
        /// (Y,12), (Y+1,1), (Y+1,2).
        /// </summary>
        private IEnumerable<Tuple<int, int>> _getMonthRange(DateTime beginRangDate, DateTime endRangDate)
        {
            return Enumerable.Range(beginRangDate.Year, (endRangDate.Year - beginRangDate.Year) + 1).SelectMany(yearIndex =>
            {
                var monthStart = 1;
                var monthEnd = 12;
                // Only the first year starts at the begin month and only the last year stops at
                // the end month; any year in between covers all twelve months.
                if (yearIndex == beginRangDate.Year && beginRangDate.Month > 1)
                {
                    monthStart = beginRangDate.Month;
                }

                if (yearIndex == endRangDate.Year && endRangDate.Month < 12)
                {
                    monthEnd = endRangDate.Month;
                }

                var range = monthEnd - monthStart + 1;

                return Enumerable.Range(monthStart, range).SelectMany(monthIndex =>
                {
                    var results = new List<Tuple<int, int>>();
                    results.Add(new Tuple<int, int>(yearIndex, monthIndex));
                    return results;
                });
            });
        }

        /// <summary>
        /// Turns a source document's numeric status into a readable name by casting it to the
        /// status enum of its document type. Any type not listed returns an empty string.
        /// </summary>
        private string _getStatusStringFromDocType(IDocument doc)
        {
            var statusString = "";
            switch (doc.GetDocumentType())
            {
                case DocumentTypes.BillingNote:
                    statusString = ((BillingNoteStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.Invoice:
                    statusString = ((InvoiceStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.CashInvoice:
                    statusString = ((CashInvoiceStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.CreditNote:
                    statusString = ((CreditNoteStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.DebitNote:
                    statusString = ((DebitNoteStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.Receipt:
                    statusString = ((ReceiptStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.Expense:
                    statusString = ((ExpenseStatus)doc.StatusInt).ToCamelize();
                    break;
                case DocumentTypes.Bill:
                    statusString = ((PurchaseStatus)doc.StatusInt).ToCamelize();
                    break;
            }
            return statusString;
        }

        /// <summary>
        /// Gives the sort rank used by GroupByJournalEntryId: billing notes first, then invoices,
        /// receipts and the other listed types in this fixed order. Rows with no type or an
        /// unlisted type get 99 and sort last.
        /// </summary>
        private int _orderByDocumentType(AccountingReportModel o)
        {
            if (o.DocumentType.HasValue)
            {
                switch (o.DocumentType.Value)
                {
                    case DocumentTypes.BillingNote:
                        return 1;
                    case DocumentTypes.Invoice:
                        return 2;
                    case DocumentTypes.Receipt:
                        return 3;
                    case DocumentTypes.CashInvoice:
                        return 4;
                    case DocumentTypes.CreditNote:
                        return 5;
                    case DocumentTypes.DebitNote:
                        return 6;
                    case DocumentTypes.Bill:
                        return 7;
                    case DocumentTypes.Expense:
                        return 8;
                    case DocumentTypes.BrokenReceipt:
                        return 9;
                    case DocumentTypes.VoidReceipt:
                        return 10;
                    case DocumentTypes.QuotationPendingReceipt:
                        return 11;
                    case DocumentTypes.DeliveryOrderPendingReceipt:
                        return 12;
                    case DocumentTypes.PurchaseOrderPendingReceipt:
                        return 13;
                    case DocumentTypes.QuotationRequest:
                        return 14;
                    case DocumentTypes.Quotation:
                        return 15;
                    case DocumentTypes.DeliveryOrder:
                        return 16;
                    case DocumentTypes.PurchaseOrder:
                        return 17;
                    case DocumentTypes.PurchaseRequest:
                        return 18;
                }
            }
            return 99;
        }

        /// <summary>
        /// Splits one entry into debit and credit amounts for a chart category. Only one output is
        /// non-zero, unless the entry value is zero.
        /// </summary>
        private void _setDebitCredit(ChartOfAccountCategory chartOfAccountCategory, BookOfAccount s, out decimal creditValue, out decimal debitValue)
        {
            creditValue = default;
            debitValue = default;

            // A Debit entry goes to debitValue and a Credit entry to creditValue. These outputs
            // feed the DebitValue2 and CreditValue2 fields of the drill-down rows.
            if (_creditCategories.Contains(chartOfAccountCategory))
            {
                if (s.DebitCredit == FinancialTransactionType.Debit) debitValue = s.Value;
                else creditValue = s.Value;
            }
            else
            {
                if (s.DebitCredit == FinancialTransactionType.Credit) creditValue = s.Value;
                else debitValue = s.Value;
            }

            // Negative amounts move to the opposite side as positive ones. For example, a debit
            // entry of -25 gives credit 25 and debit 0. The debit check runs first, and its result
            // is never negative, so the credit check does not flip it back.
            if (debitValue < decimal.Zero)
            {
                creditValue = Math.Abs(debitValue);
                debitValue = default;
            }

            if (creditValue < decimal.Zero)
            {
                debitValue = Math.Abs(creditValue);
                creditValue = default;
            }
        }
    }
}

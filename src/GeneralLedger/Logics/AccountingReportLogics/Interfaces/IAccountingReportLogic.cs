/*
 * Declares the reads behind accounting reports: BookOfAccount lists for a date range, with journal
 * entry ids to exclude, or at a single date. It also covers AccountingReportModel rows from two
 * MakeData overloads and a Node list built from chart of account categories.
 */
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger.Models;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics.Interfaces
{
    public interface IAccountingReportLogic
    {
        List<BookOfAccount> FindSumGroupByChartofAccountDebitrCredit(DateTime startDate, DateTime endDate, params long[] excludeJournalEntryId);

        List<BookOfAccount> FindBalance(DateTime dateAt);

        List<AccountingReportModel> MakeData(DateTime expression, bool showZero);

        List<AccountingReportModel> MakeData(DateTime expression, DateTime begin, DateTime end, DateTime previousExpression, bool showZero, bool showDraft);

        List<Node> GetChartOfAccounts(List<ChartOfAccountCategory> categories);

        List<JournalEntry> GetJournalEntries();

        /// <summary>
        /// exp is an expression tree, so a LINQ provider can translate the filter instead of
        /// running it in memory as a delegate.
        /// </summary>
        List<BookOfAccount> GetBookOfAccounts(List<long> journalEntryIds, Expression<Func<BookOfAccount, bool>> exp);
    }
}

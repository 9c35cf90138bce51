using System;
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Data.Handlers.Mongo;
using Dallanix.Data.Interfaces;
using MongoDB.Driver;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// The book of account of the general ledger, in the "BookOfAccount" collection of the GL database.
    /// </summary>
    public class BookOfAccountMongoHandler : SimpleMongoHandler<BookOfAccount, IGLMongoDBContext>, IBookOfAccountMongoHandler
    {
        public BookOfAccountMongoHandler(IGLMongoDBContext context)
            : base(context, MongoDBCollection.BookOfAccount.ToString())
        {
        }

        private static FilterDefinition<BookOfAccount> OfJournalEntries(long? companyId, long[] journalEntryId)
        {
            var ids = journalEntryId.ToList();
            var filter = Builders<BookOfAccount>.Filter.In(b => b.JournalEntryId, ids);
            if (companyId.HasValue)
            {
                filter &= Builders<BookOfAccount>.Filter.Eq(b => b.CompanyId, companyId.Value);
            }
            return filter;
        }

        public List<BookOfAccount> FindBookOfAccount(long? companyId, params long[] journalEntryId)
        {
            return GetCollection().Find(OfJournalEntries(companyId, journalEntryId)).SortBy(b => b.JournalEntryId).ThenBy(b => b.RowNumber).ToList();
        }

        public List<BookOfAccount> FindList(FilterDefinition<BookOfAccount> filter, int? limit = null)
        {
            return GetCollection().Find(filter).Limit(limit).ToList();
        }

        public bool SaveBookOfAccount(params BookOfAccount[] bookOfAccounts)
        {
            var saved = SaveDocument(bookOfAccounts).Count() == bookOfAccounts.Length;
            ReBalance(bookOfAccounts);
            return saved;
        }

        /// <summary>
        /// Inserts the lines written for the journal entry journalEntryId (a reversal keeps the lines
        /// as they are given).
        /// </summary>
        public bool SaveBookOfAccount(long journalEntryId, params BookOfAccount[] bookOfAccounts)
        {
            return SaveBookOfAccount(bookOfAccounts);
        }

        /// <summary>
        /// Replaces the lines of a journal entry with the given ones.
        /// </summary>
        public void UpdateBookOfAccount(long companyId, long journalEntryId, params BookOfAccount[] bookOfAccounts)
        {
            var replaced = FindBookOfAccount(companyId, journalEntryId);
            GetCollection().DeleteMany(OfJournalEntries(companyId, new[] { journalEntryId }));
            SaveDocument(bookOfAccounts);
            ReBalance(replaced.Concat(bookOfAccounts));
        }

        /// <summary>
        /// Writes the lines back with the new status and the journal entry as it now stands; a
        /// postedDate also becomes their PostedDate.
        /// </summary>
        public void UpdateBookOfAccountStatus(JournalEntry journalEntry, List<BookOfAccount> bookOfAccounts, BookOfAccountStatus status, DateTime? postedDate = null)
        {
            var before = bookOfAccounts.Select(b => new BookOfAccount { CompanyId = b.CompanyId, ChartOfAccountId = b.ChartOfAccountId, PostedDate = b.PostedDate }).ToList();
            foreach (var bookOfAccount in bookOfAccounts)
            {
                bookOfAccount.JournalEntry = journalEntry;
                bookOfAccount.BookOfAccountStatus = status;
                if (postedDate.HasValue)
                {
                    bookOfAccount.PostedDate = postedDate;
                }
                bookOfAccount.ModifiedOn = DateTime.Now;
                ReplaceDocument(bookOfAccount.Id, bookOfAccount);
            }
            ReBalance(before.Concat(bookOfAccounts));
        }

        public void ResetStatus(JournalEntry journalEntry, List<BookOfAccount> bookOfAccounts, BookOfAccountStatus status)
        {
            UpdateBookOfAccountStatus(journalEntry, bookOfAccounts, status);
        }

        public void VoidBookOfAccount(long companyId, long journalEntryId)
        {
            var update = Builders<BookOfAccount>.Update.Set(b => b.BookOfAccountStatus, BookOfAccountStatus.Void).Set(b => b.ModifiedOn, DateTime.Now);
            GetCollection().UpdateMany(OfJournalEntries(companyId, new[] { journalEntryId }), update);
            ReBalance(FindBookOfAccount(companyId, journalEntryId));
        }

        public void DeleteBookOfAccount(long companyId, params long[] journalEntryId)
        {
            var deleted = FindBookOfAccount(companyId, journalEntryId);
            GetCollection().DeleteMany(OfJournalEntries(companyId, journalEntryId));
            ReBalance(deleted);
        }

        /// <summary>
        /// Rewrites the running Balance of the accounts of the changed lines, from the earliest
        /// posted date among them on, by the rule of ReBalanceLogic: the approved and voided lines
        /// of an account in posting order (posted date, approval time, journal entry, row), each
        /// adding its value on the account's own side (debit for asset and expense accounts,
        /// credit for all others) and subtracting it on the other side, carried on from the
        /// balance of the last line posted before that date.
        /// </summary>
        private void ReBalance(IEnumerable<BookOfAccount> changed)
        {
            var accounts = changed.Where(b => b.PostedDate.HasValue)
                .GroupBy(b => new { b.CompanyId, b.ChartOfAccountId })
                .Select(g => new { g.Key.CompanyId, g.Key.ChartOfAccountId, From = g.Min(b => b.PostedDate.Value) })
                .ToList();
            if (accounts.Count == 0)
            {
                return;
            }
            var ids = accounts.Select(a => a.ChartOfAccountId).Distinct().ToList();
            List<ChartOfAccount> charts;
            using (var context = new InvoicingEntities())
            {
                charts = context.ChartOfAccount.Where(c => ids.Contains(c.Id) && c.IsDelete == false && c.IsFolder == false).ToList();
            }
            var filter = Builders<BookOfAccount>.Filter;
            foreach (var account in accounts)
            {
                var chart = charts.FirstOrDefault(c => c.Id == account.ChartOfAccountId && c.CompanyId == account.CompanyId);
                if (chart == null)
                {
                    continue;
                }
                var debitSide = chart.Category == ChartOfAccountCategory.Asset || chart.Category == ChartOfAccountCategory.Expense;
                var lines = filter.Eq(b => b.CompanyId, account.CompanyId)
                    & filter.Eq(b => b.ChartOfAccountId, account.ChartOfAccountId)
                    & filter.Gte(b => b.BookOfAccountStatus, BookOfAccountStatus.Posted);
                var previous = GetCollection().Find(lines & filter.Lt(b => b.PostedDate, account.From))
                    .SortByDescending(b => b.PostedDate).ThenByDescending(b => b.ApprovedOn).ThenByDescending(b => b.JournalEntryId).ThenByDescending(b => b.RowNumber)
                    .Limit(1).FirstOrDefault();
                var balance = previous == null ? 0m : previous.Balance;
                var following = GetCollection().Find(lines & filter.Gte(b => b.PostedDate, account.From)).ToList()
                    .OrderBy(b => b.PostedDate).ThenBy(b => b.ApprovedOn).ThenBy(b => b.JournalEntryId).ThenBy(b => b.RowNumber);
                foreach (var line in following)
                {
                    var value = Math.Round(line.Value, 2, MidpointRounding.AwayFromZero);
                    balance = Math.Round(balance, 2, MidpointRounding.AwayFromZero) + ((line.DebitCredit == FinancialTransactionType.Debit) == debitSide ? value : -value);
                    if (balance != Math.Round(line.Balance, 2, MidpointRounding.AwayFromZero))
                    {
                        GetCollection().UpdateOne(filter.Eq(b => b.Id, line.Id), Builders<BookOfAccount>.Update.Set(b => b.Balance, balance));
                    }
                }
            }
        }

        /// <summary>
        /// Approved lines posted from startDate to endDate, summed per chart of account and side
        /// (ChartOfAccountId, DebitCredit and Value are set).
        /// </summary>
        public List<BookOfAccount> SumChartOfAccount(long companyId, DateTime startDate, DateTime endDate, params long[] excludeJournalEntryId)
        {
            var excluded = excludeJournalEntryId.ToList();
            var filter = Builders<BookOfAccount>.Filter.Eq(b => b.CompanyId, companyId)
                & Builders<BookOfAccount>.Filter.Eq(b => b.BookOfAccountStatus, BookOfAccountStatus.Approved)
                & Builders<BookOfAccount>.Filter.Gte(b => b.PostedDate, startDate)
                & Builders<BookOfAccount>.Filter.Lte(b => b.PostedDate, endDate)
                & Builders<BookOfAccount>.Filter.Nin(b => b.JournalEntryId, excluded);
            return GetCollection().Find(filter).ToList()
                .GroupBy(b => new { b.ChartOfAccountId, b.DebitCredit })
                .Select(g => new BookOfAccount
                {
                    CompanyId = companyId,
                    ChartOfAccountId = g.Key.ChartOfAccountId,
                    DebitCredit = g.Key.DebitCredit,
                    Value = g.Sum(b => b.Value)
                }).ToList();
        }

        /// <summary>
        /// For each chart of account, the latest approved line posted on or before dateAt; its Balance
        /// is the running balance.
        /// </summary>
        public List<BookOfAccount> FindBalance(long companyId, DateTime dateAt)
        {
            var filter = Builders<BookOfAccount>.Filter.Eq(b => b.CompanyId, companyId)
                & Builders<BookOfAccount>.Filter.Eq(b => b.BookOfAccountStatus, BookOfAccountStatus.Approved)
                & Builders<BookOfAccount>.Filter.Lte(b => b.PostedDate, dateAt);
            return GetCollection().Find(filter).ToList()
                .GroupBy(b => b.ChartOfAccountId)
                .Select(g => g.OrderByDescending(b => b.PostedDate).ThenByDescending(b => b.ApprovedOn).ThenByDescending(b => b.JournalEntryId).ThenByDescending(b => b.RowNumber).First())
                .ToList();
        }
    }
}

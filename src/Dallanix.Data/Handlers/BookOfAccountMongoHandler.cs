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
            return SaveDocument(bookOfAccounts).Count() == bookOfAccounts.Length;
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
            GetCollection().DeleteMany(OfJournalEntries(companyId, new[] { journalEntryId }));
            SaveDocument(bookOfAccounts);
        }

        /// <summary>
        /// Writes the lines back with the new status and the journal entry as it now stands; a
        /// postedDate also becomes their PostedDate.
        /// </summary>
        public void UpdateBookOfAccountStatus(JournalEntry journalEntry, List<BookOfAccount> bookOfAccounts, BookOfAccountStatus status, DateTime? postedDate = null)
        {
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
        }

        public void ResetStatus(JournalEntry journalEntry, List<BookOfAccount> bookOfAccounts, BookOfAccountStatus status)
        {
            UpdateBookOfAccountStatus(journalEntry, bookOfAccounts, status);
        }

        public void VoidBookOfAccount(long companyId, long journalEntryId)
        {
            var update = Builders<BookOfAccount>.Update.Set(b => b.BookOfAccountStatus, BookOfAccountStatus.Void).Set(b => b.ModifiedOn, DateTime.Now);
            GetCollection().UpdateMany(OfJournalEntries(companyId, new[] { journalEntryId }), update);
        }

        public void DeleteBookOfAccount(long companyId, params long[] journalEntryId)
        {
            GetCollection().DeleteMany(OfJournalEntries(companyId, journalEntryId));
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

/*
 * Recomputes running balances of posted ledger entries for each chart-of-account entry and can
 * write corrected balances back to MongoDB. The public overloads pick either one account by code
 * or every non-deleted, non-folder account of a company. Each account then goes through the
 * private per-account routine. That routine loads the account's entries from the start date on,
 * sorts them, keeps a running balance and collects only the entries whose stored Balance differs.
 * When isView is false, the collected entries are saved one at a time by Id; otherwise nothing is
 * written and the list serves as a preview.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.Extensions;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReBalanceLogic
    {
        private ICurrentProfile _currentProfile;
        private BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        private IChartOfAccountDataHandler _chartOfAccountHandler;

        public ReBalanceLogic(ICurrentProfile currentProfile,
            BookOfAccountMongoHandler bookOfAccountHandler,
            IChartOfAccountDataHandler chartOfAccountHandler)
        {
            _currentProfile = currentProfile;
            _chartOfAccountHandler = chartOfAccountHandler;
            _bookOfAccountMongoHandler = bookOfAccountHandler;
        }

        /// <summary>
        /// Uses the first matching account. If no account has this code, the private overload
        /// receives null and returns an empty list, so nothing is written even when isView is
        /// false.
        /// </summary>
        public List<BookOfAccount> ReBalance(long companyId, DateTime startDate, string chartOfAccountCode, bool isView = true)
        {
            var chartOfAccount = _chartOfAccountHandler.FindList(b =>
                b.CompanyId == companyId
                && b.IsDelete == false
                && b.IsFolder == false
                && b.Code == chartOfAccountCode).FirstOrDefault();

            return ReBalance(companyId, startDate, chartOfAccount, isView);
        }

        /// <summary>
        /// Each account is queried, and saved when isView is false, on its own, so a failure
        /// partway through leaves earlier accounts already updated. The result joins the changed
        /// entries of all accounts.
        /// </summary>
        public List<BookOfAccount> ReBalance(long companyId, DateTime startDate, bool isView = true)
        {
            List<BookOfAccount> list = new List<BookOfAccount>();

            var chartOfAccounts = _chartOfAccountHandler.FindList(b =>
                b.CompanyId == companyId
                && b.IsDelete == false
                && b.IsFolder == false).ToList();

            foreach (var chartOfAccount in chartOfAccounts)
            {
                var bookOfAccounts = ReBalance(companyId, startDate, chartOfAccount, isView);

                list.AddRange(bookOfAccounts);
            }

            return list;
        }


        private List<BookOfAccount> ReBalance(long companyId, DateTime startDate, ChartOfAccount chartOfAccount, bool isView = true)
        {
            List<BookOfAccount> list = new List<BookOfAccount>();

            if (chartOfAccount != null)
            {
                var collection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());

                // The status filter uses Gte, so Posted and any enum value above it are included.
                // The date bound uses startDate.Date, so entries posted at any time on the start
                // day are included.
                var filter =
                    Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId)
                    & Builders<BookOfAccount>.Filter.Eq(eq => eq.ChartOfAccountId, chartOfAccount.Id)
                    & Builders<BookOfAccount>.Filter.Gte(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Posted)
                    & Builders<BookOfAccount>.Filter.Gte(eq => eq.PostedDate, startDate.Date);

                // Sorting happens in memory after the query. The four keys fix the order of
                // entries that share a posting date, and the running balance depends on that
                // order.
                var bookOfAccounts = collection.Find(filter).ToList()
                    .OrderBy(a => a.PostedDate)
                    .ThenBy(a => a.ApprovedOn)
                    .ThenBy(a => a.JournalEntryId)
                    .ThenBy(a => a.RowNumber)
                    .ToList();


                // The balance is carried across all of the account's entries in sorted order and
                // restarts for each account.
                var balance = default(decimal);
                bool isFirst = true;

                foreach (var item in bookOfAccounts)
                {
                    // Every entry gets the account code here, but only entries added to the list
                    // carry it out of this method.
                    item.ChartOfAccountName = chartOfAccount.Code;

                    // Asset and expense accounts grow with debits and shrink with credits; every
                    // other category works the other way round. For an asset account with
                    // startDate MinValue, the entries debit 100, credit 30 and debit 50 give
                    // balances of 100, 70 and 120.
                    if (chartOfAccount.Category == ChartOfAccountCategory.Asset || chartOfAccount.Category == ChartOfAccountCategory.Expense)
                    {
                        if (item.DebitCredit == FinancialTransactionType.Debit)
                        {
                            // With startDate MinValue, the chain starts from the first entry's own
                            // value. Otherwise the first entry's stored Balance is the anchor; it
                            // equals itself after rounding, so that entry is never added.
                            if (isFirst == true)
                            {
                                //มีการลบรายการออกเพื่อsync บัญชีใหม่
                                balance = (startDate == DateTime.MinValue ? item.Value : item.Balance).ToRounding(2);
                            }
                            else
                            {
                                balance = (balance.ToRounding(2) + item.Value.ToRounding(2));
                            }

                            // Only entries whose stored two-decimal balance differs are collected,
                            // so unchanged rows are neither returned nor rewritten.
                            if (balance != item.Balance.ToRounding(2))
                            {
                                item.Balance = balance.ToRounding(2);
                                list.Add(item);
                            }
                        }
                        else
                        {
                            if (isFirst == true)
                            {
                                //มีการลบรายการออกเพื่อsync บัญชีใหม่
                                balance = (startDate == DateTime.MinValue ? item.Value.ToRounding(2) * -1 : item.Balance.ToRounding(2));
                            }
                            else
                            {
                                balance = (balance.ToRounding(2) - item.Value.ToRounding(2));
                            }

                            if (balance.ToRounding(2) != item.Balance.ToRounding(2))
                            {
                                item.Balance = balance.ToRounding(2);
                                list.Add(item);
                            }
                        }
                    }
                    else
                    {
                        if (item.DebitCredit == FinancialTransactionType.Credit)
                        {
                            if (isFirst == true)
                            {
                                //มีการลบรายการออกเพื่อsync บัญชีใหม่
                                balance = (startDate == DateTime.MinValue ? item.Value : item.Balance).ToRounding(2);
                            }
                            else
                            {
                                balance = (balance.ToRounding(2) + item.Value.ToRounding(2));
                            }

                            if (balance != item.Balance.ToRounding(2))
                            {
                                item.Balance = balance.ToRounding(2);
                                list.Add(item);
                            }
                        }
                        else
                        {
                            if (isFirst == true)
                            {
                                //มีการลบรายการออกเพื่อsync บัญชีใหม่
                                balance = (startDate == DateTime.MinValue ? item.Value.ToRounding(2) * -1 : item.Balance.ToRounding(2));
                            }
                            else
                            {
                                balance = (balance.ToRounding(2) - item.Value.ToRounding(2));
                            }

                            if (balance.ToRounding(2) != item.Balance.ToRounding(2))
                            {
                                item.Balance = balance.ToRounding(2);
                                list.Add(item);
                            }
                        }
                    }

                    // Cleared after the first entry whichever side it is on, so the anchor rule
                    // applies once per account.
                    isFirst = false;
                }
            }

            // Only the changed entries are saved, after the whole account has been walked.
            if (isView == false)
            {
                ReBalance(list);
            }


            return list;
        }

        /// <summary>
        /// Writes only the Balance field, matched by Id, with one round trip per entry. Other
        /// changes made to the objects, such as ChartOfAccountName, are not saved.
        /// </summary>
        private void ReBalance(List<BookOfAccount> bookOfAccounts)
        {
            var collection = _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());

            foreach (var bookOfAccount in bookOfAccounts)
            {
                var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.Id, bookOfAccount.Id);
                // The field is named by a string, so it has to match the stored element name of
                // BookOfAccount.Balance.
                var update = Builders<BookOfAccount>.Update.Set("Balance", bookOfAccount.Balance);

                collection.FindOneAndUpdate(filter, update);
            }
        }
    }
}

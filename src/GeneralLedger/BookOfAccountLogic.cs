/*
 * Reads, saves and recalculates ledger rows kept in a MongoDB collection, scoped to one company.
 * Saving makes each row's value positive, flipping debit and credit when the value is negative,
 * then stamps company, status and strictly increasing creation times. Listing one account's rows
 * filters by date range, status and optional text, pages the result, and may append an
 * opening-balance row. That row comes from FindBalance, the last approved row before the start
 * date. ReBalance walks an account's rows in posted, approved, journal and row order and
 * recomputes the running Balance. It returns the rows whose stored Balance differs, or writes
 * those Balances back.
 */
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class BookOfAccountLogic
    {
        /// <summary>
        /// Company.Id on this profile scopes the save, list and opening-balance queries, while the
        /// ReBalance overloads take the company id as an argument instead.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        private IBookOfAccountDataHandler _bookOfAccountHandler;
        private IChartOfAccountDataHandler _chartOfAccountHandler;
        private FiscalYearLogic _fiscalYearLogic;

        public BookOfAccountLogic(ICurrentProfile currentProfile, BookOfAccountMongoHandler bookOfAccountMongoHandler, IBookOfAccountDataHandler bookOfAccountHandler, IChartOfAccountDataHandler chartOfAccountHandler, FiscalYearLogic fiscalYearLogic)
        {
            this._currentProfile = currentProfile;
            this._bookOfAccountHandler = bookOfAccountHandler;
            this._chartOfAccountHandler = chartOfAccountHandler;
            this._bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            this._fiscalYearLogic = fiscalYearLogic;
        }

        public IList<LedgerAccount> GetBookOfAccountList(long JournalEntryId, string culture)
        {
            // Only rows of the current company belonging to the single given journal entry are
            // fetched.
            var BookOfAccounts = this._bookOfAccountMongoHandler.FindBookOfAccount(this._currentProfile.Company.Id, new[] { JournalEntryId });

            return BookOfAccounts.Select(l => new LedgerAccount
            {
                DebitCredit = l.DebitCredit,
                Value = (l.Value),
                RowNumber = l.RowNumber,
                Description = culture == "th" || string.IsNullOrEmpty(l.DescriptionForeign) ? l.Description : l.DescriptionForeign,
                ChartOfAccount = l.ChartOfAccount,
            }).ToList();

        }

        public ISimpleListResult<LedgerAccount> GetBookOfAccountTransactionList(int chartOfAccountId, string culture, DataRange range, DateTime startDate, DateTime endDate, int? year, string filter = "", int? pageNumber = null, int? pageSize = null, bool includedVoid = false, List<SortBookOfAccount> sortBy = null)
        {

            // For the current fiscal period the caller's dates are replaced by the begin and end
            // of the given fiscal year, and the replaced start date is also what the
            // opening-balance lookup below uses.
            if (range == DataRange.CurrentFiscalPeriod)
            {
                var fiscalYear = this._fiscalYearLogic.GetFiscalYear(year.Value);
                startDate = fiscalYear.BeginPeriod;
                endDate = fiscalYear.EndPeriod;
            }

            // Total and CurrentPage come from the paged query, and Total counts every matching row
            // rather than only the rows on this page.
            var BookOfAccounts = this.FindBookOfAccountByChartOfAccount(chartOfAccountId, this._currentProfile.Company.Id, startDate, endDate, filter, pageNumber, pageSize, includedVoid, sortBy);
            var _result = new SimpleListResult<LedgerAccount>
            {
                CurrentPage = BookOfAccounts.CurrentPage,
                Total = BookOfAccounts.Total,
            };

            List<LedgerAccount> value = BookOfAccounts.List.Select(l => new LedgerAccount
            {
                PostedDate = l.PostedDate,
                ApprovedOn = l.ApprovedOn,
                JournalEntryId = l.JournalEntryId,
                DebitCredit = l.DebitCredit,
                BookOfAccountStatus = l.BookOfAccountStatus,
                Value = (l.Value),
                Balance = (l.Balance),
                ExcludeVoidBalance = (l.ExcludeVoidBalance),
                RowNumber = l.RowNumber,
                Description = culture == "th" || string.IsNullOrEmpty(l.DescriptionForeign) ? l.Description : l.DescriptionForeign,
                DocumentSerial = l.JournalEntry.DocumentSerial,
                TransactionNo = l.JournalEntry.TransactionNo.Value,
                Note = l.JournalEntry.Note,
                JournalEntryDescription = l.JournalEntry.Description,
                DocumentType = l.JournalEntry.DocumentType
            }).ToList();

            _result.List = value;
            // Runs after List is filled, because it may raise Total by one and append an
            // opening-balance row to the end of the page.
            this._handlerBeginningBalance(chartOfAccountId, culture, range, startDate, pageNumber, pageSize, _result, sortBy);

            return _result;
        }

        private void _handlerBeginningBalance(int chartOfAccountId, string culture, DataRange range, DateTime startDate, int? pageNumber, int? pageSize, SimpleListResult<LedgerAccount> _result, List<SortBookOfAccount> sortBy)
        {
            // An all-time range has no earlier rows, so no opening balance is added.
            if (range == DataRange.AllTheTime)
                return;

            // The opening row is only added when no sort is given or the first sort key is
            // PostedDate.
            if (sortBy != null && sortBy.FirstOrDefault().Name != nameof(Data.BookOfAccount.PostedDate))
                return;

            var chartofAccount = this._chartOfAccountHandler.Find(c => c.IsDelete == false && c.CompanyId == this._currentProfile.Company.Id && chartOfAccountId == c.Id);
            // Subtracting one second makes the lookup take the last approved row posted strictly
            // before the start date; its Balance is the running balance carried into the range.
            var bookOfAccount = this.FindBalance(this._currentProfile.Company.Id, startDate.AddSeconds(-1), chartOfAccountId);

            if (bookOfAccount == null)
                return;

            // The opening row counts toward Total even when it is not placed on this page.
            _result.Total = _result.Total + 1;

            // With no paging, the product is null, the comparison below is false, and no opening
            // row is appended.
            int? checkList = pageNumber * pageSize;

            // Worked example: page 2 of size 20 gives 40, and with 30 rows plus the opening row
            // Total is 31, so 40 > 31 and the row goes on this last page. On page 1 (20 > 31 is
            // false) it is left out.
            if (checkList > _result.Total)
            {
                // The opening row is always marked Debit, and its Description is the Thai or the
                // English label depending on culture.
                _result.List = _result.List.Append(new LedgerAccount
                {
                    DebitCredit = FinancialTransactionType.Debit,
                    Value = bookOfAccount.Value,
                    Balance = bookOfAccount.Balance,
                    Description = culture == "th" ? "ยอดยกมา" : "Beginning Balance"
                }).ToList();
            }
        }


        public int VoidBookOfAccounts(long oldtransactionId, long newtransactionId)
        {
            return 1;
        }

        /// <summary>
        /// Rows with a zero value or a zero ChartOfAccountId are dropped. Each kept row's
        /// ChartOfAccountId must match an undeleted account of the current company, or the
        /// dictionary lookup throws.
        /// </summary>
        public bool CreateBookOfAccounts(IList<BookOfAccount> bookOfAccounts, BookOfAccountStatus bookOfAccountStatus)
        {
            //ตัดรายการที่เป็น 0 และ noncoa ออก
            var filterBookOfAccounts = bookOfAccounts.Where(b => b.Value != 0 && b.ChartOfAccountId != 0).ToList();

            List<long> ids = bookOfAccounts.Select(p => p.ChartOfAccountId).ToList();

            Dictionary<long, ChartOfAccount> chartOfAccount = this._chartOfAccountHandler.FindList(b =>
                        !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == this._currentProfile.Company.Id).ToDictionary(a => a.Id, a => a);

            // The base time is advanced one millisecond per row, so rows saved together get
            // distinct CreatedOn values in input order: three rows get Now+1ms, Now+2ms and
            // Now+3ms.
            DateTime newDateTime = System.DateTime.Now;

            foreach (var ba in filterBookOfAccounts)
            {
                this.SetDebitCredit(chartOfAccount[ba.ChartOfAccountId], ba);
                ba.CompanyId = this._currentProfile.Company.Id;
                ba.BookOfAccountStatus = bookOfAccountStatus;
                newDateTime = newDateTime.AddMilliseconds(1);

                // With the AttachTime status the row's existing CreatedOn is kept, though the
                // clock still advances.
                if (bookOfAccountStatus != BookOfAccountStatus.AttachTime)
                {
                    ba.CreatedOn = newDateTime;
                }
            }

            // Only the filtered rows are saved, and the handler's result is returned as is.
            return this._bookOfAccountMongoHandler.SaveBookOfAccount(filterBookOfAccounts.ToArray());
        }



        /// <summary>
        /// The chart-of-account argument is not read. A negative value flips the side and keeps the
        /// magnitude, so Debit -50 becomes Credit 50 and a zero or positive value is left
        /// untouched.
        /// </summary>
        public void SetDebitCredit(ChartOfAccount chartOfAccount, BookOfAccount bookOfAccount)
        {
            if (bookOfAccount.Value < 0)
            {
                bookOfAccount.DebitCredit = bookOfAccount.DebitCredit == FinancialTransactionType.Debit ? FinancialTransactionType.Credit : FinancialTransactionType.Debit;
                bookOfAccount.Value = Math.Abs(bookOfAccount.Value);
            }
        }

        public SimpleList<BookOfAccount> FindBookOfAccountByChartOfAccount(long chartOfAccountId, long companyId, DateTime startDate, DateTime endDate, string filter = "", int? pageNumber = null, int? pageSize = null, bool includedVoid = false, List<SortBookOfAccount> sortBy = null)
        {
            var mongoDatabase = this._bookOfAccountMongoHandler.Context().Database;
            var collectionTitle = MongoDBCollection.BookOfAccount.ToString();
            var bookOfAccountCollection = mongoDatabase.GetCollection<Data.BookOfAccount>(collectionTitle);

            var documentBuilder = new MongoDB.Driver.FilterDefinitionBuilder<Data.BookOfAccount>();

            // Rows match the account and company with PostedDate inside the inclusive start-to-end
            // range.
            var bookOfAccountFillter = documentBuilder.Eq(c => c.ChartOfAccountId, chartOfAccountId)
                 & documentBuilder.Eq(eq => eq.CompanyId, companyId)
                 & documentBuilder.Gte(eq => eq.PostedDate, startDate)
                 & documentBuilder.Lte(eq => eq.PostedDate, endDate);

            if (!includedVoid)
            {
                // Without voids only Approved rows match; with voids the Gte filter admits every
                // status whose stored enum value is at least Approved's.
                bookOfAccountFillter &= documentBuilder.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Approved);
            } else
            {
                bookOfAccountFillter &= documentBuilder.Gte(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Approved);
            }

            // Each sort entry adds one key in list order; a null sortBy leaves the document empty,
            // so MongoDB applies no explicit order.
            var sort = new MongoDB.Bson.BsonDocument { };

            if (sortBy != null)
            {
                foreach (var s in sortBy)
                {
                    sort.Add(s.Name, s.SortDirection);
                }
            }

            if (!string.IsNullOrEmpty(filter))
            {
                // The text is escaped so its characters match literally, then wrapped in ".*" with
                // the "i" option. Any of the six fields containing it case-insensitively lets the
                // row pass, and this group is ANDed with the earlier filters.
                string escapedString = Regex.Escape(filter);
                BsonRegularExpression regex = new BsonRegularExpression(".*" + escapedString + ".*", "i");
                bookOfAccountFillter &= documentBuilder.Regex(c => c.JournalEntry.DocumentSerial, regex)
                                     | documentBuilder.Regex(c => c.ChartOfAccount.DescriptionLocal, regex)
                                     | documentBuilder.Regex(c => c.ChartOfAccount.DescriptionForeign, regex)
                                     | documentBuilder.Regex(c => c.Description, regex)
                                     | documentBuilder.Regex(c => c.DescriptionForeign, regex)
                                     | documentBuilder.Regex(c => c.JournalEntry.ContactName, regex);
            }
            var result = new SimpleList<Data.BookOfAccount>
            {
                //หา Total ก่อน
                Total = (int)bookOfAccountCollection.Find(bookOfAccountFillter).Count()
            };

            // Null page number or size gives a null skip and limit, so every match is returned;
            // page 3 of size 20 skips 40 rows and takes 20.
            result.List = bookOfAccountCollection.Find(bookOfAccountFillter).Sort(sort)
               .Skip((pageNumber - 1) * pageSize).Limit(pageSize).ToList();

            // CurrentPage is 0 when no page number is given.
            result.CurrentPage = pageNumber.GetValueOrDefault();

            return result;
        }

        /// <summary>
        /// When no undeleted, non-folder account has that code, the chart is null and an empty list
        /// is returned without touching the database.
        /// </summary>
        public List<BookOfAccount> ReBalance(long companyId, string chartOfAccountCode, bool isView = true)
        {
            var chartOfAccount = this._chartOfAccountHandler.FindList(b => b.CompanyId == companyId && b.IsDelete == false && b.IsFolder == false && b.Code == chartOfAccountCode).FirstOrDefault();
            return ReBalance(companyId, chartOfAccount, isView);
        }

        /// <summary>
        /// Recalculates every undeleted, non-folder account of the company one at a time and
        /// returns all mismatched rows together.
        /// </summary>
        public List<BookOfAccount> ReBalance(long companyId, bool isView = true)
        {
            List<BookOfAccount> updates = new List<BookOfAccount>();
            var chartOfAccounts = this._chartOfAccountHandler.FindList(b => b.CompanyId == companyId && b.IsDelete == false && b.IsFolder == false).ToList();
            foreach (var coa in chartOfAccounts)
            {
                var rebalance = ReBalance(companyId, coa, isView);
                updates.AddRange(rebalance);
            }
            return updates;
        }

        private List<Data.BookOfAccount> ReBalance(long companyId ,ChartOfAccount chartOfAccount,bool isView=true)
        {
            List<Data.BookOfAccount> updates = new List<Data.BookOfAccount>();
            if (chartOfAccount != null)
            {
                var collectionTitle = MongoDBCollection.BookOfAccount.ToString();

                var bookOfAccountCollection = this._bookOfAccountMongoHandler.Context().Database.GetCollection<Data.BookOfAccount>(
                    collectionTitle);

                var documentBuilder = new MongoDB.Driver.FilterDefinitionBuilder<Data.BookOfAccount>();
                // Rows of every status whose enum value is at least Approved's are included in the
                // running balance.
                var bookOfAccountFillter = documentBuilder.Eq(eq => eq.CompanyId, companyId)
                                         & documentBuilder.Eq(eq => eq.ChartOfAccountId, chartOfAccount.Id)
                                     & documentBuilder.Gte(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Approved);

                // All matching rows are loaded and ordered in memory by PostedDate, ApprovedOn,
                // JournalEntryId and RowNumber. FindBalance sorts by the same keys, descending.
                var bookOfAccounts = bookOfAccountCollection.Find(bookOfAccountFillter).ToList()
                        .OrderBy(a => a.PostedDate).ThenBy(a => a.ApprovedOn).ThenBy(a => a.JournalEntryId).ThenBy(a => a.RowNumber).ToList();
                // flag marks the first row: its balance starts from its own value instead of
                // adding to a previous total.
                decimal lastBalance = 0;
                bool flag = true;
                foreach (var b in bookOfAccounts)
                {
                    // ChartOfAccountName is set only on the in-memory rows; the write-back stores
                    // Balance alone.
                    b.ChartOfAccountName = chartOfAccount.Code;
                    // For Asset and Expense accounts debits increase the balance and credits
                    // reduce it; every other category works the other way round. Example for an
                    // asset: Debit 100 then Credit 30 gives balances 100 and 70.
                    if (chartOfAccount.Category == ChartOfAccountCategory.Asset || chartOfAccount.Category == ChartOfAccountCategory.Expense)
                    {
                        if (b.DebitCredit == FinancialTransactionType.Debit)
                        {
                            //debit
                            if (flag)
                                //เป็นตัวแรก
                                lastBalance = b.Value.ToRounding(2);
                            else
                                lastBalance = lastBalance.ToRounding(2) + b.Value.ToRounding(2);

                            // Only a row whose stored Balance, after ToRounding(2), differs from
                            // the recomputed one is collected, so an already consistent account
                            // returns an empty list.
                            if (lastBalance != b.Balance.ToRounding(2))
                            {
                                b.Balance = lastBalance.ToRounding(2);
                                updates.Add(b);
                            }
                        }
                        else
                        {
                            if (flag)
                                //เป็นตัวแรก
                                lastBalance = -b.Value.ToRounding(2);
                            else
                                lastBalance = lastBalance.ToRounding(2) - b.Value.ToRounding(2);

                            if (lastBalance.ToRounding(2) != b.Balance.ToRounding(2))
                            {
                                b.Balance = lastBalance.ToRounding(2);
                                updates.Add(b);
                            }
                        }

                    }
                    else
                    {
                        // Non-asset, non-expense accounts: a credit adds to the running balance.
                        // Example for a liability: Credit 200 then Debit 50 gives 200 and 150.
                        if (b.DebitCredit == FinancialTransactionType.Credit)
                        {
                            //credit
                            if (flag)
                                //เป็นตัวแรก
                                lastBalance = b.Value.ToRounding(2);
                            else
                                lastBalance = lastBalance.ToRounding(2) + b.Value.ToRounding(2);

                            if (lastBalance != b.Balance.ToRounding(2))
                            {
                                b.Balance = lastBalance.ToRounding(2);
                                updates.Add(b);
                            }
                        }
                        else
                        {
                            if (flag)
                                //เป็นตัวแรก
                                lastBalance = -b.Value.ToRounding(2);
                            else
                                lastBalance = lastBalance.ToRounding(2) - b.Value.ToRounding(2);

                            if (lastBalance.ToRounding(2) != b.Balance.ToRounding(2))
                            {
                                b.Balance = lastBalance.ToRounding(2);
                                updates.Add(b);
                            }
                        }
                    }

                    flag = false;
                }
            }

            // In view mode the corrections are only returned; otherwise each collected row's
            // Balance is written back before returning.
            if (!isView)
            {
                this.ReBalance(updates);
            }

            return updates;
        }

        /// <summary>
        /// Issues one update per row, matched by Id, that sets only the Balance field and leaves
        /// other fields as stored.
        /// </summary>
        private void ReBalance(List<Data.BookOfAccount> bookOfAccounts)
        {
            var collectionTitle = MongoDBCollection.BookOfAccount.ToString();

            var bookOfAccountCollection = this._bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(
                collectionTitle);
            foreach (var b in bookOfAccounts)
            {
                var filter = Builders<Data.BookOfAccount>.Filter.Eq(eq => eq.Id, b.Id);
                var update = Builders<Data.BookOfAccount>.Update.Set("Balance", b.Balance);
                bookOfAccountCollection.FindOneAndUpdate(filter, update);
            }
        }

        /// <summary>
        /// Returns the latest Approved row posted at or before the given time, or null when there
        /// is none. Void rows are never picked, unlike the includedVoid listing.
        /// </summary>
        public Data.BookOfAccount FindBalance(long companyId, DateTime fiscalYearEnd, long chartOfAccountId)
        {
            var collectionTitle = MongoDBCollection.BookOfAccount.ToString();

            var bookOfAccountCollection = this._bookOfAccountMongoHandler.Context().Database.GetCollection<Data.BookOfAccount>(
                collectionTitle);
            var bookOfAccountFillter = MongoDB.Driver.Builders<Data.BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
                                   bookOfAccountFillter &= MongoDB.Driver.Builders<Data.BookOfAccount>.Filter.Eq(eq => eq.ChartOfAccountId, chartOfAccountId);
                                   bookOfAccountFillter &= MongoDB.Driver.Builders<Data.BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Approved);
                                   bookOfAccountFillter &= MongoDB.Driver.Builders<Data.BookOfAccount>.Filter.Lte(eq => eq.PostedDate, fiscalYearEnd);

           // Descending on the same four keys ReBalance sorts by ascending, so Limit(1) takes the
           // row whose stored Balance is the account's running total at that moment.
           var sort = Builders<Data.BookOfAccount>.Sort
                                  .Descending(s => s.PostedDate)
                                  .Descending(s => s.ApprovedOn)
                                  .Descending(s => s.JournalEntryId)
                                  .Descending(s => s.RowNumber);

            var BookOfAccounts = bookOfAccountCollection.Find(bookOfAccountFillter).Sort(sort).Limit(1).FirstOrDefault();

            return BookOfAccounts;
        }
    }
}

/*
 * Drives the general ledger logic end to end: chart of accounts lookups, creating, approving,
 * editing and voiding journal vouchers, and the reports and workbooks built from the posted lines.
 * Most tests post through Posted, which saves a pending voucher debiting cash on hand against a
 * credit account and then approves it. The results are read back through the book of accounts, the
 * trial balance, profit and loss, the balance sheet or the export logic. Account turns codes into
 * ids through the chart's leaf nodes, and Flatten walks report trees so that nested rows can be
 * searched. Tests keep apart by using their own dates or by comparing values before and after a
 * posting, and the period setting test restores calendar years when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers;
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Logics;
using Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Nancy.TinyIoc;
using OfficeOpenXml;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// Shares the Servers fixture of the xUnit servers collection, whose tests do not run in
    /// parallel with one another.
    /// </summary>
    [Collection("servers")]
    public class LedgerTests
    {
        private readonly Servers _servers;

        public LedgerTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Single throws if the code is missing among the leaf nodes or appears there more than
        /// once.
        /// </summary>
        private static long Account(TinyIoCContainer container, string code)
        {
            return container.Resolve<ChartOfAccountLogic>().GetLeafNodes().Single(c => c.Code == code).Id;
        }

        /// <summary>
        /// A journal voucher debiting cash on hand (11110) and crediting other revenue (43000, or
        /// the given account), created pending and then approved.
        /// </summary>
        private static JournalEntry Posted(TinyIoCContainer container, DateTime date, decimal amount, string credit = "43000")
        {
            // Both steps must succeed: CreateUpdate's first tuple item and then Approve.
            var journals = container.Resolve<JournalEntryLogic>();
            var entry = new JournalEntry
            {
                DocumentType = DocumentTypes.JournalVoucher,
                DocumentDate = date,
                Status = JournalEntryStatus.Pending,
                Description = "Ledger test",
                BookOfAccounts = new List<BookOfAccount>
                {
                    new BookOfAccount { RowNumber = 1, ChartOfAccountId = Account(container, "11110"), DebitCredit = FinancialTransactionType.Debit, Value = amount, Description = "debit" },
                    new BookOfAccount { RowNumber = 2, ChartOfAccountId = Account(container, credit), DebitCredit = FinancialTransactionType.Credit, Value = amount, Description = "credit" }
                }
            };
            // The entry's Id is used right after this call, so CreateUpdate must set it on the
            // object it was given.
            Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry }).Item1);
            Assert.True(journals.Approve(entry.Id));
            return entry;
        }

        /// <summary>
        /// Depth first, each node before its children, with a null Children list treated as empty:
        /// a root with children A and B, where A has A1, yields root, A, A1, B.
        /// </summary>
        private static IEnumerable<AccountingReportModel> Flatten(IEnumerable<AccountingReportModel> nodes)
        {
            return nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children ?? new List<AccountingReportModel>())));
        }

        [Fact]
        public void AnApprovedJournalEntryIsPostedToTheBookTheTrialBalanceAndTheProfitAndLoss()
        {
            var date = new DateTime(2017, 8, 14);
            using (var container = _servers.Request())
            {
                // Page 1 holds up to 500 accounts; the next assertion compares this page with the
                // unpaged count, so the chart must fit within it.
                var chart = container.Resolve<ChartOfAccountLogic>().GetGridData("en", new SimpleQuery { CurrentPage = 1, PageSize = 500, Filter = new List<FilterOptions>(), Range = DataRange.SpecificMonth, Year = 2017, Month = 8 }).List;
                var cash = chart.Single(c => c.Code == "11110" && c.Category == ChartOfAccountCategory.Asset);
                Assert.Contains(chart, c => c.Code == "43000" && c.Category == ChartOfAccountCategory.Revenue);
                // Asked without a page, the grid holds every account.
                Assert.Equal(chart.Count(), container.Resolve<ChartOfAccountLogic>().GetGridData("en", new SimpleQuery { Filter = new List<FilterOptions>(), Range = DataRange.SpecificMonth, Year = 2017, Month = 8 }).List.Count());

                var entry = Posted(container, date, 1234.56m);

                // Reads the cash account's lines from the day before to the day after the posting,
                // first page of 50; the id is cast to int for this call.
                var ledger = container.Resolve<BookOfAccountLogic>().GetBookOfAccountTransactionList((int)cash.Id, "en", DataRange.CustomDate, date.AddDays(-1), date.AddDays(1), null, "", 1, 50);
                // The debit line must be listed with the full 1234.56 and in Approved status,
                // since Posted approved the entry.
                Assert.Contains(ledger.List, l => l.JournalEntryId == entry.Id && l.DebitCredit == FinancialTransactionType.Debit && l.Value == 1234.56m && l.BookOfAccountStatus == BookOfAccountStatus.Approved);
            }

            // The reports are read in a fresh request, after the posting's request has been
            // disposed.
            using (var container = _servers.Request())
            {
                // The month is given as year-month text; the second debit and credit columns must
                // equal the posting exactly, so no other test may post to these accounts in that
                // month.
                var trialBalance = container.Resolve<TrialBalanceLogic>().GetReport(FilterBy.Month, "2017-08");
                Assert.Contains(trialBalance.Assets, a => a.Code == "11110" && a.DebitValue2 == 1234.56m && a.CreditValue2 == 0m);
                Assert.Contains(trialBalance.Revenue, r => r.Code == "43000" && r.CreditValue2 == 1234.56m && r.DebitValue2 == 0m);

                var profitAndLoss = container.Resolve<ProfitAndLossLogic>().GetReport(FilterBy.Month, "2017-08", 6);
                // Revenue rows are nested, so Flatten is used to reach 43000 at any depth.
                Assert.Contains(Flatten(profitAndLoss.Revenue), r => r.Code == "43000" && r.Value == 1234.56m);
            }
        }

        [Fact]
        public void AJournalVoucherWithABlankThirdLineIsSavedAndPostsItsTwoLines()
        {
            using (var container = _servers.Request())
            {
                var journals = container.Resolve<JournalEntryLogic>();
                var entry = new JournalEntry
                {
                    DocumentType = DocumentTypes.JournalVoucher,
                    DocumentDate = new DateTime(2017, 5, 8),
                    Status = JournalEntryStatus.Pending,
                    Description = "Voucher with a blank line",
                    BookOfAccounts = new List<BookOfAccount>
                    {
                        new BookOfAccount { RowNumber = 1, ChartOfAccountId = Account(container, "11110"), DebitCredit = FinancialTransactionType.Debit, Value = 250, Description = "debit" },
                        new BookOfAccount { RowNumber = 2, ChartOfAccountId = Account(container, "43000"), DebitCredit = FinancialTransactionType.Credit, Value = 250, Description = "credit" },
                        // The screen's empty row: no account and no value.
                        new BookOfAccount { RowNumber = 3 }
                    }
                };
                // The blank third row must not make the save or the approval fail.
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry }).Item1);
                Assert.True(journals.Approve(entry.Id));

                // Reads the stored lines through the concrete handler, where FindBookOfAccount is
                // called; only the two filled rows may come back.
                var lines = ((Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>()).FindBookOfAccount(1, entry.Id);
                // Each line becomes type plus value, where the format 0.## prints 250 for 250, and
                // the strings are sorted so the order they were stored in does not matter.
                Assert.Equal(new[] { "Credit 250", "Debit 250" }, lines.Select(l => l.DebitCredit + " " + l.Value.ToString("0.##")).OrderBy(l => l));
                // Listed without a query, the voucher comes with its two lines.
                Assert.Equal(2, journals.FindBy(null).List.Single(j => j.Id == entry.Id).BookOfAccounts.Count);
            }
        }

        [Fact]
        public void APostedEntryMovesTheBalanceSheetAtTheMonthEnd()
        {
            using (var container = _servers.Request())
            {
                // Cash on hand and deposits received, as of 30 November 2017.
                Func<decimal[]> balances = () =>
                {
                    // Rebuilt on each call, so the balances before and after the posting come from
                    // separate reports.
                    var sheet = container.Resolve<BalanceSheetLogic>().GetReport(FilterBy.Month, "2017-11", 6);
                    // Cash first, then deposits received; Flatten finds each code at any depth of
                    // its tree.
                    return new[] { Flatten(sheet.Assets).Single(a => a.Code == "11110").Value, Flatten(sheet.Liabilities).Single(l => l.Code == "21500").Value };
                };
                var before = balances();

                // Debits cash and credits 21500, so each side of the sheet rises by the same
                // 300.25.
                Posted(container, new DateTime(2017, 11, 20), 300.25m, "21500");

                Assert.Equal(new[] { before[0] + 300.25m, before[1] + 300.25m }, balances());
            }
        }

        [Fact]
        public void TheCashChannelOfTheBankingSummaryShowsTheBalanceOfCashOnHand()
        {
            using (var container = _servers.Request())
            {
                // Every other channel list is empty, so the summary should hold only the cash row
                // that Single relies on.
                var noOtherChannel = new BankingEachChannelsDTO { BankAccounts = new List<BankAccountResult>(), PettyCashes = new List<PettyCashResult>(), Cheques = new List<ChequeResult>(), CreditCards = new List<CreditCardResult>(), OtherChannels = new List<OtherChannelsResult>() };
                // The balance as at the end of that year takes in both postings below.
                Func<decimal> cash = () => container.Resolve<ChartOfAccountLogic>().GetEachChannelSummary(new DateTime(2027, 12, 31), noOtherChannel).Single().Value;
                var before = cash();

                // Two postings, 10 and 20, must raise the cash balance by 30.
                Posted(container, new DateTime(2027, 1, 4), 10m);
                Posted(container, new DateTime(2027, 1, 5), 20m);

                Assert.Equal(before + 30m, cash());
            }
        }

        [Fact]
        public void AnUnbalancedEntryIsRefused()
        {
            using (var container = _servers.Request())
            {
                var entry = new JournalEntry
                {
                    DocumentType = DocumentTypes.JournalVoucher,
                    DocumentDate = new DateTime(2017, 3, 1),
                    Status = JournalEntryStatus.Pending,
                    BookOfAccounts = new List<BookOfAccount>
                    {
                        new BookOfAccount { RowNumber = 1, ChartOfAccountId = Account(container, "11110"), DebitCredit = FinancialTransactionType.Debit, Value = 100, Description = "debit" },
                        new BookOfAccount { RowNumber = 2, ChartOfAccountId = Account(container, "43000"), DebitCredit = FinancialTransactionType.Credit, Value = 90, Description = "credit" }
                    }
                };

                // Debits of 100 against credits of 90 are off by 10, so creating the entry must
                // throw.
                Assert.ThrowsAny<Exception>(() => container.Resolve<JournalEntryLogic>().CreateJournalEntry(new List<JournalEntry> { entry }));
                // The Id stays 0, so the refused entry is never given an id.
                Assert.Equal(0, entry.Id);
            }
        }

        [Fact]
        public void APendingEntryEditedIsSavedAndApprovingItThroughTheEditNumbersItOnce()
        {
            using (var container = _servers.Request())
            {
                var journals = container.Resolve<JournalEntryLogic>();
                // Builds the same two-line voucher with a chosen id, status and amount, the same
                // amount on both lines.
                Func<long, JournalEntryStatus, decimal, JournalEntry> entry = (id, status, amount) => new JournalEntry
                {
                    Id = id,
                    DocumentType = DocumentTypes.JournalVoucher,
                    DocumentDate = new DateTime(2017, 4, 10),
                    Status = status,
                    Description = "Edited entry",
                    BookOfAccounts = new List<BookOfAccount>
                    {
                        new BookOfAccount { RowNumber = 1, ChartOfAccountId = Account(container, "11110"), DebitCredit = FinancialTransactionType.Debit, Value = amount, Description = "debit" },
                        new BookOfAccount { RowNumber = 2, ChartOfAccountId = Account(container, "43000"), DebitCredit = FinancialTransactionType.Credit, Value = amount, Description = "credit" }
                    }
                };
                var created = entry(0, JournalEntryStatus.Pending, 40);
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { created }).Item1);
                // Each call reads through a separate request, so it fetches the stored entry
                // again.
                Func<JournalEntry> stored = () =>
                {
                    using (var read = _servers.Request())
                    {
                        return read.Resolve<IDataHandler<JournalEntry>>().Find(j => j.Id == created.Id);
                    }
                };

                // An edit while pending keeps the status Pending and moves both lines from 40 to
                // 45.
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry(created.Id, JournalEntryStatus.Pending, 45) }).Item1);
                Assert.Equal(JournalEntryStatus.Pending, stored().Status);
                Assert.All(((Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>()).FindBookOfAccount(1, created.Id), l => Assert.Equal(45, l.Value));

                // An edit naming an account the company does not have is refused and keeps the lines.
                var stale = entry(created.Id, JournalEntryStatus.Pending, 46);
                stale.BookOfAccounts.Last().ChartOfAccountId = 999999;
                // The refused edit must leave both stored lines at 45, with neither changed to 46.
                Assert.ThrowsAny<Exception>(() => journals.CreateUpdate(new List<JournalEntry> { stale }));
                Assert.Equal(new[] { 45m, 45m }, ((Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>()).FindBookOfAccount(1, created.Id).Select(l => l.Value));

                // Saving with Approved through an edit approves the entry and numbers it: JV
                // followed by the year and month of its document date.
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry(created.Id, JournalEntryStatus.Approved, 45) }).Item1);
                var approved = stored();
                Assert.Equal(JournalEntryStatus.Approved, approved.Status);
                Assert.StartsWith("JV201704", approved.DocumentSerial);

                // A further edit of the approved entry, to 50, must keep its serial and
                // transaction number, so the entry is numbered only once.
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry(created.Id, JournalEntryStatus.Approved, 50) }).Item1);
                var edited = stored();
                Assert.Equal(new object[] { approved.DocumentSerial, approved.TransactionNo }, new object[] { edited.DocumentSerial, edited.TransactionNo });
            }
        }

        [Fact]
        public void AVoidedEntryIsReversedAndLeavesTheTrialBalance()
        {
            var date = new DateTime(2017, 9, 5);
            using (var container = _servers.Request())
            {
                var entry = Posted(container, date, 77.70m);
                // A second Approve on an entry that is already approved returns false.
                Assert.False(container.Resolve<JournalEntryLogic>().Approve(entry.Id));
                Assert.True(container.Resolve<JournalEntryLogic>().VoidJournalEntry(entry.Id));

                var cash = Account(container, "11110");
                // Unlike the other reads, this one passes a trailing true, and the void lines are
                // expected in its result.
                var lines = container.Resolve<BookOfAccountLogic>().GetBookOfAccountTransactionList((int)cash, "en", DataRange.CustomDate, date, date, null, "", 1, 50, true).List;
                // The original debit is now Void, and a separate entry credits cash with the same
                // 77.70, also marked Void.
                Assert.Contains(lines, l => l.JournalEntryId == entry.Id && l.DebitCredit == FinancialTransactionType.Debit && l.BookOfAccountStatus == BookOfAccountStatus.Void);
                Assert.Contains(lines, l => l.JournalEntryId != entry.Id && l.DebitCredit == FinancialTransactionType.Credit && l.Value == 77.70m && l.BookOfAccountStatus == BookOfAccountStatus.Void);

                var trialBalance = container.Resolve<TrialBalanceLogic>().GetReport(FilterBy.Month, "2017-09");
                // Both columns read zero for the month, so the voided pair leaves the trial
                // balance untouched.
                Assert.Contains(trialBalance.Assets, a => a.Code == "11110" && a.DebitValue2 == 0m && a.CreditValue2 == 0m);
            }
        }

        [Fact]
        public void TheFiscalPeriodFollowsThePeriodSetting()
        {
            using (var container = _servers.Request())
            {
                var periodSettings = container.Resolve<PeriodSettingLogic>();
                // The finally block runs even when an assertion fails, because the period setting
                // is shared with later tests.
                try
                {
                    // A year ending on the last day of June; the company opened on 1 August 2017.
                    Assert.True(periodSettings.CreateUpdate(new PeriodSetting { OpeningCompanyDate = new DateTime(2017, 8, 1), FisaclYearDayEnd = 0, FisaclYearMonthEnd = 6, FisaclYearEnd = 2018 }));
                    // With the year ending in June, the first fiscal year begins at the opening
                    // date and ends at 23:59:59 on the last day of June.
                    var fiscalYears = container.Resolve<FiscalYearLogic>();
                    var first = fiscalYears.GetFiscalYear(new DateTime(2018, 3, 1));
                    Assert.Equal(new DateTime(2017, 8, 1), first.BeginPeriod);
                    Assert.Equal(new DateTime(2018, 6, 30, 23, 59, 59), first.EndPeriod);
                    // A fiscal year is named by the year it ends in, so 2019 runs from the July
                    // before through the end of June.
                    var next = fiscalYears.GetFiscalYear(2019);
                    Assert.Equal(new DateTime(2018, 7, 1), next.BeginPeriod);
                    Assert.Equal(new DateTime(2019, 6, 30, 23, 59, 59), next.EndPeriod);

                    // These two postings fall on the last day of one fiscal year and the first day
                    // of the next; only the 1000 lies in fiscal 2019, so the 55.5 must not be
                    // counted.
                    Posted(container, new DateTime(2018, 6, 30), 55.5m);
                    Posted(container, new DateTime(2018, 7, 1), 1000m);
                    var profitAndLoss = container.Resolve<ProfitAndLossLogic>().GetReport(FilterBy.FiscalPeriod, "2019", 6);
                    Assert.Contains(Flatten(profitAndLoss.Revenue), r => r.Code == "43000" && r.Value == 1000m);
                    // The short format joins the start and end days, each written as day, month
                    // and year, with _to_.
                    Assert.Equal("01072018_to_30062019", profitAndLoss.PeriodShortFormat);
                }
                finally
                {
                    // Back to calendar years for the other tests.
                    periodSettings.CreateUpdate(new PeriodSetting { OpeningCompanyDate = new DateTime(2000, 1, 1), FisaclYearDayEnd = 0, FisaclYearMonthEnd = 12, FisaclYearEnd = 2018 });
                }
            }
        }

        [Fact]
        public void ApprovedJournalVouchersAreNumberedInTheirMonth()
        {
            var date = new DateTime(2016, 2, 29);
            using (var container = _servers.Request())
            {
                var first = Posted(container, date, 10m);
                // The second voucher is dated a day earlier but approved later, and its serial
                // still follows the first: JV, year, month and a four-digit counter within the
                // month.
                var second = Posted(container, date.AddDays(-1), 20m);

                var journals = container.Resolve<JournalEntryLogic>();
                Assert.Equal("JV2016020001", journals.GetJournalEntryList(null, first.Id, null).Single().DocumentSerial);
                Assert.Equal("JV2016020002", journals.GetJournalEntryList(null, second.Id, null).Single().DocumentSerial);
                // The last serial issued in that month is the second voucher's.
                Assert.Equal("JV2016020002", journals.GetLastDocumentSerial(DocumentTypes.JournalVoucher, date));
            }
        }

        [Fact]
        public void AnApprovedJournalVoucherLeadsToTheNextAndThePreviousByNumber()
        {
            var date = new DateTime(2014, 3, 10);
            using (var container = _servers.Request())
            {
                // Three vouchers on one date are numbered 0001 to 0003 in the order they were
                // posted, provided no other test posts in that month.
                var vouchers = new[] { Posted(container, date, 1m), Posted(container, date, 2m), Posted(container, date, 3m) };

                var journals = container.Resolve<JournalEntryLogic>();
                // From the middle voucher, Next and Previous lead to its neighbours by serial.
                Assert.Equal("JV2014030003", journals.FindNextPreviousJournalEntry(vouchers[1].Id, FindType.Next, "en").List.Single().DocumentSerial);
                Assert.Equal("JV2014030001", journals.FindNextPreviousJournalEntry(vouchers[1].Id, FindType.Previous, "en").List.Single().DocumentSerial);
                // An id no entry has leads nowhere.
                Assert.Empty(journals.FindNextPreviousJournalEntry(0, FindType.Next, "en").List);
            }
        }

        [Fact]
        public void AnOpeningBalanceIsNumberedAndReadBack()
        {
            using (var container = _servers.Request())
            {
                var opening = container.Resolve<ConversionBalanceLogic>().CreateConversionBalance(new JournalEntry
                {
                    DocumentType = DocumentTypes.Conversion,
                    DocumentDate = new DateTime(2015, 1, 1),
                    Description = "Opening balance",
                    BookOfAccounts = new List<BookOfAccount>
                    {
                        new BookOfAccount { RowNumber = 1, ChartOfAccountId = Account(container, "11110"), DebitCredit = FinancialTransactionType.Debit, Value = 500m },
                        new BookOfAccount { RowNumber = 2, ChartOfAccountId = Account(container, "43000"), DebitCredit = FinancialTransactionType.Credit, Value = 500m }
                    }
                });
                // Only the ending is checked: the year, the month and the counter 0001.
                Assert.EndsWith("2015010001", opening.DocumentSerial);
                // GetConversionBalance takes no arguments and must return the entry just created.
                Assert.Equal(opening.Id, container.Resolve<ConversionBalanceLogic>().GetConversionBalance().Id);
            }
        }

        [Fact]
        public void AnUnusedAccountIsAddedEditedAndDeletedWhileAUsedOrDuplicateCodeIsRefused()
        {
            // One call a request, as the client makes them (adding an account disposes its request's context).
            Func<Func<BankAccountLogic, object>, object> call = f =>
            {
                using (var container = _servers.Request())
                {
                    return f(container.Resolve<BankAccountLogic>());
                }
            };
            long parentId, cash;
            using (var container = _servers.Request())
            {
                // Accounts are added as children of 53000 in company 1.
                parentId = container.Resolve<IDataHandler<ChartOfAccount>>().Find(c => c.CompanyId == 1 && c.Code == "53000").Id;
                cash = Account(container, "11110");
                // The posting puts account 11110 in use, so removing it is refused further down.
                Posted(container, new DateTime(2010, 1, 4), 1m);
            }
            // The logic supplies a free code under the parent instead of the test choosing one.
            var code = (string)call(a => a.GetAvailableChartOfAccountCode(parentId));
            var added = (ChartOfAccountTreeResult)call(a => a.CreateChartOfAccount(new ChartOfAccount { ParentId = parentId, Code = code, NameLocal = "ค่าทดสอบ", NameForeign = "Test expense" }));
            // No category was given, so Expense is expected to come from the parent.
            Assert.Equal(ChartOfAccountCategory.Expense, added.Category);
            // Assert.Throws matches the exact type, so the duplicate must surface as a plain
            // Exception carrying this message key, not as a subclass.
            Assert.Equal("ERROR.COA_CODE_DUPLICATE", Assert.Throws<Exception>(() => call(a => a.CreateChartOfAccount(new ChartOfAccount { ParentId = parentId, Code = code, NameLocal = "ซ้ำ" }))).Message);

            var account = (ChartOfAccount)call(a => a.FindCharOfAccountById(added.Id));
            account.NameForeign = "Edited expense";
            // Changing only the foreign name is accepted and returned in the tree result.
            Assert.Equal("Edited expense", ((ChartOfAccountTreeResult)call(a => a.UpdateChartOfAccount(added.Id, account))).NameForeign);
            // Renaming the code to 53100 is expected to clash with an existing account and be
            // refused like a duplicate add.
            account.Code = "53100";
            Assert.Equal("ERROR.COA_CODE_DUPLICATE", Assert.Throws<Exception>(() => call(a => a.UpdateChartOfAccount(added.Id, account))).Message);

            // An account that has postings cannot be removed and raises FlowAdvanceException.
            Assert.Throws<FlowAdvanceException>(() => call(a => a.RemoveChartOfAccount(cash)));
            // The new account has no postings, so it can be removed.
            Assert.True((bool)call(a => a.RemoveChartOfAccount(added.Id)));
            using (var container = _servers.Request())
            {
                Assert.DoesNotContain(container.Resolve<ChartOfAccountLogic>().GetLeafNodes(), c => c.Code == code);
                Assert.Contains(container.Resolve<ChartOfAccountLogic>().GetLeafNodes(), c => c.Id == cash);
            }
        }

        [Fact]
        public void TheGeneralLedgerWorkbookOfAnAccountWithNoEntriesIsWrittenUnderItsCode()
        {
            ChartOfAccountTreeResult unused;
            using (var container = _servers.Request())
            {
                var accounts = container.Resolve<BankAccountLogic>();
                var parentId = container.Resolve<IDataHandler<ChartOfAccount>>().Find(c => c.CompanyId == 1 && c.Code == "53000").Id;
                // The account is created in one request and exported in another.
                unused = accounts.CreateChartOfAccount(new ChartOfAccount { ParentId = parentId, Code = accounts.GetAvailableChartOfAccountCode(parentId), NameLocal = "ค่าไม่ได้ใช้", NameForeign = "Unused expense" });
            }
            using (var container = _servers.Request())
            {
                var export = container.Resolve<BookOfAccountExportLogic>();
                // Sets the query for the unused account, page 1 of 100, before GetExcelFile reads
                // it.
                export.SetQuery((int)unused.Id, "", 1, 100, false, null);
                // Item1 holds the workbook data and Item2 the file name.
                var file = export.GetExcelFile("en");

                // The file name contains _GL_ followed by the account code.
                Assert.Contains("_GL_" + unused.Code + "_", file.Item2);
                using (var workbook = new ExcelPackage(file.Item1))
                {
                    // The code is written to row 5, column B of the only sheet even though the
                    // account has no lines.
                    Assert.Equal(unused.Code, workbook.Workbook.Worksheets.Single().Cells[5, 2].Value);
                }
            }
        }

        [Fact]
        public void TheProfitAndLossWorkbookComparesTwoYearsAccountByAccount()
        {
            using (var container = _servers.Request())
            {
                // One revenue posting in each year: 321 in the later year and 123 in the earlier.
                Posted(container, new DateTime(2012, 6, 10), 321m);
                Posted(container, new DateTime(2011, 3, 3), 123m);

                var export = container.Resolve<ProfitAndLossExportLogic>();
                // Year 2012 compared with 2011.
                export.SetQuery(FilterBy.Year, "2012", true, "2011");
                var file = export.GetExcelFile("en");

                using (var workbook = new ExcelPackage(file.Item1))
                {
                    // Columns F to H: the year, the year compared, the difference.
                    var sheet = workbook.Workbook.Worksheets.Single();
                    // Finds the row whose label is in column A or, when A is empty, in column B,
                    // and returns columns F to H; Single fails if the label is missing or
                    // repeated.
                    Func<string, object[]> row = name => Enumerable.Range(1, sheet.Dimension.End.Row)
                        .Where(r => (sheet.Cells[r, 1].Value ?? sheet.Cells[r, 2].Value) as string == name)
                        .Select(r => new[] { sheet.Cells[r, 6].Value, sheet.Cells[r, 7].Value, sheet.Cells[r, 8].Value }).Single();
                    // Row 6, column F holds the heading for the reported year.
                    Assert.Equal("1 Jan - 31 Dec 2012", sheet.Cells[6, 6].Value);
                    // The cells are compared as doubles: 321, 123, and their difference 321 − 123
                    // = 198.
                    Assert.Equal(new object[] { 321d, 123d, 198d }, row("Other revenue"));
                    // Net income equals other revenue because the test expects no other revenue or
                    // expense in either year.
                    Assert.Equal(new object[] { 321d, 123d, 198d }, row("Net Income (Losses)"));
                }
            }
        }
    }
}

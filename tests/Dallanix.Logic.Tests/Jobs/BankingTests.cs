/*
 * Integration tests of the banking channels (bank accounts, petty cash, cheques and credit cards)
 * run through the same logic classes the screens use, all for company id 1. A channel is opened by
 * choosing its folder from the channel's kind, taking the next free code under that folder and
 * then creating the chart node, usually inside a request of its own. Its effects are then read
 * back in a fresh request container: codes under system folders, channel listings, ledger postings
 * of transfers and top-ups, statement import, refusal of duplicates, removal and status changes.
 */
using System;
using System.Linq;
using Core.Helpers;
using Dallanix.Data;
using Dallanix.Data.Model;
using Dallanix.Data.Models;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using Nancy.TinyIoc;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// Tests of one xUnit collection don't run in parallel with each other, so the requests below
    /// never interleave with those of another test in it.
    /// </summary>
    [Collection("servers")]
    public class BankingTests
    {
        /// <summary>
        /// The shared fixture keeps its data across tests, so each test uses its own account number
        /// prefix and checks only its own node ids with Contains or Single, never list counts.
        /// </summary>
        private readonly Servers _servers;

        public BankingTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Opens a bank account channel the way the banking screen does: under the folder of its
        /// account type, with the next free code there.
        /// </summary>
        private static ChartOfAccountTreeResult OpenBankAccount(TinyIoCContainer container, string number)
        {
            // The channel's BankAccount decides its folder, so it must be set on the node before
            // FindCharOfAccountFolder is called.
            var logic = container.Resolve<BankAccountLogic>();
            var coa = new ChartOfAccount
            {
                BankAccount = new BankAccount { BankId = 1, AccountName = "Operating", AccountNumber = number, AccountType = (int)BankAccountType.Saving, Branch = "Silom" }
            };
            // The parent must be known before the code, because the free code is looked up under
            // that folder; ParentId.Value throws if no folder was found.
            coa.ParentId = logic.FindCharOfAccountFolder(coa);
            coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
            // The returned node carries the chart Id, Code, NameForeign and the channel row with
            // its own Id, which is what the tests later pass on as channel ids.
            return logic.CreateChartOfAccount(coa);
        }

        internal static ChartOfAccountTreeResult OpenPettyCash(TinyIoCContainer container, string name)
        {
            var logic = container.Resolve<PettyCashLogic>();
            // CashLimit is only a limit: the listing test expects a remaining balance of 0 right
            // after opening.
            var coa = new ChartOfAccount { PettyCash = new PettyCash { Name = name, CashHolderId = 1, CashLimit = 5000 } };
            coa.ParentId = logic.FindCharOfAccountFolder(coa);
            coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
            return logic.CreateChartOfAccount(coa);
        }

        /// <summary>
        /// A cheque hangs on a bank account id; a second cheque for the same account is refused,
        /// and an account that holds one can't be removed.
        /// </summary>
        private static ChartOfAccountTreeResult OpenCheque(TinyIoCContainer container, long bankAccountId)
        {
            var logic = container.Resolve<ChequeLogic>();
            var coa = new ChartOfAccount { Cheque = new Cheque { BankAccountId = bankAccountId } };
            coa.ParentId = logic.FindCharOfAccountFolder(coa);
            coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
            return logic.CreateChartOfAccount(coa);
        }

        /// <summary>
        /// Each call is one request, as the host makes it: a channel's creation ends its request's
        /// database context.
        /// </summary>
        private T InRequest<T>(Func<TinyIoCContainer, T> call)
        {
            // Disposing the container ends the request, so anything read lazily must be
            // materialised inside call, as the listings do with .List.
            using (var container = _servers.Request())
            {
                return call(container);
            }
        }

        private static string FolderCode(TinyIoCContainer container, ChartOfAccountId systemCode)
        {
            // The SystemChartOfAccount row maps a system code to the folder's chart id, and a
            // second lookup turns that id into the folder's Code.
            var folderId = container.Resolve<IDataHandler<SystemChartOfAccount>>()
                .Find(c => c.CompanyId == 1 && c.SystemCode == (int)systemCode).ChartOfAccountId;
            return container.Resolve<IDataHandler<ChartOfAccount>>().Find(c => c.Id == folderId).Code;
        }

        [Fact]
        public void ABankAccountOpenedGetsItsLedgerAccountUnderTheBankFolderAndIsListed()
        {
            ChartOfAccountTreeResult node;
            // The node is created in one request and checked in another, so the assertions read
            // what was stored rather than what the creating request still holds.
            using (var container = _servers.Request())
            {
                node = OpenBankAccount(container, "111-2-33333-1");
            }
            using (var container = _servers.Request())
            {
                // A child code is the folder code, then a dot, then its own part.
                Assert.StartsWith(FolderCode(container, ChartOfAccountId.SavingAccount) + ".", node.Code);
                // The foreign name is the bank's name, a space and the account number.
                Assert.Equal("Kasikornbank 111-2-33333-1", node.NameForeign);
                var listed = container.Resolve<BankingChannelsService>().FindResultBy(new SimpleQuery()).List;
                // A newly opened bank account is listed with status WaitApprove; its Detail is a
                // BankAccountResult because the channel type is BankAccount.
                Assert.Contains(listed, c => c.ChartOfAccountId == node.Id && c.BankingChannelType == BankingChannelType.BankAccount
                    && ((BankAccountResult)c.Detail).AccountNumber == "111-2-33333-1" && ((BankAccountResult)c.Detail).Status == BankingChannelsStatus.WaitApprove);
            }
        }

        [Fact]
        public void AnAccountOfTheChartCarriesItsOwnBankAccount()
        {
            // Only the second account is checked; the first exists so that reading the wrong
            // account's row would show up as the wrong number.
            InRequest(c => OpenBankAccount(c, "777-0-00001-1"));
            var second = InRequest(c => OpenBankAccount(c, "777-0-00002-2"));

            using (var container = _servers.Request())
            {
                var logic = container.Resolve<Dallanix.Logic.GeneralLedger.ChartOfAccountLogic>();
                Assert.Equal("777-0-00002-2", logic.GetChartOfAccount(second.Id).BankAccount.AccountNumber);
                var folderId = container.Resolve<IDataHandler<SystemChartOfAccount>>().Find(s => s.CompanyId == 1 && s.SystemCode == (int)ChartOfAccountId.SavingAccount).ChartOfAccountId;
                // The folder itself is a plain chart node with no bank account.
                Assert.Null(logic.GetChartOfAccount(folderId).BankAccount);
            }
        }

        [Fact]
        public void APettyCashOpenedStartsEmptyUnderThePettyCashFolderAndIsListed()
        {
            ChartOfAccountTreeResult node;
            using (var container = _servers.Request())
            {
                node = OpenPettyCash(container, "Front desk");
            }
            using (var container = _servers.Request())
            {
                Assert.StartsWith(FolderCode(container, ChartOfAccountId.PettyCash) + ".", node.Code);
                var listed = container.Resolve<PettyCashLogic>().GetPettyCashList();
                // Unlike a bank account, a new petty cash is listed as Active right away.
                Assert.Contains(listed, p => p.ChartOfAccountId == node.Id && p.Name == "Front desk" && p.RemainingBalance == 0 && p.Status == BankingChannelsStatus.Active);
            }
        }

        [Fact]
        public void ATransferBetweenTwoChannelsIsRecorded()
        {
            long from;
            long to;
            using (var container = _servers.Request())
            {
                // From and to are channel row ids (BankAccount.Id), not chart node ids.
                from = OpenBankAccount(container, "222-0-00001-1").BankAccount.Id;
            }
            using (var container = _servers.Request())
            {
                to = OpenBankAccount(container, "222-0-00002-2").BankAccount.Id;
            }
            using (var container = _servers.Request())
            {
                // GetImpress is sent but Transfer is stored, so TransferLogic sets the type
                // itself; the company comes from the current profile, not from the request.
                var result = container.Resolve<TransferLogic>().Transfer(new BankTransferResult
                {
                    Amount = 1250,
                    DocumentDate = DateTime.Today,
                    MethodPayment = PaymentMethod.BankTransfer,
                    FromBankingChannelId = from,
                    ToBankingChannelId = (int)to,
                    BankTransferType = BankTransferType.GetImpress
                });

                var stored = container.Resolve<IDataHandler<BankTransfer>>().Find(t => t.Id == result.Id);
                Assert.Equal(BankTransferType.Transfer, stored.BankTransferType);
                Assert.Equal(1, stored.CompanyId);
                Assert.Equal(1250, stored.Amount);
                Assert.Equal(from, stored.FromBankingChannelId);
                Assert.Equal((int)to, stored.ToBankingChannelId);
            }
        }

        [Fact]
        public void ACreditCardOpenedKeepsItsTypeAndBank()
        {
            var node = InRequest(c =>
            {
                var logic = c.Resolve<CreditCardLogic>();
                // CreditCardType names no values, so the test uses the raw number 1 and only
                // checks that it comes back unchanged.
                var coa = new ChartOfAccount { CreditCard = new CreditCard { BankId = 1, CardName = "Travel", CardNumber = "4111", Type = (CreditCardType)1, DueDate = 25, StatementDate = 10 } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                return logic.CreateChartOfAccount(coa);
            });

            // Each read is its own request: the list row gives the card's id, which GetCreditCard
            // takes as an int.
            var listed = InRequest(c => c.Resolve<CreditCardLogic>().GetCreditCardList()).Single(l => l.ChartOfAccountId == node.Id);
            var card = InRequest(c => c.Resolve<CreditCardLogic>().GetCreditCard((int)listed.Id));
            Assert.Equal((CreditCardType)1, listed.Type);
            Assert.Equal((CreditCardType)1, card.Type);
            Assert.Equal(1, listed.BankId);
            Assert.Equal(1, card.BankId);
            // Whatever bank name is resolved, the list and the detail must agree on it.
            Assert.Equal(listed.BankName, card.BankName);
        }

        private static System.Collections.Generic.IEnumerable<LedgerAccount> Ledger(TinyIoCContainer container, long chartOfAccountId, DateTime date)
        {
            // The range is a single custom day (date to date), first page of 50 rows; the chart id
            // is narrowed to int.
            return container.Resolve<Dallanix.Logic.GeneralLedger.BookOfAccountLogic>()
                .GetBookOfAccountTransactionList((int)chartOfAccountId, "en", DataRange.CustomDate, date, date, null, "", 1, 50).List;
        }

        [Fact]
        public void APettyCashToppedUpFromABankAccountRisesAndThePostingMovesTheMoney()
        {
            var bank = InRequest(c => OpenBankAccount(c, "666-0-00001-1"));
            var pettyCash = InRequest(c => OpenPettyCash(c, "Top-up desk"));
            var date = new DateTime(2026, 3, 2);

            // A top-up moves money from the bank channel to the petty cash channel, both named by
            // their channel row ids.
            InRequest(c => c.Resolve<TopupLogic>().Topup(new BankTransferResult
            {
                Amount = 800,
                DocumentDate = date,
                MethodPayment = PaymentMethod.BankAccount,
                FromBankingChannelId = bank.BankAccount.Id,
                ToBankingChannelId = (int)pettyCash.PettyCash.Id
            }));

            using (var container = _servers.Request())
            {
                // The petty cash balance goes from 0 to 800, the amount of the top-up.
                Assert.Equal(800, container.Resolve<PettyCashLogic>().GetPettyCashList().Single(p => p.ChartOfAccountId == pettyCash.Id).RemainingBalance);
                // The posting is double entry: the petty cash account is debited 800 and the bank
                // account credited 800 on the same day.
                Assert.Contains(Ledger(container, pettyCash.Id, date), l => l.DebitCredit == FinancialTransactionType.Debit && l.Value == 800);
                Assert.Contains(Ledger(container, bank.Id, date), l => l.DebitCredit == FinancialTransactionType.Credit && l.Value == 800);
            }
        }

        [Fact]
        public void APettyCashTransferredToCashOnHandIsPostedIntoCash()
        {
            var pettyCash = InRequest(c => OpenPettyCash(c, "Returning desk"));
            var date = new DateTime(2026, 3, 9);

            // With Cash as the method and no target channel, the money goes to the company's Cash
            // system account.
            InRequest(c => c.Resolve<TransferLogic>().Transfer(new BankTransferResult
            {
                Amount = 350,
                DocumentDate = date,
                MethodPayment = PaymentMethod.Cash,
                FromBankingChannelId = pettyCash.PettyCash.Id
            }));

            using (var container = _servers.Request())
            {
                // The cash account is found through its system code, as the folders are.
                var cash = container.Resolve<IDataHandler<SystemChartOfAccount>>().Find(c => c.CompanyId == 1 && c.SystemCode == (int)ChartOfAccountId.Cash).ChartOfAccountId;
                // Petty cash is credited 350 and cash is debited 350.
                Assert.Contains(Ledger(container, pettyCash.Id, date), l => l.DebitCredit == FinancialTransactionType.Credit && l.Value == 350);
                Assert.Contains(Ledger(container, cash, date), l => l.DebitCredit == FinancialTransactionType.Debit && l.Value == 350);
            }
        }

        [Fact]
        public void AKBankStatementStreamIsImportedOnceAndACountMismatchIsRefused()
        {
            // A pipe-separated stream: a header row with the statement date, two detail rows (a
            // deposit and a withdrawal) and a trailer giving the row count, 2.
            const string file = "H|KBANK|2026-03-02\n"
                + "D|0011223344|||0001|Silom|20260302|09:30:00|20260302|DEP|Cash deposit||1500.00||+|11500.00|ATM01\n"
                + "D|0011223344|||0001|Silom|20260302|14:05:00|20260302|WDL|Cheque paid|250.50||0000123|+|11249.50|TELLER\n"
                + "T|2\n";
            Func<string, APIClient.Models.StreamResponseModel> stream = text => new APIClient.Models.StreamResponseModel { Output = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)) };

            using (var container = _servers.Request())
            {
                var adapter = container.Resolve<Adapters.KBankStatmentHistoryAPIAdapter>();
                // Importing the same stream twice succeeds both times, yet only one statement is
                // stored, as Single below requires.
                Assert.True(adapter.Import(stream(file), 1));
                Assert.True(adapter.Import(stream(file), 1));
                // A trailer count of 3 against 2 detail rows is refused with a FlowDataException.
                var refused = Assert.Throws<Data.Exceptions.FlowDataException>(() => adapter.Import(stream(file.Replace("T|2", "T|3")), 1));
                Assert.Contains("Count mismatched", refused.Message);

                // The statement is stored in Mongo and found by the account number of its detail
                // rows.
                var statement = container.Resolve<StatementMongoDataHandler>()
                    .FindDocument(MongoDB.Driver.Builders<Data.Models.Mongo.MongoBankStatement>.Filter.Eq(m => m.AccountNumber, "0011223344")).Single();
                // The start date is the header's date.
                Assert.Equal(new DateTime(2026, 3, 2), statement.StartDate);
                Assert.Equal(2, statement.TotalRecords);
                // Both amounts come out positive, 1500 from the deposit column and 250.50 from the
                // withdrawal column, in file order.
                Assert.Equal(new[] { 1500m, 250.50m }, statement.Transactions.Select(t => t.Amount));
                // The second row's ending balance is kept as given: 11500.00 minus 250.50 is
                // 11249.50.
                Assert.Equal(11249.50m, statement.Transactions[1].EndingAccountBal);
            }
        }

        [Fact]
        public void AnAccountCodeOrABankAccountAlreadyTakenIsRefused()
        {
            var taken = InRequest(c => OpenBankAccount(c, "333-0-00001-1"));

            var duplicate = Assert.Throws<Exception>(() => InRequest(c =>
            {
                var logic = c.Resolve<BankAccountLogic>();
                // The code is forced to the one already taken instead of being asked for a free
                // one.
                var coa = new ChartOfAccount { Code = taken.Code, BankAccount = new BankAccount { BankId = 1, AccountNumber = "333-0-00002-2", AccountType = (int)BankAccountType.Saving } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                return logic.CreateChartOfAccount(coa);
            }));
            // The duplicate is refused with a plain Exception whose message is the error key.
            Assert.Equal("ERROR.COA_CODE_DUPLICATE", duplicate.Message);
            // The refused create leaves no bank account row behind.
            Assert.DoesNotContain(InRequest(c => c.Resolve<BankAccountLogic>().GetBankList()), b => b.AccountNumber == "333-0-00002-2");
            // The next free code skips the code already taken.
            Assert.NotEqual(taken.Code, InRequest(c => OpenBankAccount(c, "333-0-00003-3")).Code);

            InRequest(c => OpenCheque(c, taken.BankAccount.Id));
            Assert.Throws<FlowAdvanceException>(() => InRequest(c => OpenCheque(c, taken.BankAccount.Id)));
        }

        [Fact]
        public void AChannelInUseIsKeptAndAnUnusedOneIsRemoved()
        {
            var used = InRequest(c => OpenBankAccount(c, "444-0-00001-1"));
            InRequest(c => OpenCheque(c, used.BankAccount.Id));
            var unused = InRequest(c => OpenBankAccount(c, "444-0-00002-2"));
            // The listing is read once before removal, so the later listing shows that the removal
            // also reaches a listing that was read before.
            InRequest(c => c.Resolve<BankingChannelsService>().FindResultBy(new SimpleQuery()));

            var refused = Assert.Throws<FlowAdvanceException>(() => InRequest(c => c.Resolve<BankAccountLogic>().RemoveChartOfAccount(used.Id)));
            // The code tells why: the chart node's bank account holds a cheque.
            Assert.Equal((int)ExceptionCode.CoaAlreadyUsedInACheque, refused.Code);
            Assert.True(InRequest(c => c.Resolve<BankAccountLogic>().RemoveChartOfAccount(unused.Id)));

            var listed = InRequest(c => c.Resolve<BankingChannelsService>().FindResultBy(new SimpleQuery()).List);
            Assert.Contains(listed, l => l.ChartOfAccountId == used.Id);
            Assert.DoesNotContain(listed, l => l.ChartOfAccountId == unused.Id);
            // Removal is soft: the chart row stays, marked IsDelete.
            Assert.True(InRequest(c => c.Resolve<IDataHandler<ChartOfAccount>>().Find(a => a.Id == unused.Id).IsDelete));
        }

        [Fact]
        public async System.Threading.Tasks.Task AnActivatedBankAccountJoinsTheActivatedChannelsAlsoWhenServedFromTheCache()
        {
            var node = InRequest(c => OpenBankAccount(c, "555-0-00001-1"));
            // An empty filter list, not a null one, is passed to the per-type listing.
            var typeFilter = new SimpleQuery { Filter = new System.Collections.Generic.List<FilterOptions>() };

            using (var container = _servers.Request())
            {
                var before = await container.Resolve<BankingChannelsService>().GetBankingEachChannelsList(typeFilter);
                // Before activation the account isn't among the activated bank accounts.
                Assert.DoesNotContain(before.BankAccounts, b => b.ChartOfAccountId == node.Id);
            }
            // ChangeStatus takes the channel row id, not the chart node id.
            Assert.True(InRequest(c => c.Resolve<BankAccountLogic>().ChangeStatus(node.BankAccount.Id, BankingChannelsStatus.Activated)));

            using (var container = _servers.Request())
            {
                var after = await container.Resolve<BankingChannelsService>().GetBankingEachChannelsList(typeFilter);
                Assert.Contains(after.BankAccounts, b => b.ChartOfAccountId == node.Id);
            }
            // The first call fills the listing; the second is served from the cache and must still
            // show the account as Activated.
            InRequest(c => c.Resolve<BankingChannelsService>().FindResultBy(new SimpleQuery()));
            var cached = InRequest(c => c.Resolve<BankingChannelsService>().FindResultBy(new SimpleQuery()).List);
            Assert.Contains(cached, l => l.ChartOfAccountId == node.Id && ((BankAccountResult)l.Detail).Status == BankingChannelsStatus.Activated);
        }
    }
}

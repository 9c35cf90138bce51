/*
 * Tests fixed-asset registration, sale, donation, resetting to Registered, category deletion and
 * yearly depreciation against the shared test database, resolving each piece of logic from a
 * per-request container. Asset fills an unsaved asset's computed figures through the calculator,
 * and OfficeEquipment files such an asset under the shared office-equipment category and account
 * and then saves it. SystemAccount and Ledger let a test find the ledger lines that a sale or run
 * posted to one of company 1's system accounts on given dates. Run recalculates an unsaved asset
 * over a span of fiscal years, so the figures of a first, last or later year can be checked
 * without a depreciation run.
 */
using System;
using System.Linq;
using Core.Helpers;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// The xUnit collection gives every test here the one Servers fixture, so they all work on the
    /// same database, and records that one test leaves behind are visible to the tests after it.
    /// </summary>
    [Collection("servers")]
    public class FixedAssetTests
    {
        private readonly Servers _servers;

        /// <summary>
        /// xUnit passes in the collection's single Servers instance.
        /// </summary>
        public FixedAssetTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// An asset as the expense screen registers it: its figures worked out by the asset
        /// calculator in the order ExpenseHandleFixedAssetService applies it.
        /// </summary>
        private static FixedAssetResult Asset(IFixedAssetCalculatorService calculator, string code, DateTime start, decimal price, decimal taxLife)
        {
            var asset = new FixedAssetResult
            {
                Type = FixedAssetType.StandAlone,
                Code = code,
                Name = code,
                Quantity = 1,
                PurchaseDate = start,
                StartDate = start,
                AssetPurchasePrice = price,
                DepreciableAsset = true,
                TaxLife = taxLife,
                ExpenseCategoryId = 1
            };
            // The calculator calls run in a fixed sequence, each one passed the asset with the
            // figures above it already set. For a cost of 100,000 over 5 years they give a
            // residual value of 1 and an annual charge of 19,999.80, as the run test below
            // expects.
            asset.ResidualValue = calculator.CalculateResidualValue(asset, CreateUpdateMode.Create);
            asset.DepreciableAmount = calculator.CalculateDepreciableAmount(asset);
            asset.AnnualDepreciationPercent = calculator.CalculateAnnualDepreciationPercent(asset);
            asset.AnnualDepreciationAmount = calculator.CalculateAnnualDepreciationAmount(asset);
            asset.TotalDepreciationAmount = calculator.CalculateTotalDepreciationAmount(asset);
            asset.TaxAmount = calculator.calculateTaxAmount(asset);
            return asset;
        }

        [Fact]
        public void ARegisteredAssetIsDepreciatedStraightLineInItsYearsRun()
        {
            using (var container = _servers.Request())
            {
                var calculator = container.Resolve<IFixedAssetCalculatorService>();
                var registered = container.Resolve<IFixedAssetLogic>()
                    .CreateUpdateAsync(CreateUpdateMode.Add, Asset(calculator, "FA-RUN-2018", new DateTime(2018, 1, 1), 100000m, 5)).Result;

                var run = container.Resolve<IDepreciationLogic>().CreateAsync(new SimpleQuery { Year = 2018 }).Result;

                // A run holds lists of details inside lists, so they are flattened first, and
                // Single fails unless the run holds exactly one detail for this asset.
                var detail = run.List.SelectMany(c => c.List).Single(d => d.FixedAssetId == registered.Id);
                // 100,000 less a residual of 1 over 5 years: 999.99 × 20 = 19,999.80 for the whole year.
                Assert.Equal(19999.80m, detail.AnnualDepreciationAmount);
                // After the first full year the tax amount is the cost less that year's charge:
                // 100,000 − 19,999.80 = 80,000.20.
                Assert.Equal(100000m - 19999.80m, detail.TaxAmount);
                Assert.Equal(2018, run.FiscalYear);
            }
        }

        /// <summary>
        /// An office-equipment asset as the asset screen registers it: filed under the shared office
        /// equipment category, debited to the company's office equipment account.
        /// </summary>
        private static FixedAssetResult OfficeEquipment(Nancy.TinyIoc.TinyIoCContainer container, string code, DateTime start)
        {
            var asset = Asset(container.Resolve<IFixedAssetCalculatorService>(), code, start, 100000m, 5);
            // The lookup expects the seeded data to hold a shared category with the
            // office-equipment system code; taking .Id of the result depends on that row being
            // there.
            asset.ExpenseCategoryId = container.Resolve<IDataHandler<ExpenseCategory>>().Find(c => c.IsShare && c.SystemCode == (int)ChartOfAccountId.OfficeEquipmentOtherThanIndividual).Id;
            asset.ExpenseSystemCode = ChartOfAccountId.OfficeEquipmentOtherThanIndividual;
            // The debit account is company 1's system account for the same code, so the sale's
            // credit of the asset's cost lands on this account.
            asset.ExpenseDebitId = SystemAccount(container, (int)ChartOfAccountId.OfficeEquipmentOtherThanIndividual);
            return container.Resolve<IFixedAssetLogic>().CreateUpdateAsync(CreateUpdateMode.Add, asset).Result;
        }

        /// <summary>
        /// Returns the account on the debit side of company 1's system mapping, or its
        /// ChartOfAccountIdCredit when credit is set. Reading .Value on that nullable throws if the
        /// mapping has no credit account. Company 1 is the company that Servers.Request puts in the
        /// request header.
        /// </summary>
        private static long SystemAccount(Nancy.TinyIoc.TinyIoCContainer container, int systemCode, bool credit = false)
        {
            var system = container.Resolve<IDataHandler<SystemChartOfAccount>>().Find(c => c.CompanyId == 1 && c.SystemCode == systemCode);
            return credit ? system.ChartOfAccountIdCredit.Value : system.ChartOfAccountId;
        }

        /// <summary>
        /// Reads one account's book lines for a single day, passed as both the start and the end of
        /// the range, and returns only the first page of 50.
        /// </summary>
        private static System.Collections.Generic.List<LedgerAccount> Ledger(Nancy.TinyIoc.TinyIoCContainer container, long chartOfAccountId, DateTime date)
        {
            return container.Resolve<Dallanix.Logic.GeneralLedger.BookOfAccountLogic>()
                .GetBookOfAccountTransactionList((int)chartOfAccountId, "en", DataRange.CustomDate, date, date, null, "", 1, 50).List.ToList();
        }

        [Fact]
        public void ANewAssetIsStoredWithoutTheSellDateTheScreenSent()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IFixedAssetLogic>();
                // SellDate is set on an asset that is being added, and the test checks that the
                // saved record does not keep it.
                var asset = Asset(container.Resolve<IFixedAssetCalculatorService>(), "FA-NO-SELL-DATE", new DateTime(2019, 1, 1), 100000m, 5);
                asset.SellDate = new DateTime(2020, 6, 30);
                var registered = logic.CreateUpdateAsync(CreateUpdateMode.Add, asset).Result;

                Assert.Null(logic.FindAssetsById(registered.Id).SellDate);
                // Out of the later tests' depreciation runs.
                Assert.True(logic.DeleteAsync(registered.Id).Result);
            }
        }

        [Fact]
        public void DeletingCategoriesOneOfWhichAnAssetUsesIsRefusedAndDeletesNone()
        {
            long[] ids;
            long assetId;
            using (var container = _servers.Request())
            {
                var categories = container.Resolve<Dallanix.Logic.Logics.ExpenseCategoryLogic>();
                // Both categories are created with only a name; the first is then given to an
                // asset and the second stays unused.
                ids = new[] { "Category of an asset", "Category of nothing" }.Select(name => categories.Create(new ExpenseCategory { Name = name }).Id).ToArray();
                var asset = Asset(container.Resolve<IFixedAssetCalculatorService>(), "FA-CATEGORY", new DateTime(2019, 1, 1), 100000m, 5);
                asset.ExpenseCategoryId = ids[0];
                assetId = container.Resolve<IFixedAssetLogic>().CreateUpdateAsync(CreateUpdateMode.Add, asset).Result.Id;

                // Deleting the two together must throw, because the first category is in use by
                // the asset.
                Assert.Throws<Dallanix.Logic.Exceptions.FlowAdvanceException>(() => categories.Delete(ids.ToList()));
            }
            using (var container = _servers.Request())
            {
                // Checking through a new request's container, after the first was disposed, shows
                // that neither category was marked deleted, not even the unused one.
                Assert.All(ids, id => Assert.False(container.Resolve<IDataHandler<ExpenseCategory>>().Find(c => c.Id == id).IsDelete));
                // Out of the later tests' depreciation runs.
                Assert.True(container.Resolve<IFixedAssetLogic>().DeleteAsync(assetId).Result);
            }
        }

        [Fact]
        public void ARegisteredAssetSoldIsMarkedSoldAndItsSaleIsPosted()
        {
            var sold = new DateTime(2021, 6, 30);
            using (var container = _servers.Request())
            {
                var asset = OfficeEquipment(container, "FA-SELL", new DateTime(2019, 1, 1));
                // The sale passes the depreciation to date and the tax amount itself: cost
                // 100,000, depreciation 50,000, so a book value of 50,000 against a price of
                // 70,000.
                Assert.True(container.Resolve<IFixedAssetLogic>().AddPayment(asset.Id, new FixedAsset { SellDate = sold, SellPrice = 70000m, TotalDepreciationAmount = 50000m, TaxAmount = 50000m }).Result);

                Assert.Equal(FixedAssetStatus.Sold, container.Resolve<IFixedAssetLogic>().FindAssetsById(asset.Id).Status);
                // The asset leaves at its cost against its depreciation so far, the buyer owes the
                // price and the gain over the book value is disposal income.
                Assert.Contains(Ledger(container, asset.ExpenseDebitId.Value, sold), l => l.DebitCredit == FinancialTransactionType.Credit && l.Value == 100000m);
                // The credit-side account of system code 4012 takes a debit of the 50,000
                // depreciation.
                Assert.Contains(Ledger(container, SystemAccount(container, 4012, true), sold), l => l.DebitCredit == FinancialTransactionType.Debit && l.Value == 50000m);
                Assert.Contains(Ledger(container, SystemAccount(container, MasterChartOfAccountIds.AccountReceivable), sold), l => l.DebitCredit == FinancialTransactionType.Debit && l.Value == 70000m);
                // The gain is 70,000 − (100,000 − 50,000) = 20,000, credited on the day of the
                // sale.
                Assert.Contains(Ledger(container, SystemAccount(container, MasterChartOfAccountIds.DisposalIncome), sold), l => l.DebitCredit == FinancialTransactionType.Credit && l.Value == 20000m);
            }
        }

        [Fact]
        public void ASoldAssetResetToRegisteredHasItsSaleVoided()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IFixedAssetLogic>();
                var asset = OfficeEquipment(container, "FA-RESET", new DateTime(2019, 1, 1));
                Assert.True(logic.AddPayment(asset.Id, new FixedAsset { SellDate = new DateTime(2021, 3, 31), SellPrice = 70000m, TotalDepreciationAmount = 50000m, TaxAmount = 50000m }).Result);
                // Setting a sold asset back to Registered is what should void the sale's postings.
                Assert.True(logic.ChangeStatusAsync(asset.Id, FixedAssetStatus.Registered).Result);

                Assert.Equal(FixedAssetStatus.Registered, logic.FindAssetsById(asset.Id).Status);
                var sale = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == asset.Id && j.ReferenceDocumentType == DocumentTypes.FixedAsset && j.IsSystemDocument).ToList();
                // NotEmpty keeps the next check from passing trivially, since DoesNotContain holds
                // on an empty list; the sale's system entries are still stored, but none may stay
                // approved.
                Assert.NotEmpty(sale);
                Assert.DoesNotContain(sale, j => j.Status == JournalEntryStatus.Approved);
            }
        }

        [Fact]
        public void ADonatedAssetResetToRegisteredHasItsDisposalVoided()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IFixedAssetLogic>();
                var asset = OfficeEquipment(container, "FA-DONATE-RESET", new DateTime(2019, 1, 1));
                // A donation records only the disposal date and the depreciation figures, with no
                // price.
                Assert.True(logic.AddDonateDestroy(asset.Id, new FixedAsset { SellDate = new DateTime(2021, 3, 31), TotalDepreciationAmount = 50000m, TaxAmount = 50000m }).Result);
                Assert.True(logic.ChangeStatusAsync(asset.Id, FixedAssetStatus.Registered).Result);

                var disposal = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == asset.Id && j.ReferenceDocumentType == DocumentTypes.FixedAsset && j.IsSystemDocument).ToList();
                Assert.NotEmpty(disposal);
                Assert.DoesNotContain(disposal, j => j.Status == JournalEntryStatus.Approved);
                // Out of the later tests' depreciation runs.
                Assert.True(logic.DeleteAsync(asset.Id).Result);
            }
        }

        [Fact]
        public void ADepreciationRunPostsEachMonthsChargeAgainstAccumulatedDepreciation()
        {
            using (var container = _servers.Request())
            {
                // The only asset this test registers starts in 2022, so the 2022 run charges it
                // for the whole year.
                OfficeEquipment(container, "FA-POST-2022", new DateTime(2022, 1, 1));
                var run = container.Resolve<IDepreciationLogic>().CreateAsync(new SimpleQuery { Year = 2022 }).Result;

                var stored = container.Resolve<IDataHandler<Depreciation>>().Find(d => d.Id == run.Id);
                // The stored run record must not report a failed rule compile.
                Assert.NotEqual(RuleCompileStatus.Failed, stored.RuleCompileStatus);
                var year = container.Resolve<Dallanix.Logic.GeneralLedger.BookOfAccountLogic>();
                var charged = year.GetBookOfAccountTransactionList((int)SystemAccount(container, 4012), "en", DataRange.CustomDate, new DateTime(2022, 1, 1), new DateTime(2022, 12, 31), null, "", 1, 50).List;
                var accumulated = year.GetBookOfAccountTransactionList((int)SystemAccount(container, 4012, true), "en", DataRange.CustomDate, new DateTime(2022, 1, 1), new DateTime(2022, 12, 31), null, "", 1, 50).List;
                // Twelve monthly debits on the charge account, the first one dated at the end of
                // January, must add up to the year's 19,999.80; an even split would be 1,666.65 a
                // month. The accumulated account's credits must come to the same total.
                Assert.Equal(12, charged.Count(l => l.DebitCredit == FinancialTransactionType.Debit));
                Assert.Equal(new DateTime(2022, 1, 31), charged.Min(l => l.PostedDate).Value.Date);
                Assert.Equal(19999.80m, charged.Sum(l => l.Value));
                Assert.Equal(19999.80m, accumulated.Where(l => l.DebitCredit == FinancialTransactionType.Credit).Sum(l => l.Value));
            }
        }

        /// <summary>
        /// Builds the standard 100,000 asset without saving it and recalculates it from its start
        /// year through toYear. The tests read the returned detail as that last year's figures.
        /// </summary>
        private DepreciationDetailResult Run(DateTime start, decimal taxLife, int toYear)
        {
            using (var container = _servers.Request())
            {
                var asset = Asset(container.Resolve<IFixedAssetCalculatorService>(), "FA-CALC", start, 100000m, taxLife).ToDepreciationDetailResult();
                // Over the company's fiscal years, as DepreciationLogic recalculates an asset for a run.
                var years = container.Resolve<IFiscalYearLogic>().GetFiscalYears(start.Year, toYear);
                return container.Resolve<IDepreciationCalculatorService>().ReCalculate(asset, years);
            }
        }

        [Fact]
        public void TheFirstYearIsChargedOnlyForTheDaysTheAssetWasHeld()
        {
            // Held from 1 July to 31 December 2019, the asset counts 184 days.
            var firstYear = Run(new DateTime(2019, 7, 1), 5, 2019);

            Assert.Equal(184, firstYear.Days);
            // 19,999.80 × 184 / 365 = 10,082.0910…, which rounds to 10,082.09.
            Assert.Equal(Math.Round(19999.80m * 184 / 365, 2), firstYear.AnnualDepreciationAmount);
        }

        [Fact]
        public void TheYearTaxLifeEndsWritesTheAssetDownToItsResidualValue()
        {
            // Started on 2 January, its tax life ends on the first day of 2024's fiscal year.
            var lastYear = Run(new DateTime(2019, 1, 2), 5, 2024);

            Assert.Equal(1m, lastYear.ResidualValue);
            Assert.Equal(1m, lastYear.TaxAmount);
            // By the year its life ends, the whole depreciable amount of 100,000 − 1 = 99,999 has
            // been written off, leaving the residual value of 1 as the tax amount.
            Assert.Equal(99999m, lastYear.TotalDepreciationAmount);

            using (var container = _servers.Request())
            {
                // A residual value the user changed is kept when the asset is updated.
                var calculator = container.Resolve<IFixedAssetCalculatorService>();
                var edited = Asset(calculator, "FA-EDIT", new DateTime(2019, 1, 2), 100000m, 5);
                edited.ResidualValue = 500m;
                // In Update mode the calculator returns the residual value already on the asset,
                // here 500, where Create mode worked it out as 1 in Asset.
                Assert.Equal(500m, calculator.CalculateResidualValue(edited, CreateUpdateMode.Update));
            }
        }

        [Fact]
        public void AFullyDepreciatedAssetIsChargedNothingMore()
        {
            // By 2026 the five-year life that started in mid-2019 has ended, so the year counts no
            // days, has no charge, and the tax amount stays at the residual value of 1.
            var afterLife = Run(new DateTime(2019, 7, 1), 5, 2026);

            Assert.Equal(0, afterLife.Days);
            Assert.Equal(0m, afterLife.AnnualDepreciationAmount);
            Assert.Equal(1m, afterLife.TaxAmount);
        }
    }
}

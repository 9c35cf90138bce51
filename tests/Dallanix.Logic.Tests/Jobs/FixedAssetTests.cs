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
    [Collection("servers")]
    public class FixedAssetTests
    {
        private readonly Servers _servers;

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

                var detail = run.List.SelectMany(c => c.List).Single(d => d.FixedAssetId == registered.Id);
                // 100,000 less a residual of 1 over 5 years: 999.99 × 20 = 19,999.80 for the whole year.
                Assert.Equal(19999.80m, detail.AnnualDepreciationAmount);
                Assert.Equal(100000m - 19999.80m, detail.TaxAmount);
                Assert.Equal(2018, run.FiscalYear);
            }
        }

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
            var firstYear = Run(new DateTime(2019, 7, 1), 5, 2019);

            Assert.Equal(184, firstYear.Days);
            Assert.Equal(Math.Round(19999.80m * 184 / 365, 2), firstYear.AnnualDepreciationAmount);
        }

        [Fact]
        public void TheYearTaxLifeEndsWritesTheAssetDownToItsResidualValue()
        {
            // Started on 2 January, its tax life ends on the first day of 2024's fiscal year.
            var lastYear = Run(new DateTime(2019, 1, 2), 5, 2024);

            Assert.Equal(1m, lastYear.ResidualValue);
            Assert.Equal(1m, lastYear.TaxAmount);
            Assert.Equal(99999m, lastYear.TotalDepreciationAmount);

            using (var container = _servers.Request())
            {
                // A residual value the user changed is kept when the asset is updated.
                var calculator = container.Resolve<IFixedAssetCalculatorService>();
                var edited = Asset(calculator, "FA-EDIT", new DateTime(2019, 1, 2), 100000m, 5);
                edited.ResidualValue = 500m;
                Assert.Equal(500m, calculator.CalculateResidualValue(edited, CreateUpdateMode.Update));
            }
        }

        [Fact]
        public void AFullyDepreciatedAssetIsChargedNothingMore()
        {
            var afterLife = Run(new DateTime(2019, 7, 1), 5, 2026);

            Assert.Equal(0, afterLife.Days);
            Assert.Equal(0m, afterLife.AnnualDepreciationAmount);
            Assert.Equal(1m, afterLife.TaxAmount);
        }
    }
}

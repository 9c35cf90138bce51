/*
 * Checks the dashboard services through the shared test servers: the monthly chart, the dashboard
 * cache and the outstanding payments list. ThisMonth reads the chart in its own request and
 * returns the current month's row. A test can therefore read that row before and after creating a
 * document and compare the difference, which stays the same whatever other tests have posted.
 * Documents are always created in requests separate from the reads that check them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics.Charts;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// Shares the Servers fixture of the xUnit servers collection, whose tests do not run in
    /// parallel with one another.
    /// </summary>
    [Collection("servers")]
    public class DashboardTests
    {
        private readonly Servers _servers;

        public DashboardTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Picks the row for today's year and month; Single throws if the chart has no such row or
        /// more than one. The isVat flag goes straight to GetChartData.
        /// </summary>
        private DocumentTotalMonthlyModel ThisMonth(FilterChart filter, bool isVat)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IChartLogic>().GetChartData(filter, isVat)
                    .Single(m => m.Year == DateTime.Today.Year && m.Month == DateTime.Today.Month);
            }
        }

        [Fact]
        public void AnInvoiceIssuedThisMonthAddsItsValueAndVatToTheMonthOnTheChart()
        {
            // Read before the invoice exists, so the differences below measure only this invoice.
            var before = ThisMonth(FilterChart.ThisYear, true);
            using (var container = _servers.Request())
            {
                var customer = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    NameLocal = "Chart Customer",
                    CompanyTaxId = "0105500000021"
                }).Id;
                // An invoice of 2000 plus 7% VAT, 140, for 2140 in all, dated today so it falls in
                // the current month's row.
                var invoice = new DocumentModel<Invoice, MongoDocument>
                {
                    Current = new Invoice
                    {
                        ContactId = customer,
                        PublishedOn = DateTime.Today,
                        DocumentDate = DateTime.Today,
                        DueDate = DateTime.Today.AddDays(30),
                        SubTotal = 2000, TotalAfterDiscount = 2000, VatableAmount = 2000, VATValue = 140, Value = 2140
                    },
                    CurrentJson = new MongoDocument
                    {
                        ContactId = customer,
                        PublishedOn = DateTime.Today,
                        Total = 2140,
                        VATRate = 7,
                        ProductItems = new List<ProductItem> { new ProductItem { Name = "Audit", Quantity = 1, PricePerUnit = 2000, Total = 2000, VatRate = 7, IsVat = true } }
                    }
                };
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Invoice, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }

            var after = ThisMonth(FilterChart.ThisYear, true);
            // The invoice column grows by the full 2140, VAT included, not by the 2000 net value.
            Assert.Equal(2140, after.TotalInvoice - before.TotalInvoice);
            Assert.Equal(140, after.VatInvoice - before.VatInvoice);
            // With isVat false, the month's VAT column is zero outright, not merely unchanged.
            Assert.Equal(0, ThisMonth(FilterChart.ThisYear, false).VatInvoice);
        }

        [Fact]
        public void TheChartSpansWholeMonthsEndingWithThisOne()
        {
            using (var container = _servers.Request())
            {
                var chart = container.Resolve<IChartLogic>();
                // The first day of this month, so each row can be compared as a date built from
                // its year and month.
                var thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

                // ThirtyDay yields only this month, and NinetyDay yields this month and the two
                // before it, oldest first, so the ranges count whole months rather than days.
                Assert.Equal(new[] { thisMonth }, chart.GetChartData(FilterChart.ThirtyDay, false).Select(m => new DateTime(m.Year, m.Month, 1)));
                Assert.Equal(new[] { thisMonth.AddMonths(-2), thisMonth.AddMonths(-1), thisMonth },
                    chart.GetChartData(FilterChart.NinetyDay, false).Select(m => new DateTime(m.Year, m.Month, 1)));
                // ThisYear lists months 1 to 12 in order, including months that have not come yet.
                Assert.Equal(Enumerable.Range(1, 12), chart.GetChartData(FilterChart.ThisYear, false).Select(m => m.Month));
            }
        }

        [Fact]
        public void ADashboardCachedForOneDateRangeIsNotReturnedForAnother()
        {
            using (var container = _servers.Request())
            {
                var cache = container.Resolve<IRedisDashboardsService>();
                // The two queries share the same Range and differ only in their start and end
                // dates.
                var firstQuarter = new Core.Helpers.SimpleQuery { Range = DataRange.YearNow, StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 3, 31) };
                var secondQuarter = new Core.Helpers.SimpleQuery { Range = DataRange.YearNow, StartDate = new DateTime(2026, 4, 1), EndDate = new DateTime(2026, 6, 30) };
                // Both values go under the same dashboard type, so the second must not overwrite
                // the first.
                cache.SetHashData(1000, Dallanix.Logic.Services.RedisDashboardsService.DashboardType.Cash, firstQuarter);
                cache.SetHashData(2500, Dallanix.Logic.Services.RedisDashboardsService.DashboardType.Cash, secondQuarter);

                // Each range reads back its own value as a string.
                Assert.Equal("1000", cache.GetValue(Dallanix.Logic.Services.RedisDashboardsService.DashboardType.Cash, firstQuarter));
                Assert.Equal("2500", cache.GetValue(Dallanix.Logic.Services.RedisDashboardsService.DashboardType.Cash, secondQuarter));
                // Storing and reading must leave the query's StartDate as it was given.
                Assert.Equal(new DateTime(2026, 4, 1), secondQuarter.StartDate);
            }
        }

        [Fact]
        public void AnApprovedExpenseNotYetPaidIsListedAmongTheOutstandingPayments()
        {
            long supplier;
            using (var container = _servers.Request())
            {
                supplier = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Vendor,
                    ContactGroup = ContactGroups.Juristic,
                    NameLocal = "Outstanding Supplier",
                    CompanyTaxId = "0105500000031"
                }).Id;
            }
            // Two of them, so the list is sorted by document kind.
            var expenses = new[] { 400m, 500m }.Select(value => new DocumentModel<ExpenseList, MongoDocument>
            {
                Current = new ExpenseList { Status = ExpenseStatus.Approved, SubTotal = value, TotalAfterDiscount = value, VatableAmount = value, VATValue = value * 0.07m, VatAmount = value * 0.07m },
                CurrentJson = new MongoDocument { ContactId = supplier, PublishedOn = DateTime.Today, Total = value * 1.07m, ProductItems = new List<ProductItem> { new ProductItem { Name = "Courier", Quantity = 1, PricePerUnit = value, Total = value } } }
            }).ToList();
            // The expenses are 400 and 500 with 7% VAT, 28 and 35, for totals of 428 and 535; each
            // is saved in its own request.
            foreach (var expense in expenses)
            {
                using (var container = _servers.Request())
                {
                    Assert.True(container.Resolve<IExpenseLogic>().CreateUpdate(CreateUpdateMode.Create, expense));
                }
            }
            using (var container = _servers.Request())
            {
                // Range All with Month 1; Result blocks on the task, which runs without a
                // cancellation token.
                var outstanding = container.Resolve<IOutstandingDocumentLogic>()
                    .GetOutstandingPaymentsAsync(new Core.Helpers.SimpleQuery { Range = DataRange.All, Month = 1 }, System.Threading.CancellationToken.None).Result;
                // Each expense's id must appear as an Expense row; other tests' documents may be
                // in the list too.
                Assert.All(expenses, e => Assert.Contains(outstanding.List, d => d.RecordId == e.Current.Id && d.DocumentType == DocumentTypes.Expense));
            }
        }
    }
}

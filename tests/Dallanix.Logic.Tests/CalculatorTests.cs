/*
 * Builds product lines through Item and runs them through Calculate, which marks the invoice for
 * recalculation and places the lines in the MongoDocument body before asking for the summary. Item
 * sets IsVat from the rate, so a rate of 0 gives an exempt line. Each test picks the VAT mode
 * (exclusive, inclusive or inline) and the discount kind through flags on the Invoice row or the
 * body. It then checks the summary's totals and per-line figures against hand-worked numbers. The
 * one test that bypasses the helper leaves IsReCalculate unset.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Xunit;

namespace Dallanix.Logic.Tests
{
    /// <summary>
    /// The document calculators as the ledger rules call them (GeneralLedgerExtensions.Calculate):
    /// an invoice being recalculated, so the figures are worked out rather than read back.
    /// </summary>
    public class CalculatorTests
    {
        private static ProductItem Item(decimal quantity, decimal price, int vatRate = 7)
        {
            return new ProductItem { Name = "Item", Quantity = quantity, PricePerUnit = price, VatRate = vatRate, IsVat = vatRate > 0 };
        }

        private static DocumentSummary Calculate(Invoice invoice, MongoDocument json, params ProductItem[] items)
        {
            invoice.IsReCalculate = true;
            json.ProductItems = items.ToList();
            return new DocumentModel<IDocument, MongoDocument> { Current = invoice, CurrentJson = json }.Calculate(true);
        }

        [Fact]
        public void ExclusiveVatIsAddedAfterAPercentageBillDiscountAndWithholdingComesOffThePayment()
        {
            // Worked: 2 × 1500 = 3000 plus 500 gives 3500; 10% off is 350, leaving 3150; 7% VAT on
            // 3150 is 220.50, for a grand total of 3370.50; the 3% withholding is taken on the
            // pre-VAT 3150, which is 94.50, so the payment is 3370.50 − 94.50 = 3276.
            var summary = Calculate(new Invoice(), new MongoDocument { IsVat = true, IsDicountAsPercentage = true, DiscountPercentage = 10, IsWithholding = true, WithHeld = 3 },
                Item(2, 1500), Item(1, 500));

            Assert.Equal(3500m, summary.Total);
            Assert.Equal(350m, summary.Discount);
            Assert.Equal(3150m, summary.DiscountValue);
            Assert.Equal(220.50m, summary.VatRateValue);
            Assert.Equal(3370.50m, summary.GrandTotal);
            Assert.Equal(94.50m, summary.WithHeldValue);
            Assert.Equal(3276m, summary.PaymentValue);
            // The bill discount is shared by line value: 300 off the first line, the rest (50) off the last.
            Assert.Equal(new[] { 2700m, 450m }, summary.DocumentProducItemSummary.Select(i => i.TotalWithOutVat));
            // The first line after its 300 share of the discount is 2700, and 2700 × 1.07 = 2889
            // with VAT.
            Assert.Equal(2889m, summary.DocumentProducItemSummary[0].TotalWithVat);
        }

        [Fact]
        public void AnAmountBillDiscountLeavesItsRoundingOnTheLastPricedLine()
        {
            // Worked: 10 split over three lines of 100 is 3.333…, so the first two lines lose 3.33
            // each (96.67) and the last priced line takes the remaining 3.34 (96.66). The
            // zero-priced line after it gets no share and stays 0. Every rate is 0 and the body
            // leaves IsVat unset, so no VAT is added and the grand total is 300 − 10 = 290.
            var summary = Calculate(new Invoice(), new MongoDocument { Discount = 10 }, Item(1, 100, 0), Item(1, 100, 0), Item(1, 100, 0), Item(1, 0, 0));

            Assert.Equal(new[] { 96.67m, 96.67m, 96.66m, 0m }, summary.DocumentProducItemSummary.Select(i => i.TotalWithOutVat));
            Assert.Equal(290m, summary.GrandTotal);
            Assert.Equal(0m, summary.VatRateValue);
        }

        [Fact]
        public void InclusiveVatIsTakenOutOfTheTotalAndWithholdingIsOnTheNet()
        {
            // Worked: the two lines of 1070 total 2140 with VAT inside; 2140 × 7/107 = 140 VAT,
            // leaving 2000 net; withholding is 3% of the net, 60, so the payment is 2140 − 60 =
            // 2080; each line's net is 1070 / 1.07 = 1000.
            var summary = Calculate(new Invoice { IsVatInclusive = true }, new MongoDocument { IsVat = true, IsWithholding = true, WithHeld = 3 },
                Item(1, 1070), Item(1, 1070));

            Assert.Equal(140m, summary.VatRateValue);
            Assert.Equal(2000m, summary.ExcludingVatValue);
            Assert.Equal(2140m, summary.GrandTotal);
            Assert.Equal(60m, summary.WithHeldValue);
            Assert.Equal(2080m, summary.PaymentValue);
            Assert.Equal(1000m, summary.DocumentProducItemSummary[0].TotalWithOutVat);
        }

        [Fact]
        public void ANewDocumentTakesItsStoredTotals()
        {
            // IsReCalculate stays false here, and the lines (1000 + 5) disagree with the stored
            // SubTotal of 1000 and discounted 900, so the expected figures can only come from the
            // row's stored totals, not from summing the lines.
            var invoice = new Invoice { SubTotal = 1000, TotalAfterDiscount = 900, VatAmount = 63, Value = 963 };
            var summary = new DocumentModel<IDocument, MongoDocument>
            {
                Current = invoice,
                CurrentJson = new MongoDocument { IsVat = true, ProductItems = new List<ProductItem> { Item(1, 1000), Item(1, 5) } }
            }.Calculate(true);

            Assert.Equal(1000m, summary.Total);
            Assert.Equal(900m, summary.DiscountValue);
            Assert.Equal(63m, summary.VatRateValue);
            Assert.Equal(963m, summary.GrandTotal);
        }

        [Fact]
        public void InlineVatIsWorkedOutPerLineAndSplitsVatableFromExempt()
        {
            // Neither body sets IsVat. In the exclusive case the 100 line gains 7 to reach 107 and
            // the 50 line at rate 0 stays 50. In the inclusive case 7 is taken out of 107. Both
            // give 100 vatable, 50 exempt and 157 in all.
            var exclusive = Calculate(new Invoice { IsInlineVat = true }, new MongoDocument(), Item(1, 100, 7), Item(1, 50, 0));
            var inclusive = Calculate(new Invoice { IsInlineVat = true, IsVatInclusive = true }, new MongoDocument(), Item(1, 107, 7), Item(1, 50, 0));

            Assert.Equal(7m, exclusive.VatRateValue);
            Assert.Equal(100m, exclusive.VatableValue);
            Assert.Equal(50m, exclusive.NonVatableValue);
            Assert.Equal(157m, exclusive.GrandTotal);
            Assert.Equal(new[] { 107m, 50m }, exclusive.DocumentProducItemSummary.Select(i => i.TotalWithVat));
            // The summary is expected to report IsVat from the inline rates, though the body was
            // built without it.
            Assert.True(exclusive.IsVat);

            Assert.Equal(7m, inclusive.VatRateValue);
            Assert.Equal(100m, inclusive.VatableValue);
            Assert.Equal(50m, inclusive.NonVatableValue);
            Assert.Equal(157m, inclusive.GrandTotal);
            Assert.Equal(new[] { 100m, 50m }, inclusive.DocumentProducItemSummary.Select(i => i.TotalWithOutVat));
        }

        [Fact]
        public void InlineDiscountsComeOffEachLineBeforeVat()
        {
            // Worked: the percentage line is 2 × 100 = 200 less 10%, giving 180; the amount line
            // is 100 less 20, giving 80 (quantity 1, so per item and per line agree); discounts
            // total 40, net 260, 7% VAT 18.20, grand total 278.20.
            var percent = Item(2, 100);
            percent.ProductDiscountTypes = ProductDiscountTypes.Percentage;
            percent.DiscountPerItem = 10;
            var amount = Item(1, 100);
            amount.ProductDiscountTypes = ProductDiscountTypes.Amount;
            amount.DiscountPerItemValue = 20;

            var summary = Calculate(new Invoice { IsInlineDiscount = true }, new MongoDocument { IsVat = true }, percent, amount);

            Assert.Equal(300m, summary.Total);
            Assert.Equal(40m, summary.Discount);
            Assert.Equal(260m, summary.DiscountValue);
            Assert.Equal(18.20m, summary.VatRateValue);
            Assert.Equal(278.20m, summary.GrandTotal);
            Assert.Equal(new[] { 180m, 80m }, summary.DocumentProducItemSummary.Select(i => i.TotalWithOutVat));
        }
    }
}

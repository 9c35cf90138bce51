using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Works out the totals of a billed invoice from its lines. A line's amount is its Total
    /// after its own discount; its VAT is taken out of that amount for VAT-inclusive bodies and
    /// added on top otherwise, at the line's VAT rate, for VAT lines in scope of VAT. The
    /// discounts of the lines make the bill discount; the lines carry no withholding tax, so the
    /// bill withholding amounts stay 0.
    /// </summary>
    public static class CalculateTaxIvAmount
    {
        /// <summary>
        /// The totals of the lines, with the InChartOfAccount amounts taken over the lines whose
        /// sell account is one of the company's chart of accounts.
        /// </summary>
        public static TaxIvAmount CalculateTaxIvAmountAndSelectSourceRefListAndFillDefaultCategory(List<ProductItem> productItems, TaxTypes taxType, bool isVatInclusive, IList<ChartOfAccount> chartOfAccounts)
        {
            var result = CalculateOtherDocTypeTaxIvAmount(productItems, taxType, isVatInclusive);
            var chartOfAccountIds = chartOfAccounts.Select(c => c.Id).ToList();
            var inChartOfAccount = _calculate(productItems.Where(p => chartOfAccountIds.Contains(p.SellChartOfAccountId)).ToList(), isVatInclusive);
            result.BeforeDiscountInChartOfAccount = inChartOfAccount.BeforeDiscount;
            result.BillDiscountInChartOfAccount = inChartOfAccount.BillDiscount;
            result.BillWhtAmountInChartOfAccount = inChartOfAccount.BillWhtAmount;
            return result;
        }

        public static TaxIvAmount CalculateOtherDocTypeTaxIvAmount(List<ProductItem> productItems, TaxTypes taxType, bool isVatInclusive)
        {
            return _calculate(productItems, isVatInclusive);
        }

        private static TaxIvAmount _calculate(List<ProductItem> productItems, bool isVatInclusive)
        {
            var result = new TaxIvAmount();
            foreach (var item in productItems)
            {
                decimal vat = 0;
                if (item.IsVat && !item.OutOfScopeVat)
                {
                    vat = isVatInclusive
                        ? Math.Round(item.Total * item.VatRate / (100 + item.VatRate), 2)
                        : Math.Round(item.Total * item.VatRate / 100, 2);
                }
                decimal net = isVatInclusive ? item.Total - vat : item.Total;
                result.BeforeDiscount += net + item.DiscountPerItemValue;
                result.BillDiscount += item.DiscountPerItemValue;
                result.NetAmount += net;
                result.TotalVatAmount += vat;
            }
            result.BillDiscountRateBase = result.BeforeDiscount;
            result.BillDiscountPercent = result.BeforeDiscount == 0 ? 0 : Math.Round(result.BillDiscount * 100 / result.BeforeDiscount, 2);
            result.TotalAmount = result.NetAmount + result.TotalVatAmount - result.BillWhtAmount;
            return result;
        }
    }
}

/*
 * Turns an Open API document's product lines into per-product journal amounts. Each
 * GetJournalItems overload reads the VATRate app setting and the document's subtotal, header
 * discount and VAT-inclusive flag. It runs ReCalc on every product and records the product id, a
 * chart account and the rounded result. Cash invoices post to each product's sell account;
 * purchases post to the buy account, or to a fixed system account for services. The ReCalc
 * variants each work on one product line at a time.
 */
using Dallanix.Data.Models.Mongo;
using System;
using System.Collections.Generic;
using Dallanix.Logic.Extensions;
using Core.Util;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models;
using Dallanix.Data;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger.Rules.OpenAPIRules
{
    /// <summary>
    /// One product's net amount and the chart account it posts to; both engines group these by
    /// account before booking.
    /// </summary>
    public class JournalItem
    {
        public long ProductId { get; set; }
        public long ChartOfAccountId { get; set; }
        public decimal Total { get; set; }
        public JournalItem(long ProductId, long ChartOfAccountId, decimal Total)
        {
            this.ProductId = ProductId;
            this.ChartOfAccountId = ChartOfAccountId;
            this.Total = Total;
        }
    }

    public static class OpenAPIRuleServiceHelper
    {
        public static List<JournalItem> GetJournalItems(IDocumentModel<CashInvoice, MongoDocument> document)
        {
            var journalItems = new List<JournalItem>();

            var products = document.CurrentJson.ProductItems;
            // VATRate must parse as an integer, or int.Parse throws.
            int vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
            decimal subTotal = document.Current.SubTotal.ToRounding(2);
            // The discount is read from the header document, not from each line, and ReCalc shares
            // it out across the lines.
            decimal discountAmount = ((BaseMongoDocument)document.CurrentJson).Discount.ToRounding(2);
            bool isVatInclusive = document.Current.IsVatInclusive;

            products.ForEach(product =>
            {
                decimal au = ReCalc(product, isVatInclusive, subTotal, discountAmount, vatRate);
                // product.Id.Value throws InvalidOperationException for a line whose Id is null.
                journalItems.Add(new JournalItem(product.Id.Value, product.SellChartOfAccountId, au.ToRounding(2)));
            });

            return journalItems;
        }

        public static List<JournalItem> GetJournalItems(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> systemChartOfAccounts)
        {
            var journalItems = new List<JournalItem>();

            var products = document.CurrentJson.ProductItems;
            int vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
            decimal subTotal = document.Current.SubTotal.ToRounding(2);
            decimal discountAmount = ((BaseMongoDocument)document.CurrentJson).Discount.ToRounding(2);
            bool isVatInclusive = document.Current.IsVatInclusive;

            products.ForEach(product =>
            {
                decimal au = ReCalc(product, isVatInclusive, subTotal, discountAmount, vatRate);
                long chartOfAccountId = 0;
                // Services other than the shipping-fee code post to system chart key 1009; goods
                // and the shipping fee post to the product's buy account.
                if (product.Type == ProductTypes.service && product.ProductCode != DocumentConstants.ShippingFee)
                {
                    chartOfAccountId = systemChartOfAccounts[1009];
                }
                else {
                    chartOfAccountId = product.BuyChartOfAccountId;
                }
                journalItems.Add(new JournalItem(product.Id.Value, chartOfAccountId, au.ToRounding(2)));
            });

            return journalItems;
        }

        /// <summary>
        /// must be call in loop by ProductItem
        /// </summary>
        public static decimal ReCalc(ProductItem product, bool isVatInclusive, decimal subTotal, decimal discountAmount, decimal vatRate)
        {
            // The header discount is shared by the line's proportion of subTotal, then an
            // inclusive total is scaled by 100 / (100 + rate). For example, total 200, subTotal
            // 400 and discount 40 give a share of 20, leaving 180; inclusive at 7, that becomes
            // 18000 / 107 ≈ 168.22, while exclusive it stays 180. subTotal must be non-zero
            // whenever a discount applies. The result is unrounded.
            decimal total = product.Total;
            bool isDiscount = discountAmount > 0;

            if (isVatInclusive && isDiscount)
                total = ((total - ((total / subTotal) * discountAmount)) * 100) / (100 + vatRate);
            else if (isVatInclusive && !isDiscount)
                total = (total * 100) / (100 + vatRate);
            else if (!isVatInclusive && isDiscount)
                total = total - ((total / subTotal) * discountAmount);
            else if (!isVatInclusive)
            {/*nothing to do*/}
            return total;
        }

        /// <summary>
        /// must be call in loop by ProductItem
        /// </summary>
        public static decimal ReCalcInlineDiscount(ProductItem product, bool isVatInclusive, decimal vatRate)
        {
            // Applies no discount share and only strips VAT at the given rate; for example, 107
            // inclusive at 7 gives 100.
            decimal total = product.Total;
            if (isVatInclusive)
                total = (total * 100) / (100 + vatRate);
            return total;
        }

        /// <summary>
        /// must be call in loop by ProductItem
        /// </summary>
        public static decimal ReCalcInlineVat(ProductItem product, bool isVatInclusive)
        {
            // Uses the line's own VatRate instead of a document rate, and leaves exclusive totals
            // and zero-rate lines unchanged.
            decimal total = product.Total;
            if (isVatInclusive && product.VatRate > 0)
                total = (total * 100) / (100 + product.VatRate);
            return total;
        }
    }
}

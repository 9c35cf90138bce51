/*
 * Converts products between three shapes: database product rows joined with their category, unit,
 * chart-of-account and stock rows become search documents (ProductESModel), and those documents
 * become API results (ProductResult) or list views (ProductListView). The collection overload of
 * ToProductESModel left-joins the lookup lists in memory and passes each combined row to the
 * single-item overload, so per-field mapping lives in one place. The list overloads of
 * ToProductResult and ToProductListView loop over their single-item versions. ToProductResult also
 * needs the current profile, which supplies the company id and media folder for the product image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Models;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Extensions
{
    public static class ProductESExtensions
    {
        /// <summary>
        /// Builds one search document from a product row and its already-matched related rows. Any
        /// related row may be null, and then the matching nested object stays null.
        /// </summary>
        public static ProductESModel ToProductESModel(this ProductList list, ProductCategory category, ProductUnit unit, ChartOfAccount sellChart, ChartOfAccount buyChart, long companyId, decimal? stockOnHand)
        {
            // The product name is copied into three fields. Sell prices fall back to 0 when
            // missing, while buy prices stay nullable. Service products get a null buy VAT type
            // instead of the value from GetBuyVatType.
            var esModel = new ProductESModel()
            {
                Id = list.Id.ToString(),
                Type = list.Type,
                ProductCode = list.ProductCode,
                Name = list.Name,
                NameStandard = list.Name,
                NameICU = list.Name,
                BarCode = list.BarCode,

                CompanyId = companyId,

                SellVatType = list.GetSellVatType(),

                SellPrice = list.UnitPrice ?? 0,

                SellPriceWithVat = list.UnitPriceWithVat ?? 0,

                SellDescription = list.Description,

                SellChartOfAccount = sellChart == null
                    ? null
                    : new ChartOfAccountESModel()
                    {
                        Id = sellChart.Id,
                        Code = sellChart.Code,
                        NameLocal = sellChart.NameLocal,
                        NameForeign = sellChart.NameForeign,
                    },

                BuyVatType = list.Type == ProductTypes.Service ? (VatTypes?)null : list.GetBuyVatType(),

                BuyPrice = list.BuyPrice,

                BuyPriceWithVat = list.BuyPriceWithVat,

                BuyDescription = list.BuyDescription,

                BuyChartOfAccount = buyChart == null
                    ? null
                    : new ChartOfAccountESModel()
                    {
                        Id = buyChart.Id,
                        Code = buyChart.Code,
                        NameLocal = buyChart.NameLocal,
                        NameForeign = buyChart.NameForeign,
                    },

                SellUnit = unit == null
                    ? null
                    : new ItemOptionESModel()
                    {
                        Id = unit.Id,
                        Name = unit.Name,
                    },

                Category = category == null
                    ? null
                    : new ItemOptionESModel()
                    {
                        Id = category.Id,
                        Name = category.Name,
                    },

                ProductNonInventoryType = list.ProductNonInventoryType,

                BroughtForwardOn = list.BroughtForwardOn,

                AllowOverSold = list.AllowOverSold,

                Image = list.Image,
            };

            // A null stockOnHand leaves StockOnHand at the model's default, so a product with no
            // stock card gets no stock value assigned here.
            if (stockOnHand != null)
            {
                esModel.StockOnHand = stockOnHand.Value;
            }

            return esModel;
        }

        /// <summary>
        /// Each join is a left join, so a product whose unit, category, chart or stock id matches
        /// nothing still yields one document with null in that slot. A key that appears more than
        /// once in a lookup list multiplies the output: two stock cards with the same ProductId
        /// give two documents for that product.
        /// </summary>
        public static List<ProductESModel> ToProductESModel(this IEnumerable<ProductList> list,
            List<ProductCategory> categories,
            List<ProductUnit> units,
            List<ChartOfAccount> systemCharts,
            long companyId,
            List<StockCard> remainingStocks)
        {
            // The unit is matched on SubUnitId and ends up as the document's SellUnit.
            // systemCharts is searched twice, once for the sell chart id and once for the buy
            // chart id.
            var groupJoin = (from p in list
                             join su in units on p.SubUnitId equals su.Id into subunits
                             from unit in subunits.DefaultIfEmpty()

                             join cu in categories on p.CategoryId equals cu.Id into categories2
                             from category in categories2.DefaultIfEmpty()

                             join sc in systemCharts on p.SellChartOfAccountId equals sc.Id into sellcharts
                             from sellChart in sellcharts.DefaultIfEmpty()

                             join bc in systemCharts on p.BuyChartOfAccountId equals bc.Id into buycharts
                             from buyChart in buycharts.DefaultIfEmpty()

                             join codestock in remainingStocks on p.Id equals codestock.ProductId into codestocks
                             from stock in codestocks.DefaultIfEmpty()

                             select new { productList = p, category, unit, sellChart, buyChart, stock }
            ).ToList();

            // When no stock card matched, stock?.Remaining passes null, which leaves StockOnHand
            // unset.
            var selectMany = groupJoin
                .Select(st => st.productList.ToProductESModel(st.category, st.unit, st.sellChart, st.buyChart, companyId,
                    st.stock?.Remaining))
                .ToList();

            return selectMany;
        }

        /// <summary>
        /// Returns null for a null document. Null buy VAT type, price and price-with-VAT become
        /// VatTypes.None and 0 here, so an unset buy value cannot be told apart from zero.
        /// </summary>
        public static ProductResult ToProductResult(this ProductESModel esModel, ICurrentProfile currentProfile)
        {
            if (esModel == null)
            {
                return null;
            }

            // The image result is built on every call, whether or not the document has an Image
            // file name.
            var result = new ProductResult
            {
                Id = esModel.GetId(),
                Type = esModel.Type,
                Code = esModel.ProductCode,
                Name = esModel.Name,
                Barcode = esModel.BarCode,
                Image = _GetProductImage(currentProfile, esModel.Image),

                SellVatType = esModel.SellVatType,
                SellPrice = esModel.SellPrice,
                SellPriceWithVat = esModel.SellPriceWithVat,
                SellDescription = esModel.SellDescription,
                SellChartOfAccountId = esModel.SellChartOfAccount?.Id,
                SellChartOfAccountNameLocal = esModel.SellChartOfAccount?.NameLocal,
                SellChartOfAccountNameForeign = esModel.SellChartOfAccount?.NameForeign,

                BuyVatType = esModel.BuyVatType ?? VatTypes.None,
                BuyPrice = esModel.BuyPrice ?? 0,
                BuyPriceWithVat = esModel.BuyPriceWithVat ?? 0,
                BuyDescription = esModel.BuyDescription,
                BuyChartOfAccountId = esModel.BuyChartOfAccount?.Id,
                BuyChartOfAccountNameLocal = esModel.BuyChartOfAccount?.NameLocal,
                BuyChartOfAccountNameForeign = esModel.BuyChartOfAccount?.NameForeign,

                UnitId = esModel.SellUnit?.Id,
                UnitName = esModel.SellUnit?.Name,

                CategoryId = esModel.Category?.Id,
                CategoryName = esModel.Category?.Name,

                ProductNonInventoryType = esModel.ProductNonInventoryType,
                BroughtForwardOn = esModel.BroughtForwardOn,

                RemainingStock = esModel.StockOnHand,
            };

            return result;
        }

        /// <summary>
        /// A null document in the input adds a null entry, so the output keeps the input's length
        /// and order.
        /// </summary>
        public static List<ProductResult> ToProductResult(this IEnumerable<ProductESModel> esModels, ICurrentProfile currentProfile)
        {
            var productResults = new List<ProductResult>();
            foreach (var esm in esModels)
            {
                productResults.Add(esm.ToProductResult(currentProfile));
            }
            return productResults;
        }

        /// <summary>
        /// Unlike ToProductResult, this needs no profile and carries no image, but it does pass
        /// AllowOverSold. Returns null for a null document.
        /// </summary>
        public static ProductListView ToProductListView(this ProductESModel esModel)
        {
            if (esModel == null)
            {
                return null;
            }

            // IsBuyVat is false and BuyVatRate is null when BuyVatType is null. Both the main and
            // sub unit come from SellUnit, so their ids and amounts are always equal, with amount
            // 0 when there is no unit.
            var result = new ProductListView()
            {
                Id = esModel.GetId(),
                Type = (int)esModel.Type,
                ProductCode = esModel.ProductCode,
                Name = esModel.Name,
                BarCode = esModel.BarCode,
                IsVat = esModel.SellVatType.IsVat(),
                VatRate = esModel.SellVatType.VatRate(),
                UnitPrice = esModel.SellPrice,
                UnitPriceWithVat = esModel.SellPriceWithVat,
                Description = esModel.SellDescription,
                SellChartOfAccountId = esModel.SellChartOfAccount?.Id,

                IsBuyVat = esModel.BuyVatType.HasValue ? esModel.BuyVatType.Value.IsVat() : false,
                BuyVatRate = esModel.BuyVatType?.VatRate(),
                BuyPrice = esModel.BuyPrice,
                BuyPriceWithVat = esModel.BuyPriceWithVat,
                BuyDescription = esModel.BuyDescription,
                BuyChartOfAccountId = esModel.BuyChartOfAccount?.Id,

                MainUnitId = esModel.SellUnit?.Id,
                MainUnitAmount = esModel.SellUnit == null ? 0 : esModel.SellUnit.Amount,

                SubUnitId = esModel.SellUnit?.Id,
                SubUnitAmount = esModel.SellUnit == null ? 0 : esModel.SellUnit.Amount,

                CategoryId = esModel.Category?.Id,

                ProductNonInventoryType = esModel.ProductNonInventoryType,
                BroughtForwardOn = esModel.BroughtForwardOn,
                AllowOverSold = esModel.AllowOverSold
            };

            return result;
        }

        /// <summary>
        /// A null document adds a null entry, which keeps the output aligned with the input.
        /// </summary>
        public static List<ProductListView> ToProductListView(this IEnumerable<ProductESModel> esModels)
        {
            var productResults = new List<ProductListView>();
            foreach (var esm in esModels)
            {
                productResults.Add(esm.ToProductListView());
            }
            return productResults;
        }

        /// <summary>
        /// Requires a profile with a non-null Company. The image sits under the profile's
        /// MediaFolder in a per-company subfolder: company 42 gives "42/inventory".
        /// </summary>
        private static ImageResult _GetProductImage(ICurrentProfile _currentProfile, string fileName)
        {
            var companyId = _currentProfile.Company.Id;
            return new ImageResult(_currentProfile.MediaFolder, $"{companyId}/inventory", fileName) { CompanyId = companyId };
        }
    }
}

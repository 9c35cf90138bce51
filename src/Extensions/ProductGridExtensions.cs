/*
 * Turns product list rows into grid results. Each row is left-joined in memory against the
 * supplied units, categories and chart-of-accounts lists, then prices are filtered by the current
 * profile's permissions and an image descriptor is attached for the profile's company.
 * ToGridRecord does the joins and builds each result, calling _GetProductImage for the image
 * location. The caller must pass fully loaded lookup lists, because nothing is fetched here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Extensions
{
    public static class ProductGridExtensions
    {
        /// <summary>
        /// Yields one result per product when ids are unique in each lookup list, but a duplicated
        /// id in units, categories or charts repeats that product's row once per match.
        /// </summary>
        public static IList<ProductResult> ToGridRecord(this IEnumerable<ProductListView> list, List<ProductCategory> categories, List<ProductUnit> units, List<ChartOfAccount> systemCharts, ICurrentProfile currentProfile)
        {
            // Each GroupJoin followed by SelectMany over DefaultIfEmpty is a left outer join, so a
            // product with no matching unit, category or chart still appears and the ?. accesses
            // leave those names null. UnitId and UnitName come from the sub-unit match. A price is
            // zero when its value is null or the profile lacks the matching permission, so a
            // profile holding only BuyPrice sees BuyPrice 12.50 but SellPrice 0. Chart ids are
            // cast to long? so they can be compared with the product's nullable chart ids.
            return list.GroupJoin(units, p => p.MainUnitId, u => u?.Id, (p, mu) => new {p, mu})
                .SelectMany(a => a.mu.DefaultIfEmpty(), (a, u) => new {a.p, mu = u})
                .GroupJoin(units, a => a.p.SubUnitId, s => s?.Id, (a, su) => new {a.p, a.mu, su})
                .SelectMany(a => a.su.DefaultIfEmpty(), (a, s) => new {a.p, a.mu, s})
                .GroupJoin(categories, a => a.p.CategoryId, c => c?.Id, (a, cu) => new {a.p, a.mu, a.s, cu})
                .SelectMany(a => a.cu.DefaultIfEmpty(), (a, c) => new {a.p, a.mu, a.s, c})
                .GroupJoin(systemCharts, a => a.p.SellChartOfAccountId, sellChart => (long?)sellChart.Id, (a, sc) => new {a.p, a.mu, a.s, a.c, sc})
                .SelectMany(a => a.sc.DefaultIfEmpty(), (a, sellChart) => new {a.p, a.mu, a.s, a.c, sellChart})
                .GroupJoin(systemCharts, a => a.p.BuyChartOfAccountId, buyChart => (long?)buyChart.Id, (a, bc) => new {a.p, a.mu, a.s, a.c, a.sellChart, bc})
                .SelectMany(a => a.bc.DefaultIfEmpty(), (a, buyChart) => new ProductResult
                {
                    Id = a.p.Id,
                    Type = (ProductTypes) a.p.Type,
                    Code = !String.IsNullOrEmpty(a.p.ProductCode) ? a.p.ProductCode : string.Empty,
                    Name = a.p.Name,
                    Barcode = a.p.BarCode,
                    Image = _GetProductImage(currentProfile, a.p.Image),
                    SellVatType = a.p.GetSellVatType(),
                    SellPrice = a.p.UnitPrice != null && currentProfile.HasPermission(ModulePermissionAdvance.SellPrice) ? a.p.UnitPrice.Value : decimal.Zero,
                    SellPriceWithVat = a.p.UnitPriceWithVat != null && currentProfile.HasPermission(ModulePermissionAdvance.SellPrice) ? a.p.UnitPriceWithVat.Value : decimal.Zero,
                    SellDescription = a.p.Description,
                    SellChartOfAccountId = a.p.SellChartOfAccountId,
                    SellChartOfAccountNameLocal = a.sellChart?.NameLocal,
                    SellChartOfAccountNameForeign = a.sellChart?.NameForeign,
                    BuyVatType = a.p.GetBuyVatType(),
                    BuyPrice = a.p.BuyPrice != null && currentProfile.HasPermission(ModulePermissionAdvance.BuyPrice)? a.p.BuyPrice.Value : decimal.Zero,
                    BuyPriceWithVat = a.p.BuyPriceWithVat != null && currentProfile.HasPermission(ModulePermissionAdvance.BuyPrice) ? a.p.BuyPriceWithVat.Value : decimal.Zero,
                    BuyDescription = a.p.BuyDescription,
                    BuyChartOfAccountId = a.p.BuyChartOfAccountId,
                    BuyChartOfAccountNameLocal = buyChart?.NameLocal,
                    BuyChartOfAccountNameForeign = buyChart?.NameForeign,
                    UnitId = a.s?.Id,
                    UnitName = a.s?.Name,
                    CategoryId = a.p.CategoryId,
                    CategoryName = a.c?.Name,
                    ProductNonInventoryType = a.p?.ProductNonInventoryType,
                    BroughtForwardOn = a.p?.BroughtForwardOn
                })
                .ToList();
        }

        /// <summary>
        /// Places the image under the company's inventory folder inside the profile's media folder;
        /// for company 42 the relative folder is "42/inventory". The profile's Company must be
        /// non-null.
        /// </summary>
        static ImageResult _GetProductImage(ICurrentProfile _currentProfile, string fileName)
        {
            var companyId = _currentProfile.Company.Id;
            return new ImageResult(_currentProfile.MediaFolder, companyId + "/inventory", fileName)
            {
                CompanyId = companyId
            };
        }
    }
}

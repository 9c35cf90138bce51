/*
 * Handles products through lookups, search, create and update, removal, inventory entries and
 * chart-of-account checks. Lookups return ProductResult lists in sync and async forms. They work
 * by id, by query with one product id, or by query with several ids. FindList and FindBy return
 * ProductListView rows instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IProductService
    {
        IList<ProductListView> FindList(List<long> ids);
        Task<ISimpleListResult<ProductResult>> FindResultByAsync(long id);
        Task<ISimpleListResult<ProductResult>> FindResultByAsync(SimpleQuery searchQuery, long? productId);
        /// <summary>
        /// id defaults to null here, so a call with only a SimpleQuery binds to this overload. The
        /// sync counterpart has no default and needs both arguments.
        /// </summary>
        Task<ISimpleListResult<ProductResult>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null);
        ISimpleListResult<ProductResult> FindResultBy(long id);
        ISimpleListResult<ProductResult> FindResultBy(SimpleQuery searchQuery, long? productId);
        ISimpleListResult<ProductResult> FindResultBy(SimpleQuery searchQuery, IEnumerable<long> productId);
        SimpleList<ProductListView> FindBy(SimpleQuery _searchQuery);

        ISimpleListResult<ProductResult> Search(string query, SimpleQuery option = null);
        Task<ISimpleListResult<ProductResult>> SearchAsync(string query, SimpleQuery option = null);

        IList<ProductItem> InlineCreateUpdate(CreateUpdateMode mode, List<ProductItem> items, bool isVatInclusive,
            bool isRefFromBlRule);

        Task<ProductList> CreateUpdateAsync(CreateUpdateMode mode, ProductList product, decimal? stockOnHand);

        ProductList CreateUpdate(CreateUpdateMode mode, ProductList product, decimal? stockOnHand);

        IList<StockCard> GetStockCard(List<long> productIds);
        
        ProductList CreateShippingFee();
        void UpdateChartOfAccount(ChartOfAccount chart);
        
        /// <summary>
        /// Marked obsolete with the error flag set, so any call fails to compile. RemoveAsync
        /// returns the success flag and the product type together in a tuple.
        /// </summary>
        [System.Obsolete("use RemoveAsync(long id)", true)]
        bool Remove(long id, out ProductTypes type);
        Task<Tuple<bool, ProductTypes>> RemoveAsync(long id);

        /// <summary>
        /// The three inventory entry methods share one signature: product id, publish date, unit
        /// price and quantity.
        /// </summary>
        bool AddInventoryBroughtFoward(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity);

        bool AddInventoryAdjustIn(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity);

        bool AddInventoryAdjustOut(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity);

        IList<ProductItem> ValidateProductChartOfAccountId(List<ProductItem> items);
    }
}

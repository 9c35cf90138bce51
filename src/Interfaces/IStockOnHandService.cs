using System.Collections.Generic;
using Dallanix.Data;

namespace Dallanix.Logic.Interfaces
{
    /// <summary>
    /// Stock on hand contract: check, write, find and adjust quantities per product.
    /// </summary>
    public interface IStockOnHandService
    {
        /// <summary>
        ///     Check invnetrory before update. Throw Exception if not available stock.
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_stockChange"></param>
        /// <returns></returns>
        void CheckInventories(InventoryType _type, List<StockChangeItem> _stockChange);

        /// <summary>
        ///     Create or Update stockOnHand for each products in productQuantity.
        /// </summary>
        /// <param name="productQuantities"></param>
        /// <returns></returns>
        bool CreateUpdateStockOnHand(Dictionary<long, decimal> productQuantities);

        /// <summary>
        ///     find stock from database.
        /// </summary>
        /// <param name="productIds"></param>
        /// <returns></returns>
        IList<CompanyProductStockOnHand> FindStockOnHand(params long[] productIds);

        /// <summary>
        ///     Adjust product inventory
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="quantity"></param>
        /// <param name="productId">Product id where invnetory was adjusted</param>
        /// <returns></returns>
        long Adjust(InventoryType _type, decimal quantity, ProductList productItem);
    }
}

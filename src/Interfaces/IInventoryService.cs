using System.Collections.Generic;
using Dallanix.Data;

namespace Dallanix.Logic.Interfaces
{
    /// <summary>
    ///     Product inventory service
    /// </summary>
    public interface IInventoryService
    {
        /// <summary>
        ///     Create or Update inventory for each products in items.
        /// </summary>
        /// <param name="_type">Stock in/out</param>
        /// <param name="_productItems">Products to be updated</param>
        /// <param name="_document"></param>
        /// <param name="isVatInclusive"></param>
        /// <param name="vATRate"></param>
        /// <returns></returns>
        bool CreateUpdateProductInventory(InventoryType _type, List<StockChangeItem> _productItems, IDocument _document,
            bool isVatInclusive, int vATRate);

        /// <summary>
        ///     Delete inventory from document.
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_documentId"></param>
        /// <param name="_documentType"></param>
        /// <returns></returns>
        bool DeleteInventoryByDocument(InventoryType _type, long _documentId, DocumentTypes _documentType);

        /// <summary>
        ///     Get stock on hand from inventory
        /// </summary>
        /// <param name="productIds"></param>
        /// <param name="inventoryId"></param>
        /// <returns></returns>
        Dictionary<long, decimal> GetStockOnHandByProductId(List<long> productIds, long? inventoryId = null);

        /// <summary>
        ///     Adjust product inventory
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_productInventory"></param>
        /// <returns>Product id where invnetory was adjusted</returns>
        long Adjust(InventoryType _type, ProductInventory _productInventory, ProductList productItem);
    }
}

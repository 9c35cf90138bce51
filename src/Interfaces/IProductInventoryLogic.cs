/*
 * Manages product inventory held as MongoProductInventory records and viewed as StockCard rows.
 * Many members come as sync and async pairs. These include lookup by ObjectId, paged stock cards,
 * remaining stock, adjustments, oversold checks, brought-forward edits, and inventory create,
 * update and delete. Other members close periods, validate brought-forward dates, derive average
 * cost and sale price, and compute inventory value and COGS. One builds the inventory changes
 * between a current and an updated Mongo document.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using Dallanix.Data.Models;
using MongoDB.Bson;

namespace Dallanix.Logic.Interfaces
{
    public interface IProductInventoryLogic
    {
        MongoProductInventory GetMongoProductInventory(ObjectId id);

        Task<MongoProductInventory> GetMongoProductInventoryAsync(ObjectId id);

        /// <summary>
        /// Paging defaults to page 1 with a page size of 1, so a caller passes a page size of 1
        /// unless it sets one. type and asAt default to null, and ignoreZeroQuantity defaults to
        /// false.
        /// </summary>
        ISimpleListResult<StockCard> GetStockCard
        (
            long productId,
            InventoryType? type = null,
            DateTime? asAt = null,
            int? pageNumber = 1,
            int? pageSize = 1,
            List<SortBookOfAccount> sortBy = null,
            bool ignoreZeroQuantity = false
        );

        Task<ISimpleListResult<StockCard>> GetStockCardAsync
        (
            long productId,
            InventoryType? type = null,
            DateTime? asAt = null,
            int? pageNumber = 1,
            int? pageSize = 1,
            List<SortBookOfAccount> sortBy = null,
            bool ignoreZeroQuantity = false
        );

        ISimpleListResult<StockCard> GetRemainingStock
        (
            DateTime asAt,
            int? pageNumber = 1,
            int? pageSize = 1,
            List<SortBookOfAccount> sortBy = null
        );

        Task<ISimpleListResult<StockCard>> GetRemainingStockAsync
        (
            DateTime asAt,
            int? pageNumber = 1,
            int? pageSize = 1,
            List<SortBookOfAccount> sortBy = null
        );
        /// <summary>
        /// Product ids are params, so one id, several ids or an array can be passed. The result is
        /// a plain list rather than a paged result.
        /// </summary>
        List<StockCard> GetRemainingStock(params long[] productId);

        Task<List<StockCard>> GetRemainingStockAsync(params long[] productId);

        IList<StockCard> Adjust(MongoProductInventory productInventory);

        Task<IList<StockCard>> AdjustAsync(MongoProductInventory productInventory);

        IList<StockCard> GetOverSoldStockCard(long documentId, DocumentTypes documentType);

        Task<IList<StockCard>> GetOverSoldStockCardAsync(long documentId, DocumentTypes documentType);

        bool UpdateDeleteBroughtForward(CreateUpdateMode mode, StockCard request);

        Task<bool> UpdateDeleteBroughtForwardAsync(CreateUpdateMode update, StockCard requestModel);

        bool DeleteProductInventory(MongoProductInventory inventory);

        Task<bool> DeleteProductInventoryAsync(MongoProductInventory inventory);

        IList<MongoProductInventory> CreateUpdateProductInventory(CreateUpdateMode _mode, params MongoProductInventory[] productInventory);

        Task<IList<MongoProductInventory>> CreateUpdateProductInventoryAsync(CreateUpdateMode _mode, params MongoProductInventory[] productInventory);

        /// <summary>
        /// Overloads the delete above, keyed by document id and document type instead of an
        /// inventory record.
        /// </summary>
        bool DeleteProductInventory(long documentId, DocumentTypes documentType);

        List<StockCard> GetOverSoldStock(params MongoProductInventory[] productInventory);

        void ClosedPeriod(DateTime closedPeriodDate);

        void ClosedPeriodBroughtForward(DateTime closedPeriodDate, IList<MongoProductInventory> productInventoryBroughtForward);

        bool ValidateBroughtForwardDate(long productId, DateTime broughtForwardDate);

        decimal GetAverageUnitCost(long productId);

        decimal GetAverageSalePrice(long productId);

        /// <summary>
        /// Besides the returned stock cards, the inventory value and COGS come back through out
        /// parameters; asAt defaults to null.
        /// </summary>
        IList<StockCard> CalculateInventoryCOGS(long productId, InventoryCostType inventoryCostType,
            out decimal inventory,
            out decimal COGS, DateTime? asAt = null);

        bool IsInventoryDocument(DocumentTypes _docType);

        IList<MongoProductInventory> GetInventoryChange(CreateUpdateMode _mode,
            IDocument document,
            DocumentTypes _docType,
            MongoDocument _currentDocument,
            MongoDocument _updateDocument);

        bool IsAllowOverSold(long companyId);
    }
}

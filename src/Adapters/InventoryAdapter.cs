/*
 * Turns a document's create, update or delete into stock change items and passes them to the
 * inventory and stock-on-hand services. For add and update, the changes are checked, written as
 * product inventory rows, and stock on hand is recalculated for the products whose items were
 * updated or deleted. Delete takes its own path and returns early. The mongo handler is used only
 * to load the stored copy of an edited document.
 */
using System.Linq;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using MongoDB.Bson;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models;
using Core.Interface;

namespace Dallanix.Logic.Adapters
{
    /// <summary>
    /// Applies stock changes caused by creating, editing or deleting a document and refreshes
    /// stock on hand for touched products.
    /// </summary>
    public class InventoryAdapter : IInventoryAdapter
    {
        protected IMongoDataHandler<MongoDocument, IMongoDBContext> _mongoHandler;
        protected ICurrentProfile _currentProfile;
        protected IInventoryService _inventoryService;
        protected IStockOnHandService _stockOnHandService;

        public InventoryAdapter(
            ICurrentProfile currentProfile,
            IInventoryService inventoryService,
            IStockOnHandService stockOnHandService,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler)
        {
            _currentProfile = currentProfile;
            _mongoHandler = mongoHandler;
            _inventoryService = inventoryService;
            _stockOnHandService = stockOnHandService;
        }

        public void ProcessInventory(CreateUpdateMode _mode, IDocumentModel<IDocument, MongoDocument> _document, InventoryType _type)
        {
            List<StockChangeItem> changes_stocks = new List<StockChangeItem>();
            switch (_mode)
            {
                case CreateUpdateMode.Update:
                    // The stored copy supplies the old product items. If it is not found, no
                    // changes are produced and the steps after the switch run on an empty list.
                    MongoDocument _origindoc = _mongoHandler.FindDocument(new ObjectId(_document.Current.DocumentId));

                    List<ProductItem> origin_product_items = new List<ProductItem>();

                    if (_origindoc != null)
                    {
                        origin_product_items = _origindoc.ProductItems.ToList();
                        // The flag tells GetChangedStockItem whether the document date is
                        // unchanged between the stored and the new copy.
                        changes_stocks = origin_product_items.GetChangedStockItem(_document.CurrentJson.ProductItems, (_origindoc.DocumentDate == _document.CurrentJson.DocumentDate)).ToList();
                    }
                    break;
                // Every stock line of a new document is a change.
                case CreateUpdateMode.Add:
                    changes_stocks = _document.CurrentJson.ProductItems.ToStockChangeItem().ToList();
                    break;
                // A deleted document's rows are voided and its products' stock on hand recalculated;
                // a product left with no rows has none.
                case CreateUpdateMode.Delete:
                    var product_ids = _document.CurrentJson.ProductItems.ToStockChangeItem().Select(p => p.Id).Distinct().ToList();
                    _inventoryService.DeleteInventoryByDocument(_type, _document.Current.Id, _document.Current.GetDocumentType());
                    var stocks = _inventoryService.GetStockOnHandByProductId(product_ids);
                    // Products with no remaining inventory are absent from the lookup, so they are
                    // added with 0 to reset their stock on hand.
                    product_ids.Where(id => !stocks.ContainsKey(id)).ToList().ForEach(id => stocks.Add(id, 0));
                    _stockOnHandService.CreateUpdateStockOnHand(stocks);
                    return;
            }

            // Inventories are checked before any inventory rows are written for these changes.
            _stockOnHandService.CheckInventories(_type, changes_stocks);
            _inventoryService.CreateUpdateProductInventory(_type, changes_stocks, _document.Current,_document.CurrentJson.IsVatInclusive,_document.CurrentJson.VATRate);

            // Only items flagged IsUpdate or IsDelete are recalculated; when there are none, the
            // stock-on-hand service is not called.
            var change_stock_ids = changes_stocks.Where(p => p.IsUpdate || p.IsDelete).Select(p => p.Id).ToList();

            if (change_stock_ids.Count > 0)
            {
                _stockOnHandService.CreateUpdateStockOnHand(_inventoryService.GetStockOnHandByProductId(change_stock_ids));
            }
        }
    }
}

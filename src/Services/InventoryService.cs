/*
 * Keeps a ledger of per-product stock movement rows tied to source documents and to the current
 * company, and derives stock on hand from them. CreateUpdateProductInventory reconciles a
 * document's line items with that document's live rows: it inserts new rows, updates matched ones
 * and flags removed ones. DeleteInventoryByDocument flags all rows of a document. Adjust checks
 * GetStockOnHandByProductId before writing an adjustment row. Removal sets IsDelete, and both
 * queries skip rows that carry it.
 */
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Resources;
using Dallanix.Logic;
using Dallanix.Logic.Interfaces;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Services
{
    public class InventoryService : IInventoryService
    {
        private IDataHandler<ProductInventory> _productInventoryDataHandler;
        private IDataHandler<ProductList> _productDataHandler;
        /// <summary>
        /// Supplies the company id that is stamped on new rows and that scopes the stock query.
        /// </summary>
        private ICurrentProfile _currentProfile;

        public InventoryService(IDataHandler<ProductInventory> productInventoryDataHandler,
            ICurrentProfile currentProfile,
            IDataHandler<ProductList> productDataHandler)
        {
            _productInventoryDataHandler = productInventoryDataHandler;
            _currentProfile = currentProfile;
            _productDataHandler = productDataHandler;
        }

        /// <summary>
        /// Always returns true, so failures only surface as exceptions from parsing or saving.
        /// Items are matched on row index plus product id, so the same product on two rows keeps
        /// two separate rows.
        /// </summary>
        public virtual bool CreateUpdateProductInventory(InventoryType _type, List<StockChangeItem> _productItems, IDocument _document, bool isVatInclusive, int vATRate)
        {
            List<ProductInventory> _productInventoryListNew = new List<ProductInventory>();
            List<ProductInventory> _productInventoryListUpdate = new List<ProductInventory>();
            // Loaded once as a list so that the loop and the later delete join share the same row
            // instances.
            var _currentDocumentInventories = _findByDocument(_document.Id, _document.GetDocumentType()).ToList();

            _productItems.ForEach(_productItem =>
             {
                 decimal quantity;
                 // Quantity goes through its string form, and an unparsable value becomes zero
                 // instead of failing the document.
                 if (!decimal.TryParse(_productItem.Quantity.ToString(), out quantity))
                     quantity = 0;

                 var productInventory = _currentDocumentInventories.Where(p => p.RowIndex == _productItem.RowIndex && p.ProductId == _productItem.Id && !p.IsDelete).FirstOrDefault();

                 if (productInventory == null)
                 {
                     // A deleted item with no live row has nothing to undo.
                     if (_productItem.IsDelete)
                         return;

                     // Unit price is stored net of VAT, so an inclusive price of 115 at a rate of
                     // 15 becomes 115 * 100 / 115 = 100. Amount starts equal to Quantity.
                     productInventory = new ProductInventory()
                     {
                         CompanyId = _currentProfile.Company.Id,
                         Type = _type,
                         DocumentType = _document.GetDocumentType(),
                         DocumentId = _document.Id,
                         DocumentSerial = _document.DocumentSerial,
                         ProductId = int.Parse(_productItem.Id.ToString()),
                         PublishedOn = _document.PublishedOn,
                         DocumentCreatedOn = _document.CreatedOn,
                         Quantity = quantity,
                         Amount = quantity,
                         UnitPrice = !isVatInclusive ? decimal.Parse(_productItem.PricePerUnit.ToString()) : decimal.Parse(_productItem.PricePerUnit.ToString()) * 100 / (100 + vATRate),
                         RowIndex = _productItem.RowIndex
                     };

                     _productInventoryListNew.Add(productInventory);
                     return;
                 }

                 // An existing row is rewritten in place, and its document, type and company
                 // fields keep their stored values.
                 productInventory.Quantity = quantity;
                 productInventory.Amount = quantity;
                 productInventory.PublishedOn = _document.PublishedOn;
                 productInventory.UnitPrice = !isVatInclusive ? decimal.Parse(_productItem.PricePerUnit.ToString()) : decimal.Parse(_productItem.PricePerUnit.ToString()) * 100 / (100 + vATRate);

                 _productInventoryListUpdate.Add(productInventory);
             });

            // Deleted items are matched to live rows by product id and row index. A row the loop
            // already queued for update is the same instance, so it is flagged too.
            var _toDeleteList = _productItems.Where(s => s.IsDelete).Join(_currentDocumentInventories, d => new { ProductId = d.Id, RowIndex = d.RowIndex }, i => new { ProductId = i.ProductId, RowIndex = i.RowIndex }, (d, i) => i).ToList();
            _toDeleteList.ForEach(p => { p.IsDelete = true; });
            _productInventoryListUpdate.AddRange(_toDeleteList);

            // New rows are saved before updates, and either array may be empty.
            _productInventoryDataHandler.Save(CreateUpdateMode.New, _productInventoryListNew.ToArray());
            _productInventoryDataHandler.Save(CreateUpdateMode.Update, _productInventoryListUpdate.ToArray());

            return true;
        }

        /// <summary>
        /// Flags every live row of the given document as deleted in one update save and returns
        /// true. The type argument plays no part in the query.
        /// </summary>
        public bool DeleteInventoryByDocument(InventoryType _type, long _documentId, DocumentTypes _documentType)
        {
            var currentPoInvents = _findByDocument(_documentId, _documentType);
            var currentPoInventList = currentPoInvents.ToList();

            var stockChangeItem = currentPoInventList.Join(_productDataHandler.GetQuery(pl => pl.Id == _currentProfile.Company.Id), p => p.ProductId, o => o.Id, (p, o) =>
                new StockChangeItem { Id = long.Parse(p.ProductId.ToString()), Name = o.Name, RowIndex = p.RowIndex, IsUpdate= true, IsDelete = true, PricePerUnit = decimal.Parse(p.UnitPrice.ToString()), Quantity = 0.0M, TempQuantity = p.Quantity, AllowOverSold = o.AllowOverSold })
                .ToList();

            var productIds = currentPoInvents.Select(p => p.ProductId).ToList();

            currentPoInvents.ToList().ForEach(p => p.IsDelete = true);
            _productInventoryDataHandler.Save(CreateUpdateMode.Update, currentPoInvents.ToArray());
            return true;
        }

        /// <summary>
        /// Records a stock adjustment as a new row and returns 0. Only the Adjust type is checked
        /// against stock. If the requested quantity exceeds stock on hand and the product does not
        /// allow overselling, a NotEnoughStock FlowDataException is thrown and nothing is saved.
        /// For example, with 5 on hand and 7 requested, the exception is thrown.
        /// </summary>
        public virtual long Adjust(InventoryType _type, ProductInventory _productInventory, ProductList productItem)
        {
            var _date = DateTime.Now.Date;
            bool isSuccess = true;
            if (_type == InventoryType.Adjust)
            {
                // The row's own id is excluded so it is not counted against itself. A product with
                // no live rows at all counts as zero stock.
                var stockOnHand = GetStockOnHandByProductId(new List<long> { productItem.Id }, _productInventory.Id).FirstOrDefault().Value;
                if (_productInventory.Quantity > stockOnHand && !productItem.AllowOverSold)
                {
                    isSuccess = false;
                }
            }
            if (isSuccess)
            {
                // Company, amount, dates and document type are overwritten whatever the caller
                // set. PublishedOn gets only the date, while DocumentCreatedOn keeps the time.
                _productInventory.CompanyId = _currentProfile.Company.Id;
                _productInventory.Amount = _productInventory.Quantity;
                _productInventory.Quantity = _productInventory.Quantity;
                _productInventory.PublishedOn = _date;
                _productInventory.DocumentCreatedOn = DateTime.Now;
                _productInventory.DocumentType = DocumentTypes.Adjust;
                this._productInventoryDataHandler.Save(CreateUpdateMode.New, new ProductInventory[] { _productInventory });
                return 0;
            }
            else
            {
                throw new FlowDataException(MessageTypes.Alert
                      , InventoryExceptionCode.NotEnoughStock
                      , LblInventory.NotEnoughStock);
            }
        }

        /// <summary>
        /// Rows must match both document id and document type and must not be flagged as deleted.
        /// </summary>
        private IQueryable<ProductInventory> _findByDocument(long _documentId, DocumentTypes _type)
        {
            return this._productInventoryDataHandler.GetQuery(p => p.DocumentId == _documentId && (int)p.DocumentType == (int)_type && !p.IsDelete);
        }

        /// <summary>
        /// Returns the current company's stock per product as inflows minus outflows over live
        /// rows. BroughtForward, AdjustmentIn, BuyIn and ExportReturn add, while SellOut,
        /// PurchaseReturned and Adjust subtract. For example, BuyIn 10, SellOut 3 and Adjust 2 give
        /// 5. Products with no live rows get no key, and the optional id leaves that one row out.
        /// </summary>
        public Dictionary<long, decimal> GetStockOnHandByProductId(List<long> productIds, long? inventoryId = null)
        {
            var stockOnHands = _productInventoryDataHandler.GetQuery(p => p.CompanyId == _currentProfile.Company.Id && !p.IsDelete)
                                                           .WhereIf(inventoryId.HasValue,q=>q.Id!= inventoryId.Value)
                                                           .Where(i => productIds.Contains(i.ProductId))
                                                           .GroupBy(i => i.ProductId)
                                                           .Select(g => new
                                                           {
                                                               ProductId = g.Key,
                                                               Quantity = g.Sum(i => (i.Type == InventoryType.BroughtForward || i.Type == InventoryType.AdjustmentIn || i.Type == InventoryType.BuyIn || i.Type == InventoryType.ExportReturn ? i.Quantity : 0)) - g.Sum(i => (i.Type == InventoryType.SellOut || i.Type == InventoryType.PurchaseReturned || i.Type == InventoryType.Adjust ? i.Quantity : 0))
                                                           });

            // Keys are unique because the rows were grouped by product id.
            return stockOnHands.ToDictionary(g => g.ProductId, g => g.Quantity);
        }
    }
}

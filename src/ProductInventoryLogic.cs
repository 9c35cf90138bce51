/*
 * Keeps a per-company stock ledger in Mongo and derives balances, costs and pages from it when it
 * is read. Reads go through _findRows, which scopes rows by company and product and orders them
 * with _sort. _buildStockCards then walks those rows to stamp a running balance and an over-sold
 * flag, and _calculateCost adds a moving-average valuation on top. Writes go through
 * CreateUpdateProductInventory: for document rows it deletes the document's earlier rows before
 * inserting, so a document's rows must be passed as a complete set, such as the set
 * GetInventoryChange builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dallanix.Logic
{
    /// <summary>
    /// Stock cards kept as Mongo inventory rows, one row per stock line of a document, adjustment
    /// or brought-forward entry. Remaining stock is worked out when the rows are read.
    /// </summary>
    public class ProductInventoryLogic : IProductInventoryLogic
    {
        /// <summary>
        /// These types add to quantity and cost. BroughtForward is among them, so an opening
        /// balance counts as stock in.
        /// </summary>
        private static readonly List<InventoryType> _inTypes = new List<InventoryType>
        {
            InventoryType.BroughtForward,
            InventoryType.BroughtForwardAdjust,
            InventoryType.AdjustmentIn,
            InventoryType.BuyIn,
            InventoryType.ExportReturn
        };

        /// <summary>
        /// These types subtract from quantity and are costed at the running average.
        /// </summary>
        private static readonly List<InventoryType> _outTypes = new List<InventoryType>
        {
            InventoryType.SellOut,
            InventoryType.PurchaseReturned,
            InventoryType.AdjustmentOut
        };

        /// <summary>
        /// Only these five document types produce inventory rows. CreditNote maps to ExportReturn,
        /// an in type, so a credit note puts stock back.
        /// </summary>
        private static readonly Dictionary<DocumentTypes, InventoryType> _documentInventoryTypes = new Dictionary<DocumentTypes, InventoryType>
        {
            { DocumentTypes.Invoice, InventoryType.SellOut },
            { DocumentTypes.CashInvoice, InventoryType.SellOut },
            { DocumentTypes.DebitNote, InventoryType.SellOut },
            { DocumentTypes.CreditNote, InventoryType.ExportReturn },
            { DocumentTypes.Purchase, InventoryType.BuyIn }
        };

        private ICurrentProfile _currentProfile;
        /// <summary>
        /// Every query here adds the current company's id, except the lookup and the delete by row
        /// id.
        /// </summary>
        private IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> _inventoryMongoHandler;
        private IDataHandler<ProductList> _productHandler;

        public ProductInventoryLogic(ICurrentProfile currentProfile,
            IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> inventoryMongoHandler,
            IDataHandler<ProductList> productHandler)
        {
            _currentProfile = currentProfile;
            _inventoryMongoHandler = inventoryMongoHandler;
            _productHandler = productHandler;
        }

        /// <summary>
        /// Looks a row up by its Mongo id alone, without the company filter the other reads apply.
        /// </summary>
        public MongoProductInventory GetMongoProductInventory(ObjectId id)
        {
            return _inventoryMongoHandler.FindDocument(id);
        }

        /// <summary>
        /// Like every Async method here, it runs the synchronous call first and wraps the result in
        /// a completed task. Nothing runs in the background, and exceptions are thrown before any
        /// task exists.
        /// </summary>
        public Task<MongoProductInventory> GetMongoProductInventoryAsync(ObjectId id)
        {
            return Task.FromResult(GetMongoProductInventory(id));
        }

        /// <summary>
        /// Balances are computed over the product's whole history before any filter, so a filtered
        /// card still shows the stock on hand as of its row. With the defaults, only one card is
        /// returned.
        /// </summary>
        public ISimpleListResult<StockCard> GetStockCard(long productId, InventoryType? type = null, DateTime? asAt = null, int? pageNumber = 1, int? pageSize = 1, List<SortBookOfAccount> sortBy = null, bool ignoreZeroQuantity = false)
        {
            IEnumerable<StockCard> cards = _buildStockCards(_findRows(productId));

            if (type.HasValue)
            {
                cards = cards.Where(c => c.InventoryType == type.Value);
            }
            if (asAt.HasValue)
            {
                // Compares calendar days only, so asAt at any time of day includes every row of
                // that day.
                cards = cards.Where(c => c.Date.Date <= asAt.Value.Date);
            }
            if (ignoreZeroQuantity)
            {
                // Drops cards whose own quantity is zero; the running balances of the other cards
                // are unchanged.
                cards = cards.Where(c => c.Quantity != 0);
            }
            // Newest first unless asked otherwise: ProductService.RemoveAsync reads the first row of
            // a one-row page, and a product whose latest row is its brought forward has no movement.
            if (!_isAscending(sortBy))
            {
                // RowIndex was numbered in ascending order before this point, so after the
                // reversal the first card carries the highest index.
                cards = cards.Reverse();
            }

            return _toPage(cards.ToList(), pageNumber, pageSize);
        }

        public Task<ISimpleListResult<StockCard>> GetStockCardAsync(long productId, InventoryType? type = null, DateTime? asAt = null, int? pageNumber = 1, int? pageSize = 1, List<SortBookOfAccount> sortBy = null, bool ignoreZeroQuantity = false)
        {
            return Task.FromResult(GetStockCard(productId, type, asAt, pageNumber, pageSize, sortBy, ignoreZeroQuantity));
        }

        /// <summary>
        /// Stock of every product of the company as at the end of asAt. Unlike GetStockCard, this
        /// lists in ascending order by product name unless a descending sort is asked for.
        /// </summary>
        public ISimpleListResult<StockCard> GetRemainingStock(DateTime asAt, int? pageNumber = 1, int? pageSize = 1, List<SortBookOfAccount> sortBy = null)
        {
            // The upper bound is the last tick of asAt's day, so rows published at any time that
            // day count.
            var filter = Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoProductInventory>.Filter.Lte(f => f.PublishedOn, asAt.Date.AddDays(1).AddTicks(-1));
            IEnumerable<StockCard> cards = _toRemaining(_inventoryMongoHandler.FindDocument(filter), asAt.Date).OrderBy(c => c.ProductName);

            if (_isDescending(sortBy))
            {
                cards = cards.Reverse();
            }

            return _toPage(cards.ToList(), pageNumber, pageSize);
        }

        public Task<ISimpleListResult<StockCard>> GetRemainingStockAsync(DateTime asAt, int? pageNumber = 1, int? pageSize = 1, List<SortBookOfAccount> sortBy = null)
        {
            return Task.FromResult(GetRemainingStock(asAt, pageNumber, pageSize, sortBy));
        }

        public List<StockCard> GetRemainingStock(params long[] productId)
        {
            // A null or empty id list returns at once, without running a query.
            if (productId == null || productId.Length == 0)
            {
                return new List<StockCard>();
            }

            var filter = Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoProductInventory>.Filter.In(f => f.ProductId, productId);
            // No date bound is applied, so rows dated after today are counted too, while each card
            // is stamped with today's date.
            return _toRemaining(_inventoryMongoHandler.FindDocument(filter), DateTime.Now.Date).ToList();
        }

        public Task<List<StockCard>> GetRemainingStockAsync(params long[] productId)
        {
            return Task.FromResult(GetRemainingStock(productId));
        }

        /// <summary>
        /// Saves an adjustment row; an adjustment out that would take a product that does not allow
        /// over-selling below zero is refused.
        /// </summary>
        public IList<StockCard> Adjust(MongoProductInventory productInventory)
        {
            // These fields are set before the over-sold check. That way the replayed row and its
            // card match on DocumentType, and the row sorts after rows of its day that were
            // created earlier.
            productInventory.CompanyId = _currentProfile.Company.Id;
            productInventory.DocumentType = DocumentTypes.InventoryAdjust;
            productInventory.DocumentCreatedOn = DateTime.Now;
            productInventory.DocumentQuantity = productInventory.Quantity;

            // Only out types are checked, since an in row is never flagged as over-sold.
            if (_outTypes.Contains(productInventory.Type))
            {
                // A product that can't be found is treated as not allowing over-selling.
                var product = _productHandler.Find(p => p.Id == productInventory.ProductId);
                // The check keeps only cards that match this row's document id, document type and
                // inventory type. A later sale pushed negative by a back-dated adjustment is not
                // among them.
                var overSold = GetOverSoldStock(productInventory);
                if (overSold.Count > 0 && (product == null || !product.AllowOverSold))
                {
                    throw new FlowAdvanceException(ExceptionCode.InventoryNotEnough, MessageTypes.Error, ExceptionCode.InventoryNotEnough.ToString());
                }
            }

            // An empty ObjectId marks a new row; an existing row is replaced by its id.
            CreateUpdateProductInventory(productInventory.Id == ObjectId.Empty ? CreateUpdateMode.Add : CreateUpdateMode.Update, productInventory);
            // Returns the product's full card rebuilt from the store, in ascending order.
            return _buildStockCards(_findRows(productInventory.ProductId));
        }

        public Task<IList<StockCard>> AdjustAsync(MongoProductInventory productInventory)
        {
            return Task.FromResult(Adjust(productInventory));
        }

        public IList<StockCard> GetOverSoldStockCard(long documentId, DocumentTypes documentType)
        {
            // The ids are made distinct so each product's card is built once, even when the
            // document has several lines for that product.
            var productIds = _findDocumentRows(documentId, documentType).Select(r => r.ProductId).Distinct().ToList();
            var result = new List<StockCard>();
            productIds.ForEach(productId =>
            {
                // Keeps only this document's cards that went below zero, judged against the saved
                // ledger.
                result.AddRange(_buildStockCards(_findRows(productId))
                    .Where(c => c.IsOverSold && c.DocumentId == documentId && c.DocumentType == documentType));
            });
            return result;
        }

        public Task<IList<StockCard>> GetOverSoldStockCardAsync(long documentId, DocumentTypes documentType)
        {
            return Task.FromResult(GetOverSoldStockCard(documentId, documentType));
        }

        public bool UpdateDeleteBroughtForward(CreateUpdateMode mode, StockCard request)
        {
            // After _sort, brought-forward rows come first with the earliest date first, so this
            // is the earliest one. Any other brought-forward row of the product is left alone.
            var broughtForward = _findRows(request.ProductId).FirstOrDefault(r => r.Type == InventoryType.BroughtForward);

            if (mode == CreateUpdateMode.Delete)
            {
                // When no brought-forward row exists, deleting returns false and touches nothing.
                return broughtForward != null && DeleteProductInventory(broughtForward);
            }

            if (broughtForward == null)
            {
                // A new row has no DocumentId, so CreateUpdateProductInventory inserts it or
                // replaces it by id, never by document.
                broughtForward = new MongoProductInventory
                {
                    CompanyId = _currentProfile.Company.Id,
                    ProductId = request.ProductId,
                    Type = InventoryType.BroughtForward,
                    DocumentCreatedOn = DateTime.Now
                };
            }
            // Only the day is kept, so the row sorts and filters by date alone.
            broughtForward.PublishedOn = request.Date.Date;
            broughtForward.Quantity = request.Quantity;
            broughtForward.DocumentQuantity = request.Quantity;
            broughtForward.UnitPrice = request.UnitPrice;
            broughtForward.Remarks = request.Remarks;

            CreateUpdateProductInventory(broughtForward.Id == ObjectId.Empty ? CreateUpdateMode.Add : CreateUpdateMode.Update, broughtForward);
            return true;
        }

        public Task<bool> UpdateDeleteBroughtForwardAsync(CreateUpdateMode update, StockCard requestModel)
        {
            return Task.FromResult(UpdateDeleteBroughtForward(update, requestModel));
        }

        /// <summary>
        /// Deletes by row id only and returns true whether or not a row matched.
        /// </summary>
        public bool DeleteProductInventory(MongoProductInventory inventory)
        {
            _inventoryMongoHandler.DeleteMany(Builders<MongoProductInventory>.Filter.Eq(f => f.Id, inventory.Id));
            return true;
        }

        public Task<bool> DeleteProductInventoryAsync(MongoProductInventory inventory)
        {
            return Task.FromResult(DeleteProductInventory(inventory));
        }

        /// <summary>
        /// Rows that carry a document replace every earlier row of that document, except on Add;
        /// rows without a document are inserted, or replaced by id when they already have one.
        /// </summary>
        public IList<MongoProductInventory> CreateUpdateProductInventory(CreateUpdateMode _mode, params MongoProductInventory[] productInventory)
        {
            // Delete mode removes each given row by its id and returns the same array.
            if (_mode == CreateUpdateMode.Delete)
            {
                productInventory.ToList().ForEach(p => DeleteProductInventory(p));
                return productInventory;
            }

            // In Update, or any mode other than Add or Create, every saved row of each document
            // named in the input is deleted first. The new rows then replace those rows instead of
            // adding to them. Deleting before inserting keeps the fresh rows from being caught by
            // the same filter.
            if (_mode != CreateUpdateMode.Add && _mode != CreateUpdateMode.Create)
            {
                productInventory.Where(p => p.DocumentId != 0)
                    .Select(p => new { p.DocumentId, p.DocumentType })
                    .Distinct()
                    .ToList()
                    .ForEach(d => DeleteProductInventory(d.DocumentId, d.DocumentType));
            }

            var newRows = new List<MongoProductInventory>();
            foreach (var row in productInventory)
            {
                row.CompanyId = _currentProfile.Company.Id;
                // Document rows are always inserted afresh with a cleared id. Rows without a
                // document keep their id and are replaced in place.
                if (row.Id == ObjectId.Empty || row.DocumentId != 0)
                {
                    row.Id = ObjectId.Empty;
                    newRows.Add(row);
                }
                else
                {
                    _inventoryMongoHandler.ReplaceDocument(row.Id, row);
                }
            }

            if (newRows.Count > 0)
            {
                // The returned ids are paired with newRows by position, up to the shorter list,
                // and written back onto the caller's objects.
                var ids = _inventoryMongoHandler.SaveDocument(newRows.ToArray()).ToList();
                for (var i = 0; i < ids.Count && i < newRows.Count; i++)
                {
                    newRows[i].Id = ids[i];
                }
            }
            return productInventory;
        }

        public Task<IList<MongoProductInventory>> CreateUpdateProductInventoryAsync(CreateUpdateMode _mode, params MongoProductInventory[] productInventory)
        {
            return Task.FromResult(CreateUpdateProductInventory(_mode, productInventory));
        }

        /// <summary>
        /// Removes every row the company holds for that document, whatever product the row belongs
        /// to.
        /// </summary>
        public bool DeleteProductInventory(long documentId, DocumentTypes documentType)
        {
            _inventoryMongoHandler.DeleteMany(_documentFilter(documentId, documentType));
            return true;
        }

        /// <summary>
        /// Replays each product's card with the given rows in place of the rows already saved for
        /// the same document, and returns the given rows that leave the stock below zero.
        /// </summary>
        public List<StockCard> GetOverSoldStock(params MongoProductInventory[] productInventory)
        {
            var result = new List<StockCard>();
            productInventory.GroupBy(p => p.ProductId).ToList().ForEach(group =>
            {
                // A saved row is dropped when it belongs to one of these documents (id and type
                // both equal) or shares an id with a given row. Edits therefore replace saved rows
                // instead of being counted twice.
                var documents = group.Where(p => p.DocumentId != 0).Select(p => new { p.DocumentId, p.DocumentType }).Distinct().ToList();
                var rows = _findRows(group.Key)
                    .Where(r => !documents.Any(d => d.DocumentId == r.DocumentId && d.DocumentType == r.DocumentType))
                    .Where(r => !group.Any(p => p.Id != ObjectId.Empty && p.Id == r.Id))
                    .Concat(group)
                    .ToList();

                // Example: the saved rows are a brought forward of 10 and invoice 5 selling 4.
                // Passing invoice 5's new line selling 12 drops the saved sale and replays 10 − 12
                // = −2, so the card of invoice 5's sale is returned. Only cards that match a given
                // row's document id, document type and inventory type are returned.
                result.AddRange(_buildStockCards(_sort(rows)).Where(c => c.IsOverSold && group.Any(p => p.DocumentId == c.DocumentId && p.DocumentType == c.DocumentType && p.Type == c.InventoryType)));
            });
            return result;
        }

        /// <summary>
        /// Carries every product's remaining stock at closedPeriodDate forward as one brought-forward
        /// row dated the next day, at the moving average cost.
        /// </summary>
        public void ClosedPeriod(DateTime closedPeriodDate)
        {
            // The rows up to the last tick of the closing day are the ones summed here and then
            // deleted by ClosedPeriodBroughtForward.
            var filter = Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoProductInventory>.Filter.Lte(f => f.PublishedOn, closedPeriodDate.Date.AddDays(1).AddTicks(-1));
            var broughtForward = _inventoryMongoHandler.FindDocument(filter)
                .GroupBy(r => r.ProductId)
                .Select(g =>
                {
                    // Each product's rows are sorted before costing, because grouping keeps the
                    // order in which the handler returned them.
                    var cards = _calculateCost(_sort(g.ToList()), out var inventory, out _);
                    var last = cards.LastOrDefault();
                    // Name and unit come from the first row as returned, not the first row after
                    // sorting.
                    var first = g.First();
                    // Every product with a row in the period gets one of these rows, even when its
                    // remaining quantity is zero. The next-day date puts the row outside the range
                    // about to be deleted.
                    return new MongoProductInventory
                    {
                        CompanyId = _currentProfile.Company.Id,
                        ProductId = g.Key,
                        ProductName = first.ProductName,
                        UnitName = first.UnitName,
                        Type = InventoryType.BroughtForward,
                        PublishedOn = closedPeriodDate.Date.AddDays(1),
                        DocumentCreatedOn = DateTime.Now,
                        Quantity = last != null ? last.Remaining : 0,
                        DocumentQuantity = last != null ? last.Remaining : 0,
                        UnitPrice = last != null ? last.AveragePricePerUnit : 0
                    };
                })
                .ToList();

            // The brought-forward rows are built before this call because the call deletes the
            // rows they are computed from.
            ClosedPeriodBroughtForward(closedPeriodDate, broughtForward);
        }

        /// <summary>
        /// Removes the rows up to closedPeriodDate and saves the brought-forward rows in their place.
        /// </summary>
        public void ClosedPeriodBroughtForward(DateTime closedPeriodDate, IList<MongoProductInventory> productInventoryBroughtForward)
        {
            var filter = Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoProductInventory>.Filter.Lte(f => f.PublishedOn, closedPeriodDate.Date.AddDays(1).AddTicks(-1));
            // Every row of the company up to the end of that day is removed, whatever product or
            // document it belongs to.
            _inventoryMongoHandler.DeleteMany(filter);

            if (productInventoryBroughtForward != null && productInventoryBroughtForward.Count > 0)
            {
                // Add mode inserts the rows without first deleting any document's rows.
                CreateUpdateProductInventory(CreateUpdateMode.Add, productInventoryBroughtForward.ToArray());
            }
        }

        /// <summary>
        /// A brought-forward date is valid when no other movement of the product is dated before it.
        /// </summary>
        public bool ValidateBroughtForwardDate(long productId, DateTime broughtForwardDate)
        {
            // Days are compared, not times: with a sale on the 3rd, a brought-forward date of the
            // 3rd is valid and the 4th is not.
            return !_findRows(productId).Any(r => r.Type != InventoryType.BroughtForward && r.PublishedOn.Date < broughtForwardDate.Date);
        }

        public decimal GetAverageUnitCost(long productId)
        {
            // Weighted by quantity over every in row of any date, brought forward included; see
            // _average.
            return _average(_findRows(productId).Where(r => _inTypes.Contains(r.Type) && !r.ExcludeCalculate));
        }

        public decimal GetAverageSalePrice(long productId)
        {
            // Invoice, cash invoice and debit note lines all become SellOut rows, so all three
            // feed this average.
            return _average(_findRows(productId).Where(r => r.Type == InventoryType.SellOut && !r.ExcludeCalculate));
        }

        public IList<StockCard> CalculateInventoryCOGS(long productId, InventoryCostType inventoryCostType, out decimal inventory, out decimal COGS, DateTime? asAt = null)
        {
            var rows = _findRows(productId);
            if (asAt.HasValue)
            {
                // Filtering keeps _findRows's order, which _calculateCost relies on; only the day
                // of asAt counts.
                rows = rows.Where(r => r.PublishedOn.Date <= asAt.Value.Date).ToList();
            }
            return _calculateCost(rows, out inventory, out COGS);
        }

        public bool IsInventoryDocument(DocumentTypes _docType)
        {
            return _documentInventoryTypes.ContainsKey(_docType);
        }

        /// <summary>
        /// Builds the inventory rows of the updated document, one per stock line. Delete gives the
        /// rows to remove; the caller saves the others in place of the document's earlier rows.
        /// </summary>
        public IList<MongoProductInventory> GetInventoryChange(CreateUpdateMode _mode, IDocument document, DocumentTypes _docType, MongoDocument _currentDocument, MongoDocument _updateDocument)
        {
            if (!IsInventoryDocument(_docType))
            {
                // Returns null, not an empty list, for document types outside
                // _documentInventoryTypes.
                return null;
            }

            if (_mode == CreateUpdateMode.Delete)
            {
                // On delete, the saved rows are returned when there are any. A document with none
                // falls through and builds its rows from its body.
                var saved = _findDocumentRows(document.Id, _docType);
                if (saved.Count > 0)
                {
                    return saved;
                }
            }

            // The updated body is used when given; otherwise the current body is used.
            var source = _updateDocument ?? _currentDocument;
            if (source == null || source.ProductItems == null)
            {
                return new List<MongoProductInventory>();
            }

            var type = _documentInventoryTypes[_docType];
            // Only stock lines that have a product id produce rows. The new rows have an empty id,
            // so CreateUpdateProductInventory inserts them.
            return source.ProductItems
                .Where(item => item.Type == ProductTypes.Stock && item.Id.HasValue)
                .Select(item => new MongoProductInventory
                {
                    CompanyId = _currentProfile.Company.Id,
                    ProductId = item.Id.Value,
                    ProductName = item.Name,
                    UnitName = item.UnitName,
                    Type = type,
                    DocumentId = document.Id,
                    DocumentType = _docType,
                    DocumentSerial = document.DocumentSerial,
                    PublishedOn = document.PublishedOn,
                    DocumentCreatedOn = DateTime.Now,
                    Quantity = item.Quantity,
                    DocumentQuantity = item.Quantity,
                    UnitPrice = item.PricePerUnit
                })
                .ToList();
        }

        /// <summary>
        /// No company setting allows over-selling; only a product's own AllowOverSold does.
        /// </summary>
        public bool IsAllowOverSold(long companyId)
        {
            return false;
        }

        private FilterDefinition<MongoProductInventory> _documentFilter(long documentId, DocumentTypes documentType)
        {
            // Scopes to the current company as well as to the document.
            return Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                   Builders<MongoProductInventory>.Filter.Eq(f => f.DocumentId, documentId) &
                   Builders<MongoProductInventory>.Filter.Eq(f => f.DocumentType, documentType);
        }

        private List<MongoProductInventory> _findDocumentRows(long documentId, DocumentTypes documentType)
        {
            return _inventoryMongoHandler.FindDocument(_documentFilter(documentId, documentType));
        }

        /// <summary>
        /// All rows of one product in the current company, already in _sort order, which
        /// _buildStockCards and _calculateCost need.
        /// </summary>
        private List<MongoProductInventory> _findRows(long productId)
        {
            var filter = Builders<MongoProductInventory>.Filter.Eq(f => f.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoProductInventory>.Filter.Eq(f => f.ProductId, productId);
            return _sort(_inventoryMongoHandler.FindDocument(filter));
        }

        private static List<MongoProductInventory> _sort(List<MongoProductInventory> rows)
        {
            // Brought-forward rows lead whatever their date, then rows go by day, then by creation
            // time within a day. Example: a brought forward dated the 5th sorts before a purchase
            // dated the 1st, and a purchase created at 09:00 sorts before a sale created at 10:00
            // on the same day.
            return rows.OrderBy(r => r.Type == InventoryType.BroughtForward ? 0 : 1)
                .ThenBy(r => r.PublishedOn.Date)
                .ThenBy(r => r.DocumentCreatedOn)
                .ToList();
        }

        private static decimal _signedQuantity(MongoProductInventory row)
        {
            // Excluded rows count as zero, as do types that are in neither list.
            if (row.ExcludeCalculate)
            {
                return 0;
            }
            return _outTypes.Contains(row.Type) ? -row.Quantity : (_inTypes.Contains(row.Type) ? row.Quantity : 0);
        }

        private List<StockCard> _buildStockCards(List<MongoProductInventory> rows)
        {
            // The running balance starts at zero, so a card with no brought-forward row starts
            // from nothing.
            decimal remaining = 0;
            foreach (var row in rows)
            {
                remaining += _signedQuantity(row);
                // The balance and the flag are written onto the row objects themselves before the
                // rows are mapped to cards.
                row.StockOnHand = remaining;
                // A row is over-sold when the balance is below zero right after an out row; an in
                // row that leaves a negative balance is not flagged. Example: 5 in, then 3 out
                // (2), then 4 out (−2) flags only the last row.
                row.IsOverSold = remaining < 0 && _outTypes.Contains(row.Type);
            }

            // Cards are paired with rows by position in the loop below.
            var cards = rows.ToGridRecord(_currentProfile).ToList();
            for (var i = 0; i < cards.Count; i++)
            {
                cards[i].RowIndex = i + 1;
                cards[i].DocumentId = rows[i].DocumentId;
                cards[i].DocumentType = rows[i].DocumentType;
                // Only the newest row can be deletable, and only when it is an adjustment, so
                // adjustments are undone newest first.
                cards[i].AllowDelete = i == cards.Count - 1 && (rows[i].Type == InventoryType.AdjustmentIn || rows[i].Type == InventoryType.AdjustmentOut);
            }
            return cards;
        }

        private IEnumerable<StockCard> _toRemaining(List<MongoProductInventory> rows, DateTime date)
        {
            // A brought-forward or adjustment row carries no name; the product's own is taken. A deleted product is left out.
            var productIds = rows.Select(r => r.ProductId).Distinct().ToList();
            var products = _productHandler.FindList(p => productIds.Contains(p.Id)).ToDictionary(p => p.Id);
            // Each group holds at least one row, so the Last call below always finds one.
            return rows.Where(r => !(products.ContainsKey(r.ProductId) && products[r.ProductId].IsDelete)).GroupBy(r => r.ProductId).Select(g =>
            {
                var productRows = _sort(g.ToList());
                var cards = _calculateCost(productRows, out var inventory, out _);
                var last = productRows.Last();
                return new StockCard
                {
                    ProductId = g.Key,
                    ProductName = products.ContainsKey(g.Key) ? products[g.Key].Name : last.ProductName,
                    UnitName = last.UnitName,
                    Date = date,
                    Remaining = productRows.Sum(r => _signedQuantity(r)),
                    AveragePricePerUnit = cards.Count > 0 ? cards.Last().AveragePricePerUnit : 0,
                    RemainingAmount = inventory
                };
            });
        }

        /// <summary>
        /// Moving average: stock in adds its cost to the value on hand, stock out is costed at the
        /// average at that moment and counted as COGS.
        /// </summary>
        private List<StockCard> _calculateCost(List<MongoProductInventory> rows, out decimal inventory, out decimal COGS)
        {
            var cards = _buildStockCards(rows);
            decimal quantity = 0;
            decimal value = 0;
            decimal cogs = 0;
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // In rows add quantity and cost net of the per-unit discount. Excluded rows and
                // other types change neither, yet still get a card with the running average.
                if (!row.ExcludeCalculate && _inTypes.Contains(row.Type))
                {
                    quantity += row.Quantity;
                    value += row.Quantity * (row.UnitPrice - row.Discount);
                }
                else if (!row.ExcludeCalculate && _outTypes.Contains(row.Type))
                {
                    // Stock out is costed at the current average, or 0 when nothing is on hand.
                    // Example: 10 at 5 then 10 at 7 give 20 units worth 120, an average of 6;
                    // selling 5 costs 30, leaving 15 worth 90.
                    var average = quantity != 0 ? value / quantity : 0;
                    var cost = average * row.Quantity;
                    cogs += cost;
                    quantity -= row.Quantity;
                    value -= cost;
                }
                // Per-row averages round to 4 places and amounts to 2, away from zero, while the
                // running value stays unrounded.
                cards[i].AveragePricePerUnit = quantity != 0 ? Math.Round(value / quantity, 4, MidpointRounding.AwayFromZero) : 0;
                cards[i].RemainingAmount = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            }
            inventory = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            COGS = Math.Round(cogs, 2, MidpointRounding.AwayFromZero);
            return cards;
        }

        private static decimal _average(IEnumerable<MongoProductInventory> rows)
        {
            var list = rows.ToList();
            var quantity = list.Sum(r => r.Quantity);
            // A total quantity of zero returns 0 instead of dividing. Example: 10 at 5 and 30 at 7
            // give (50 + 210) / 40 = 6.5.
            if (quantity == 0)
            {
                return 0;
            }
            return Math.Round(list.Sum(r => r.Quantity * (r.UnitPrice - r.Discount)) / quantity, 4, MidpointRounding.AwayFromZero);
        }

        private static bool _isDescending(List<SortBookOfAccount> sortBy)
        {
            // True when any sort entry has a negative direction, and false for null. A list
            // holding both directions counts as both ascending and descending.
            return sortBy != null && sortBy.Any(s => s.SortDirection < 0);
        }

        private static bool _isAscending(List<SortBookOfAccount> sortBy)
        {
            return sortBy != null && sortBy.Any(s => s.SortDirection > 0);
        }

        private static ISimpleListResult<StockCard> _toPage(List<StockCard> cards, int? pageNumber, int? pageSize)
        {
            // Null or a value below 1 becomes 1. Example: 7 cards with page 3 and size 3 skips 6
            // and returns 1 card, with Total 7.
            var page = pageNumber.GetValueOrDefault(1) < 1 ? 1 : pageNumber.GetValueOrDefault(1);
            var size = pageSize.GetValueOrDefault(1) < 1 ? 1 : pageSize.GetValueOrDefault(1);
            return new SimpleListResult<StockCard>
            {
                Total = cards.Count,
                CurrentPage = page,
                List = cards.Skip((page - 1) * size).Take(size).ToList()
            };
        }
    }
}

/*
 * Manages a company's product catalogue: it reads, searches, creates, updates and soft-deletes
 * products, and keeps an optional Elasticsearch index in step with the database. Reads go to the
 * index when _productESHandler.IsTakeEs() is true and to the database views otherwise. Database
 * queries are scoped to _currentProfile.Company.Id. Product rows are enriched in batches: units,
 * categories and chart-of-account rows are each fetched with one query per page, and remaining
 * stock comes from the inventory logic. Writes go through CreateUpdate, which runs the
 * duplicate-code check, default account assignment, category and unit creation, the save and then
 * the index update, in that order. The inventory helpers upsert one ProductInventory row per
 * company, product and inventory type, and build running stock cards from those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Logic.Models;
using Dallanix.Data.Models;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Exceptions;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Handlers;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Extensions;
using Elastic.Apm.Api;
using System.Threading.Tasks;
using Core.Util;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Elasticsearch.Models;
using Dallanix.CurrentProfile;
using Dallanix.Data.Interfaces;
using ConfigurationManager = Core.Util.ConfigurationManager;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// Every query and write below reads _currentProfile.Company, so a company must be set on the
    /// profile before any member is called.
    /// </summary>
    public class ProductService : IProductService
    {
        /// <summary>
        /// Kept for the constructor's wiring; no method shown reads it.
        /// </summary>
        private IDataHandler<Company> _companyHandler = null;
        
        private IDataHandler<ProductCategory> _productCategoryHandler = null;
        private IDataHandler<ProductUnit> _productUnitHandler = null;
        private IDataHandler<ProductInventory> _productInventoryHandler = null;
        /// <summary>
        /// Holds one stock-on-hand row per company and product. Only the brought-forward path
        /// writes to it.
        /// </summary>
        private IDataHandler<CompanyProductStockOnHand> _stockOnHandHandler = null;

        /// <summary>
        /// The two category services create or fetch units and categories by value. CreateUpdate
        /// turns the nested objects on a product into ids through them.
        /// </summary>
        private ICategoryService<ProductUnit> _productUnitService = null;
        private ICategoryService<ProductCategory> _productCategoryService = null;

        private IDataHandler<ProductList> _productHandler = null;
        private IDataHandler<CompanyProduct> _companyProductHandler = null;
        /// <summary>
        /// Read-only view of products. All database-side lookups and searches use it rather than
        /// _productHandler.
        /// </summary>
        private ISimpleDataHandler<ProductListView> _productListViewHandler = null;
        private ICurrentProfile _currentProfile = null;
        private IDataHandler<ChartOfAccount> _chartOfAccountHandler = null;
        private IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler = null;

        private IProductInventoryLogic _productInventoryLogic = null;
        /// <summary>
        /// Gate and gateway for the search index. Every read or write that touches the index first
        /// asks IsTakeEs(), except UpdateChartOfAccount.
        /// </summary>
        private IProductESHandler<ProductESModel> _productESHandler = null;

        /// <summary>
        /// All collaborators are injected; the constructor only stores them and does no work.
        /// </summary>
        public ProductService(IDataHandler<ProductList> pHandler, 
                              ICurrentProfile currentProfile,  
                              IDataHandler<CompanyProduct> companyProductHandler,
                              IDataHandler<ProductCategory> productCategoryHandler,
                              IDataHandler<ProductUnit> productUnitHandler,
                              IDataHandler<Company> companyHandler,
                              
                              ICategoryService<ProductUnit> productUnitService,
                              ICategoryService<ProductCategory> productCategoryService,
                              ISimpleDataHandler<ProductListView> productListViewHandler,
                              IDataHandler<ProductInventory> productInventoryHandler,
                              IDataHandler<CompanyProductStockOnHand> stockOnHandHandler,
                              IDataHandler<ChartOfAccount> chartOfAccountHandler,
                              IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                              IProductInventoryLogic productInventoryLogic,
                              IProductESHandler<ProductESModel> productESHandler) 
        {
            _productHandler = pHandler;
            _currentProfile = currentProfile;
            _companyProductHandler = companyProductHandler;
            _productCategoryHandler = productCategoryHandler;
            _productUnitHandler = productUnitHandler;
            _companyHandler = companyHandler;
            
            _productUnitService = productUnitService;
            _productCategoryService = productCategoryService;

            _productListViewHandler = productListViewHandler;
            _productInventoryHandler = productInventoryHandler;
            _stockOnHandHandler = stockOnHandHandler;
            _chartOfAccountHandler = chartOfAccountHandler;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _productInventoryLogic = productInventoryLogic;
            _productESHandler  = productESHandler;
        }

        /// <summary>
        /// Returns list views for the given ids. The index is used when enabled; otherwise the
        /// database view is filtered to the current company. Ids that match nothing are left out of
        /// the result.
        /// </summary>
        public virtual IList<ProductListView> FindList(List<long> ids)
        {
            if (_productESHandler.IsTakeEs())
            {
                return _productESHandler.Find(ids).ToProductListView();
            }
            else
            {
                return _productListViewHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && ids.Contains(c.Id)).ToList();
            }      
        }

        /// <summary>
        /// The async overloads run the synchronous method on the calling thread and wrap its result
        /// in a completed task; no work is deferred.
        /// </summary>
        public virtual System.Threading.Tasks.Task<ISimpleListResult<ProductResult>> FindResultByAsync(long id)
        {
            return System.Threading.Tasks.Task.FromResult(FindResultBy(id));
        }
        public virtual System.Threading.Tasks.Task<ISimpleListResult<ProductResult>> FindResultByAsync(SimpleQuery searchQuery, long? productId)
        {
            return System.Threading.Tasks.Task.FromResult(FindResultBy(searchQuery, productId));
        }
        public virtual System.Threading.Tasks.Task<ISimpleListResult<ProductResult>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {
            return System.Threading.Tasks.Task.FromResult(FindResultBy(_searchQuery, id));
        }

        /// <summary>
        /// Builds a one-row query, sorted by id descending, and hands it to the list overload.
        /// Passing the id through also turns on the detailed inventory figures there.
        /// </summary>
        public virtual ISimpleListResult<ProductResult> FindResultBy(long id)
        {
            var searchQuery = new SimpleQuery
            {
                CurrentPage = 1,
                PageSize = 1,
                SortBy = new List<SortOptions> { new SortOptions { name = "id", sortOrder = OrderBy.Desc } }
            };

            // With id zero no filter is added, so the page holds the product with the highest id.
            // The id is still passed on as a one-item list containing 0, so the detailed figures
            // are computed for that row too.
            if (id != default(long))
            {
                searchQuery.Filter = new List<FilterOptions> { new FilterOptions
                {
                    ColumnName = "Id",
                    ColumnValue = id.ToString(),
                    ColumnPredicateOperator = PredicateOperator.Equal
                } };
            }

            return FindResultBy(searchQuery, id);
        }
        
        /// <summary>
        /// A null productId gives a null id list, which skips the per-product inventory details.
        /// Any value, zero included, turns them on.
        /// </summary>
        public ISimpleListResult<ProductResult> FindResultBy(SimpleQuery searchQuery, long? productId)
        {
            List<long> productIds = null;

            if (productId.HasValue)
            {
                productIds = new List<long>() { productId.Value };
            }

            return FindResultBy(searchQuery, productIds);
        }

        /// <summary>
        /// Loads one page from the database view, then joins units, categories and accounts fetched
        /// in one batch each. Stock products also get their remaining quantity. When id holds any
        /// element, every stock row on the page gets cost, price, stock value and brought-forward
        /// details. The elements of id are only counted; the query decides which rows come back.
        /// </summary>
        public virtual ISimpleListResult<ProductResult> FindResultBy(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {
            var model = new Dallanix.Data.Models.SimpleModel.SimpleList<ProductResult>();

            var productListview = FindBy(_searchQuery);

            // The three lookups collect the ids from the whole page first. That costs three
            // queries per page rather than three per product.
            var productUnit = FindUnit(productListview.List);
            var productCategory = FindCategory(productListview.List);
            var chartOfAccount = FindChartOfAccount(productListview.List);

            var data = productListview.List.ToGridRecord(productCategory, productUnit, chartOfAccount, _currentProfile);

            model.CurrentPage = productListview.CurrentPage;
            model.Total = productListview.Total;
            model.List = data;



            // Remaining stock is asked for once, for all stock products on the page together.
            // Service and other types are skipped and keep a null RemainingStock.
            var mainPackList = model.List.Where(p => p.Type == ProductTypes.Stock).Select(p => p.Id).ToArray();

            var reMaininginStock = _productInventoryLogic.GetRemainingStock(mainPackList);

            model.List.ToList().ForEach(c =>
            {
                if (c.Type == ProductTypes.Stock)
                {
                    // A stock product with no inventory rows gets no match here, so RemainingStock
                    // stays null rather than zero.
                    c.RemainingStock = reMaininginStock.Find(r => r.ProductId == c.Id)?.Remaining;

                    if (id != null && id.Count() > 0)
                    {
                        // Only the out value tValue is used; it becomes TotalValueInHand. The
                        // second out value is discarded.
                        _productInventoryLogic.CalculateInventoryCOGS(c.Id, InventoryCostType.Unit, out var tValue, out _);

                        c.AverageBuyPrice = _productInventoryLogic.GetAverageUnitCost(c.Id);
                        c.AverageSellPrice = _productInventoryLogic.GetAverageSalePrice(c.Id);
                        c.TotalValueInHand = tValue;

                        // Only the first brought-forward stock-card entry is copied onto the row.
                        // Products without one keep their Inventory* fields unset.
                        var bbf = _productInventoryLogic.GetStockCard(c.Id, InventoryType.BroughtForward).List.FirstOrDefault();
                        if (bbf != null)
                        {
                            c.InventoryPublishedOn = bbf.Date;
                            c.InventoryQuantity = bbf.Quantity;
                            c.InventoryTotal = bbf.Total;
                            c.InventoryPrice = bbf.UnitPrice;
                            c.InventoryRemark = bbf.Remarks;
                        }
                    }
                }
            });

            return new SimpleListResult<ProductResult>
            {
                CurrentPage = model.CurrentPage,
                Total = model.Total,
                List = model.List,
            };
        }

        /// <summary>
        /// The base query is limited to the current company before the caller's filters, sorting
        /// and paging are applied. So a filter in _searchQuery can narrow the result but can never
        /// reach another company's products.
        /// </summary>
        public virtual Dallanix.Data.Models.SimpleModel.SimpleList<ProductListView> FindBy(SimpleQuery _searchQuery)
        {
            var _queryProductUnit = _productListViewHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id);
            return _productListViewHandler.GetList(_queryProductUnit, _searchQuery, _searchQuery.CurrentPage, _searchQuery.PageSize);
        }

        /// <summary>
        /// Returns the company's shipping-fee service product, creating it on first use. An
        /// existing one counts only if it is linked to this company, not deleted, and both its code
        /// and its name match DocumentConstants.ShippingFee. The name is lower-cased with spaces
        /// removed, so "Shipping Fee" matches when that constant holds the compressed form.
        /// </summary>
        public ProductList CreateShippingFee()
        {
            var productIds = _companyProductHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).Select(s => s.ProductId).ToList();
            var exsiting = _productHandler.Find(c =>
                c.ProductCode == DocumentConstants.ShippingFee &&
                c.Name.ToLower().Trim()
                    .Replace(" ", string.Empty) == DocumentConstants.ShippingFee &&
                c.IsDelete == false &&
                productIds.Contains(c.Id));

            // The sell and buy account ids are read from the company's system account map before
            // the early return, so they are looked up even when the product already exists. A
            // missing mapping yields 0 from FirstOrDefault.
            var systemCodes = new List<int> { (int)SystemCode.CostOfSale, (int)SystemCode.CostOfSalesCogs };
            
            var systemChartOfAccounts = _systemChartOfAccountHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id && systemCodes.Contains(c.SystemCode))
                .ToList();
            
            var sellCoaId =  systemChartOfAccounts .Where(c => c.SystemCode == (int)SystemCode.CostOfSale) .Select(s => s.ChartOfAccountId).FirstOrDefault();
            var buyCoaId =  systemChartOfAccounts .Where(c => c.SystemCode == (int)SystemCode.CostOfSalesCogs) .Select(s => s.ChartOfAccountId).FirstOrDefault();
            
            if (exsiting != null) return exsiting;

            exsiting = new ProductList
            {
                Type = ProductTypes.Service,
                ProductCode = DocumentConstants.ShippingFee,
                Name = "Shipping Fee",
                CreatedOn = DateTime.Now,
                ModifiedOn = DateTime.Now,
                IsVat = false,
                VatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString()),
                SellChartOfAccountId = sellCoaId,
                BuyChartOfAccountId = buyCoaId
            };

            // Creating through CreateUpdate applies the duplicate-code check, the company link and
            // the index update like any other new product.
            return CreateUpdate(CreateUpdateMode.Add, exsiting);
        }

        public Task<ISimpleListResult<ProductResult>> SearchAsync(string query, SimpleQuery option = null)
        {
            return Task.FromResult(Search(query, option));
        }
        /// <summary>
        /// Text search over the current company's products. CurrentPage in the result defaults to 1
        /// when no option is given. IsDB tells the caller which backend answered.
        /// </summary>
        public virtual ISimpleListResult<ProductResult> Search(string query, SimpleQuery option)
        {
            var result = new SimpleListResult<ProductResult>
            {
                CurrentPage = option?.CurrentPage ?? 1
            };

            if (_productESHandler.IsTakeEs())
            {
                // SortESModel renames sort fields in place, so the caller's option object is
                // changed as well.
                option = SortESModel(option);
                // The index path asks for up to 250 hits; the option's page and page size are not
                // passed to SearchProduct. The total comes from a separate Count call that does
                // get the option.
                result.List = _productESHandler.SearchProduct(query, 250).ToProductResult(_currentProfile);
                result.Total = (int)_productESHandler.Count(query, option);
                result.IsDB = false;
            }
            else
            {
                // An empty or null query matches every product of the company. Otherwise the match
                // is a case-insensitive substring of name, barcode or product code. For example,
                // "ab" matches a product named "Cable" and one whose code is "AB-1".
                var _query = _productListViewHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && 
                                        (string.IsNullOrEmpty(query) || 
                                        (c.Name.ToLower().Contains(query.ToLower())) 
                                        || (c.BarCode != null && !string.IsNullOrEmpty(c.BarCode) && c.BarCode.ToLower().Contains(query.ToLower())) 
                                        || (c.ProductCode != null && !string.IsNullOrEmpty(c.ProductCode) && c.ProductCode.ToLower().Contains(query.ToLower()))));

                // Page 1 and a page size of 20 are the defaults when no option is given.
                var productListview = _productListViewHandler.GetList(_query, option, option?.CurrentPage ?? 1, option?.PageSize ?? 20);

                var productUnit = FindUnit(productListview.List);
                var productCategory = FindCategory(productListview.List);
                var chartOfAccount = FindChartOfAccount(productListview.List);

                var productResult = productListview.List.ToGridRecord(productCategory, productUnit, chartOfAccount, _currentProfile).ToList();

                // Mirrors the enrichment in FindResultBy. Remaining stock is looked up once for
                // all stock rows, and no per-product cost details are added on this path.
                var mainPackList = productResult.Where(p => p.Type == ProductTypes.Stock).Select(p => p.Id).ToArray();

                var reMaininginStock = _productInventoryLogic.GetRemainingStock(mainPackList);

                productResult.ToList().ForEach(c =>
                {
                    if (c.Type == ProductTypes.Stock)
                    {
                        c.RemainingStock = reMaininginStock.Find(r => r.ProductId == c.Id)?.Remaining;
                    }
                });

                result.List = productResult;
                result.Total = productListview.Total;
                result.IsDB = true;
            }
           
            return result;
        }

        /// <summary>
        /// The task is already completed when returned; the save happens synchronously inside.
        /// </summary>
        public Task<ProductList> CreateUpdateAsync(CreateUpdateMode mode, ProductList product, decimal? stockOnHand = default)
        {
            return Task.FromResult(CreateUpdate(mode, product, stockOnHand));
        }
        /// <summary>
        /// The order matters: the duplicate check runs before anything is written. Default
        /// accounts, category and unit ids are settled before the save. Navigation properties are
        /// reloaded after the save, so the returned product carries full category and unit objects.
        /// The index is touched only when the save reported affected rows. stockOnHand is used only
        /// for the index document.
        /// </summary>
        public ProductList CreateUpdate(CreateUpdateMode mode, ProductList product, decimal? stockOnHand = default)
        {
            CheckDataDuplicate(mode, product);

            // Only advance companies need accounts on every product. A missing sell account falls
            // back to the company's mapped revenue account: the services one for Service products
            // and the general one for all other types.
            if (_currentProfile.Company.IsAdvance)
            {
                if (product.SellChartOfAccountId == null || product.SellChartOfAccountId == 0)
                {
                    var coaSystemCode = 0;
                    if (product.Type == ProductTypes.Service)
                    {
                        coaSystemCode = (int)SystemCode.SalesServicesRevenue;
                    }
                    else
                    {
                        coaSystemCode = (int)SystemCode.SalesRevenue;
                    }

                    var sellCoa = _systemChartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id &&
                                                                         c.SystemCode == coaSystemCode);

                    if (sellCoa != null)
                    {
                        product.SellChartOfAccountId = sellCoa.ChartOfAccountId;
                    }
                    else
                    {
                        // The product is not saved when the company has no mapping for the needed
                        // system code. The exception message is the lookup key for the error.
                        throw new Exception("ERROR.SellChartOfAccountId");
                    }
                }

                if (product.BuyChartOfAccountId == null || product.BuyChartOfAccountId == 0)
                {
                    // Service products may stay without a buy account. Every other type falls back
                    // to the cost-of-sales mapping, or throws.
                    if (product.Type != ProductTypes.Service)
                    {
                        var buyCoa = _systemChartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id &&
                                                                            c.SystemCode == (int)SystemCode.CostOfSalesCogs);

                        if (buyCoa != null)
                        {
                            product.BuyChartOfAccountId = buyCoa.ChartOfAccountId;
                        }
                        else
                        {
                            throw new Exception("ERROR.BuyChartOfAccountId");
                        }
                    }
                }
            }
            
            if (product.ProductCategory != null)
            {
                // The nested category object is turned into an id through the category service.
                // The object is then cleared, so only CategoryId goes into the save.
                var category = _productCategoryService.Create(product.ProductCategory);
                product.CategoryId = category.Id;
                product.ProductCategory = null;
            }

            // A unit is created only when both unit objects are set, and it is created from the
            // main one alone. Both ids then point to that one unit, and both objects are cleared
            // before the save.
            if (product.ProductMainUnit != null && product.ProductSubUnit != null)
            {
                var _unit = _productUnitService.Create(product.ProductMainUnit);
                product.MainUnitId = product.SubUnitId = _unit.Id;
                product.ProductSubUnit = product.ProductMainUnit = null;
            }

            if (mode == CreateUpdateMode.Add)
            {
                product.IsDelete = false;
                product.CreatedOn = DateTime.Now;
                // New products always start with a main-to-sub ratio of 1 to 1 and a single link
                // to the current company.
                product.MainUnitAmount = product.SubUnitAmount = 1;
                product.CompanyProduct = new List<CompanyProduct>();
                product.CompanyProduct.Add(new CompanyProduct
                {
                    ProductId = product.Id,
                    CompanyId = _currentProfile.Company.Id
                });
            }

            product.ModifiedOn = DateTime.Now;
            var rowAffected = _productHandler.Save(mode, product);
            
            if (product.CategoryId != null)
            {
                // Category and unit objects are fetched back after the save, so callers and the
                // index mapping see names and not just ids.
                product.ProductCategory = _productCategoryService.GetCategory(product.CategoryId.Value);
            }

            if (product.MainUnitId != null && product.SubUnitId != null)
            {
                product.ProductMainUnit = product.ProductSubUnit = _productUnitService.GetCategory(product.MainUnitId.Value);
            }

            
            if (rowAffected > 0 && _productESHandler.IsTakeEs())
            {
                // On an update of a stock product with a given stockOnHand, the current remaining
                // quantity is added to it. For example, 5 passed in plus 20 remaining writes 25 to
                // the index. On Add the value goes through unchanged, and null stays null.
                if(mode == CreateUpdateMode.Update && stockOnHand != null && product.Type == ProductTypes.Stock)
                {
                    var reMaininginStock = _productInventoryLogic.GetRemainingStock(new long[] { product.Id });
                    var remainList = reMaininginStock.FirstOrDefault();
                    
                    if(remainList != null)
                    {
                       var newRemaining = remainList.Remaining;
                       stockOnHand += newRemaining;                            
                    }
                }

                var productEs = ToProductESModel(product, stockOnHand);
                switch (mode)
                {
                    case CreateUpdateMode.Add:
                        _productESHandler.Add(productEs);
                        break;
                    case CreateUpdateMode.Update:
                        _productESHandler.Update(productEs);
                        break;
                    // AddOrUpdate saves to the database only; the index is left as it was.
                    case CreateUpdateMode.AddOrUpdate:
                        break;
                    default:
                        break;
                }
            }
            return product;
        }

        /// <summary>
        /// Rejects a product code that another product already uses. Codes are compared after
        /// trimming, and the lookup goes through the index or the database view like
        /// FindProductCode. On Add any match throws. On Update only a match with a different id
        /// throws, so saving a product under its own code passes. AddOrUpdate and blank codes are
        /// not checked.
        /// </summary>
        protected virtual void CheckDataDuplicate(CreateUpdateMode mode, ProductList product)
        {
            if (!string.IsNullOrWhiteSpace(product.ProductCode))
            {
                var productCode = product.ProductCode.Trim();
                var exsiting = FindProductCode(productCode);
                if (exsiting != null && mode == CreateUpdateMode.Add)
                {
                    throw new FlowAdvanceException(ExceptionCode.ProductCodeDuplicate, MessageTypes.Error, "This product code/SKU has already been used.", false);
                }

                if (exsiting != null && mode == CreateUpdateMode.Update && exsiting.Id != product.Id)
                {
                    throw new FlowAdvanceException(ExceptionCode.ProductCodeDuplicate, MessageTypes.Error, "This product code/SKU has already been used.", false);
                }
            }
        }


        /// <summary>
        /// Resolves free-typed document lines to products. Lines with no id are matched to an
        /// existing product by name or get a new product. Lines with an id are refreshed from the
        /// database in Add and AddOrUpdate modes. The whole call is timed in an APM span. Only
        /// lines that carry some content are returned.
        /// </summary>
        public IList<ProductItem> InlineCreateUpdate(CreateUpdateMode mode, List<ProductItem> items, bool isVatInclusive, bool isRefFromBlRule)
        {
            var span = ApmHelper.GetSpan($"ProductService:InlineCreateUpdate:{mode}");

            ProductList newProduct = null;

            // Items are visited in name order, so lines with the same name follow each other.
            // newProduct remembers only the last product created, so a repeated name reuses it
            // instead of creating a second product.
            items.OrderBy(i => i.Name).ToList().ForEach(item =>
            {

                if (item.Id == default(long) || item.Id == null)
                {

                    if (!string.IsNullOrWhiteSpace(item.Name))
                    {
                        // This name comparison trims but is case-sensitive, unlike the database
                        // lookup below, which ignores case.
                        if (newProduct != null && newProduct.Name.Trim() == item.Name.Trim())
                        {
                            item.Id = newProduct.Id;
                            item.UnitAmount = 1;
                            item.SellChartOfAccountId = newProduct.SellChartOfAccountId ?? 0;
                            item.OriginalPrice = newProduct.UnitPrice ?? 0;
                            item.OriginalPriceWithVat = newProduct.UnitPriceWithVat ?? 0;
                            item.Type = newProduct.Type;
                        }
                        else
                        {
                            ProductListView exsiting = null;
                            if (_productESHandler.IsTakeEs())
                            {

                                // The index finds a candidate by name. It is then re-read from the
                                // database view limited to the current company. A hit that is not
                                // in that view therefore counts as no match, and a new product is
                                // created.
                                exsiting = _productESHandler.Find(item.Name).ToProductListView();

                                if (exsiting != null)
                                {
                                    exsiting = _productListViewHandler.Find(p => p.CompanyId == _currentProfile.Company.Id && p.Id == exsiting.Id);
                                }
                            }
                            else
                            {
                                // Without the index, the match is an exact name comparison that
                                // ignores case and surrounding spaces.
                                exsiting = _productListViewHandler.Find(p => p.CompanyId == _currentProfile.Company.Id && p.Name.ToLower().Trim() == item.Name.ToLower().Trim());

                            }

                            if (exsiting == null)
                            {
                                // The line price is split into a net price and a price with VAT.
                                // Only the sign of item.VatRate matters here; the factor is the
                                // fixed 1.07. Exclusive input 100 gives 100 and 107. Inclusive
                                // input 107 first gives 100, and the swap below makes the stored
                                // unit price 100 and the price with VAT 107. A zero or negative
                                // rate keeps both prices equal.
                                var pricePerUnit = Convert.ToDecimal(item.PricePerUnit);

                                decimal? sellingPriceWithVat = null;
                                if (item.VatRate > 0 && !isVatInclusive)
                                    sellingPriceWithVat = pricePerUnit * 1.07m;
                                else if (item.VatRate > 0 && isVatInclusive)
                                    sellingPriceWithVat = pricePerUnit / 1.07m;
                                else if (item.VatRate <= 0)
                                {
                                    sellingPriceWithVat = pricePerUnit;
                                }


                                if (isVatInclusive)
                                {
                                    var temp = pricePerUnit;

                                    pricePerUnit = sellingPriceWithVat ?? 0;
                                    sellingPriceWithVat = temp;
                                }

                                var model = new ProductList
                                {
                                    Type = item.Type == ProductTypes.None ? ProductTypes.Service : item.Type,
                                    ProductCode = item.ProductCode,
                                    Name = item.Name,
                                    Description = item.Description,
                                    UnitPrice = pricePerUnit,
                                    BarCode = item.BarCode,
                                    IsVat = item.IsVat,
                                    VatRate = item.VatRate,
                                    UnitPriceWithVat = sellingPriceWithVat,
                                };

                                // Accounts are chosen from the company's non-folder, non-deleted
                                // accounts by system code. Services get only a sell account.
                                // Noninventory and Pack get a sell and a buy account, with 0 when
                                // none is found. Stock products cannot be created this way and the
                                // whole call throws.
                                switch (model.Type)
                                {
                                    case ProductTypes.Service:
                                        var serviceCoa = _chartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsFolder == false && c.IsDelete == false && c.SystemChartOfAccount.SystemCode == (int)SystemCode.SalesServicesRevenue, c => c.SystemChartOfAccount);
                                        model.SellChartOfAccountId = serviceCoa?.Id;
                                        break;
                                    case ProductTypes.Noninventory:
                                    case ProductTypes.Pack:
                                        var buySellCoa = new List<int> { (int)SystemCode.SalesRevenue, (int)SystemCode.CostOfSalesCogs };
                                        var coasResult = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsFolder == false && c.IsDelete == false && buySellCoa.Contains(c.SystemChartOfAccount.SystemCode), c => c.SystemChartOfAccount).ToList();
                                        model.SellChartOfAccountId = coasResult.Where(c => c.SystemChartOfAccount.SystemCode == (int)SystemCode.SalesRevenue).Select(s => s.Id).FirstOrDefault();
                                        model.BuyChartOfAccountId = coasResult.Where(c => c.SystemChartOfAccount.SystemCode == (int)SystemCode.CostOfSalesCogs).Select(s => s.Id).FirstOrDefault();
                                        break;
                                    case ProductTypes.Stock:
                                        throw new Exception("Create inline product stock not support");
                                }

                                ProductUnit _mainUnit = null;
                                // A unit name creates a new, non-shared unit. CreateUpdate turns
                                // it into the main and sub unit ids.
                                if (!string.IsNullOrWhiteSpace(item.UnitName))
                                {
                                    _mainUnit = new ProductUnit();
                                    _mainUnit.Name = item.UnitName.Trim();
                                    _mainUnit.IsShare = false;
                                    _mainUnit.IsDelete = false;
                                    model.ProductMainUnit = model.ProductSubUnit = _mainUnit;
                                }


                                var result = CreateUpdate(CreateUpdateMode.Add, model);
                                // The unit references are dropped after the save so that the
                                // product object held in newProduct no longer points at them.
                                model.ProductMainUnit = model.ProductSubUnit = _mainUnit = null;

                                item.Id = result.Id;
                                item.UnitAmount = 1;
                                item.SellChartOfAccountId = result.SellChartOfAccountId ?? 0;
                                // The line keeps the prices worked out above, not values read back
                                // from the saved product.
                                item.OriginalPrice = pricePerUnit;
                                item.OriginalPriceWithVat = sellingPriceWithVat ?? 0;
                                item.Type = result.Type;
                                newProduct = result;
                            }
                            else
                            {
                                // An existing product overwrites the line's id, codes, type, unit
                                // and accounts through _mapData. Prices on the line are left as
                                // entered.
                                _mapData(ref item, exsiting);
                            }
                        }


                    }
                }
                else
                {
                    // Lines that already have an id are refreshed only in Add or AddOrUpdate mode,
                    // and not when they come from a business-rule reference. An id that is not
                    // among the company's products leaves the line unchanged.
                    if (mode == CreateUpdateMode.AddOrUpdate || mode == CreateUpdateMode.Add)
                    {
                        if (!isRefFromBlRule)
                        {
                            var exsiting = _productListViewHandler.Find(p => p.Id == item.Id && p.CompanyId == _currentProfile.Company.Id);
                            if (exsiting != null)
                            {
                                _mapData(ref item, exsiting);
                            }
                        }
                    }
                }
            });


            // && binds tighter than ||, so a line is kept when any one of these holds: a non-empty
            // name, a non-empty description, a quantity other than 1, or a non-zero price. Lines
            // still at their blank defaults are dropped. The returned list is a new list; items
            // itself keeps every line.
            var resultItems = items.Where((item => item.Name != string.Empty && item.Name != null
                                                                             || item.Description != string.Empty && item.Description != null
                                                                             || item.Quantity != decimal.One
                                                                             || item.PricePerUnit != decimal.Zero)).ToList();


            ApmHelper.StopSpan(span);

            return resultItems;
        }

        /// <summary>
        /// Fills in account ids on document lines in three steps. First, typed account codes are
        /// turned into ids. Next, lines still lacking a sell account take it from their stored
        /// product, or else fall back to the services revenue account and become Service lines.
        /// Last, non-service lines lacking a buy account take it from their stored product. The
        /// same list is modified and returned.
        /// </summary>
        public IList<Dallanix.Data.Models.Mongo.ProductItem> ValidateProductChartOfAccountId(
            List<Dallanix.Data.Models.Mongo.ProductItem> items)
        {
            var span = ApmHelper.GetSpan($"ProductService:ValidateProductChartOfAccountId");

            var codeSells = items.Where(p => !string.IsNullOrEmpty(p.SellChartOfAccountCode)).Select(a => a.SellChartOfAccountCode).ToArray();
            var codeBuys = items.Where(p => !string.IsNullOrEmpty(p.BuyChartOfAccountCode)).Select(a => a.BuyChartOfAccountCode).ToArray();
            // Sell and buy codes are looked up together in one query. Union also removes duplicate
            // codes.
            var codes = codeSells.Union(codeBuys).ToArray();

            if (codes != null && codes.Length > 0)
            {
                var coas = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && codes.Contains(c.Code)).ToList();
                items.ForEach(item =>
                {
                    if (!string.IsNullOrEmpty(item.SellChartOfAccountCode))
                    {
                        var _chartOfAccount = coas
                            .Where(a => a.Code == item.SellChartOfAccountCode)
                            .FirstOrDefault();
                        // A code with no matching account in the company sets the id to 0, so the
                        // line is handled by the fallbacks below.
                        item.SellChartOfAccountId = _chartOfAccount?.Id ?? 0;
                    }

                    if (!string.IsNullOrEmpty(item.BuyChartOfAccountCode))
                    {
                        var _chartOfAccount = coas
                            .Where(a => a.Code == item.BuyChartOfAccountCode)
                            .FirstOrDefault();
                        item.BuyChartOfAccountId = _chartOfAccount?.Id ?? 0;
                    }
                });
            }

            // Both lists are taken before any fallback runs. A line switched to Service in the
            // sell step can therefore still be in zeroBuyItems.
            var zeroSellItems = items.Where(p => p.SellChartOfAccountId <= 0).ToList();
            var zeroBuyItems = items
                .Where(p => p.BuyChartOfAccountId <= 0 && p.Type != ProductTypes.Service)
                .ToList();

            Data.ChartOfAccount servicesRevenue = null;

            if (zeroSellItems != null && zeroSellItems.Count > 0)
            {
                // Lines with no id cannot be matched to a stored product and go straight to the
                // fallback. FindList reads from the index or the database like the public method.
                var productIds = zeroSellItems.Where(p => p.Id != null && p.Id != default(long)).Select(p => p.Id.Value).ToList();
                var products = FindList(productIds);

                if (products != null && products.Count > 0)
                {
                    products .ToList() .ForEach(pro =>
                         {
                             items.ForEach(item =>
                             {
                                 if (item.Id == pro.Id)
                                 {
                                     item.SellChartOfAccountId = pro.SellChartOfAccountId ?? 0;
                                 }
                             });
                         });
                }

                // This pass covers every line of the list, not only those in zeroSellItems, and
                // catches whatever the stored products could not fill. The revenue account is
                // looked up once and then reused.
                items.ForEach(item =>
                {
                    if (item.SellChartOfAccountId <= 0)
                    {
                        if (servicesRevenue == null)
                        {
                            servicesRevenue = _chartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsFolder == false && c.IsDelete == false && c.SystemChartOfAccount.SystemCode == (int)SystemCode.SalesServicesRevenue, c => c.SystemChartOfAccount);
                        }

                        item.SellChartOfAccountId = servicesRevenue.Id;
                        // A line that has to take the services revenue account is also retyped as
                        // Service.
                        item.Type = ProductTypes.Service;
                    }
                });
            }

            if (zeroBuyItems != null && zeroBuyItems.Count > 0)
            {
                var productIds = zeroBuyItems.Where(p => p.Id != null && p.Id != default(long)).Select(p => p.Id.Value).ToList();
                // Stored Service products are left out, since they need no buy account. Lines with
                // no match keep a buy id of zero or below.
                var products = FindList(productIds).Where(c => c.Type != (int)ProductTypes.Service).ToList();

                if (products != null && products.Count > 0)
                {
                    products
                        .ToList().ForEach(pro =>
                        {
                            items.ForEach(item =>
                            {
                                if (item.Id == pro.Id)
                                {
                                    item.BuyChartOfAccountId = pro.BuyChartOfAccountId ?? 0;
                                }
                            });
                        });
                }
            }

            ApmHelper.StopSpan(span);
            return items;
        }


        /// <summary>
        /// Synchronous wrapper that blocks on RemoveAsync and returns the deleted product's type
        /// through the out parameter.
        /// </summary>
        public bool Remove(long id, out ProductTypes type)
        {
            var result = RemoveAsync(id).GetAwaiter().GetResult();
            type = result.Item2;
            return result.Item1;
        }

        /// <summary>
        /// Soft-deletes a product of the current company. An unknown id, another company's product
        /// or an already deleted one all throw ProductIdNotFound. A stock product can be deleted
        /// only while its stock card is empty or begins with a brought-forward entry. The index
        /// entry is removed only after the database save reports affected rows.
        /// </summary>
        public async System.Threading.Tasks.Task<Tuple<bool, ProductTypes>> RemoveAsync(long id)
        {
            var exsiting = _productHandler.Find(c => c.Id == id && c.CompanyProduct.Any(cc => cc.CompanyId == _currentProfile.Company.Id) && c.IsDelete == false, c => c.CompanyProduct);

            if (exsiting == null)
            {
                throw new FlowAdvanceException(ExceptionCode.ProductIdNotFound, MessageTypes.Error, ExceptionCode.ProductIdNotFound.ToString());
            }

            if (exsiting.Type == ProductTypes.Stock)
            {
                var inventory = _productInventoryLogic.GetStockCard(id).List.ToList();

                if(inventory != null && inventory.Count > 0)
                {
                    var first = inventory.FirstOrDefault();

                    // Only the first stock-card entry is checked. If that first entry is not a
                    // brought-forward one, the product counts as having transactions and cannot be
                    // deleted.
                    if (first.InventoryType != InventoryType.BroughtForward)
                    {
                        throw new FlowAdvanceException(ExceptionCode.ProductUndeleteable, MessageTypes.Error, "This product already has transactions, it cannot be deleted.", false);
                    }
                }
            }

            // The row is kept and flagged as deleted; the save is an Update, not a delete.
            exsiting.IsDelete = true;
            exsiting.ModifiedOn = DateTime.Now;
            var type = exsiting.Type;
            var rowAffected = _productHandler.Save(CreateUpdateMode.Update, exsiting);

            if (rowAffected > 0 && _productESHandler.IsTakeEs())
            {
                await _productESHandler.DeleteAsync(id);
            }

            return new Tuple<bool, ProductTypes>(rowAffected > 0, type);
        }


        /// <summary>
        /// Builds stock cards with a running balance for each product, from the company's
        /// non-deleted inventory rows. Rows are ordered by published date, then document creation
        /// time, then id, and that order sets the balance. An empty source gives an empty list.
        /// </summary>
        public IList<StockCard> GetStockCard(List<long> productIds)
        {
            var companyId = _currentProfile.Company.Id;
            var source = _productInventoryHandler.FindList(c => (c.CompanyId == companyId && productIds.Contains(c.ProductId) && c.IsDelete == false),
                                                           c => c.ProductList,
                                                           c => c.ProductList.ProductMainUnit,
                                                           c => c.ProductList.ProductSubUnit)
                                                 .OrderBy(o => o.PublishedOn)
                                                 .ThenBy(o => o.DocumentCreatedOn)
                                                 .ThenBy(o => o.Id).ToList();

            var items = new List<StockCard>();

            if (source.Count() == 0) return items;

            // Holds the last row of each product in that order. Only that row may be marked
            // deletable.
            var last = source.GroupBy(s => s.ProductId).ToDictionary(g => g.Key, g => g.Last());
            decimal remaining = decimal.Zero;

            foreach (var evt in source)
            {
                string unitName = String.Empty;
                // The balance carries on from the previous card of the same product, so cards of
                // different products can be interleaved. For example, brought forward 10 and then
                // sell-out 3 give balances of 10 and 7.
                remaining = items.LastOrDefault(i => i.ProductId == evt.ProductId)?.Remaining ?? decimal.Zero;

                // Inbound types add and take the main unit's name. Outbound types subtract and
                // take the sub unit's name. Any other type, AdjustmentOut for example, keeps the
                // previous balance and gets an empty unit name.
                switch (evt.Type)
                {
                    case InventoryType.BroughtForward:
                    case InventoryType.AdjustmentIn:
                    case InventoryType.BuyIn:
                    case InventoryType.ExportReturn:
                        remaining = remaining + evt.Quantity;
                        unitName = evt.ProductList.ProductMainUnit != null ? evt.ProductList.ProductMainUnit.Name : string.Empty;
                        break;

                    case InventoryType.SellOut:
                    case InventoryType.PurchaseReturned:
                        remaining = remaining - evt.Quantity;
                        unitName = evt.ProductList.ProductSubUnit != null ? evt.ProductList.ProductSubUnit.Name : string.Empty;
                        break;
                }

                items.Add(new StockCard
                {
                    ProductId = evt.ProductId,
                    InventoryId = evt.Id,
                    InventoryType = evt.Type,
                    DocumentId = evt.DocumentId,
                    DocumentType = evt.DocumentType,
                    DocumentSerial = evt.DocumentSerial,
                    Date = evt.PublishedOn,
                    Quantity = evt.Quantity,
                    UnitPrice = evt.UnitPrice,
                    UnitName = unitName,
                    Total = evt.Quantity * evt.UnitPrice,
                    Remaining = remaining,
                    AllowDelete = evt.Equals(last[evt.ProductId]) && (evt.Type == InventoryType.AdjustmentIn || evt.Type == InventoryType.ExportReturn || evt.Type == InventoryType.PurchaseReturned)
                });
            }

            return items;
        }

        /// <summary>
        /// Upserts the brought-forward inventory row and sets the stock-on-hand quantity to the
        /// same number, replacing any earlier value rather than adding to it. Always returns true;
        /// failures surface only as exceptions from the handlers.
        /// </summary>
        public bool AddInventoryBroughtFoward(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity)
        {
            _createUpdateProductInventory(CreateUpdateMode.Add, productId, publihsedOn, unitPrice, quantity, InventoryType.BroughtForward);
            _createUpdateStockOnHand(CreateUpdateMode.Add, productId, quantity);

            return true;
        }

        /// <summary>
        /// Writes only the inventory row; stock on hand is left unchanged. As with every type, at
        /// most one adjustment-in row exists per product, so a second call overwrites the first
        /// one's date, price and quantity.
        /// </summary>
        public bool AddInventoryAdjustIn(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity)
        {
            _createUpdateProductInventory(CreateUpdateMode.Add, productId, publihsedOn, unitPrice, quantity, InventoryType.AdjustmentIn);

            return true;
        }

        public bool AddInventoryAdjustOut(long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity)
        {
            _createUpdateProductInventory(CreateUpdateMode.Add, productId, publihsedOn, unitPrice, quantity, InventoryType.AdjustmentOut);

            return true;
        }

        #region "Private Method"

        /// <summary>
        /// Upserts the single non-deleted inventory row for the company, product and type. The
        /// incoming mode is ignored and replaced by whether a row was found. Dates are cut to
        /// midnight, and Quantity, Amount and Count all get the same quantity.
        /// </summary>
        private ProductInventory _createUpdateProductInventory(CreateUpdateMode mode, long productId, DateTime publihsedOn, decimal unitPrice, decimal quantity, InventoryType inventoryType)
        {
            ProductInventory inventory = null;
            var companyId = _currentProfile.Company.Id;
            inventory = _productInventoryHandler.Find(c => c.CompanyId == companyId && c.ProductId == productId && c.Type == inventoryType && c.IsDelete == false);

            if (inventory == null)
            {
                mode = CreateUpdateMode.Add;
                inventory = new ProductInventory();
            }
            else
            {
                mode = CreateUpdateMode.Update;
            }
            inventory.CompanyId = _currentProfile.Company.Id;
            inventory.Type = inventoryType;
            inventory.PublishedOn = publihsedOn.Date;
            inventory.DocumentCreatedOn = publihsedOn.Date;
            inventory.ProductId = productId;
            inventory.UnitPrice = unitPrice;
            inventory.Quantity = quantity;
            inventory.Amount = quantity;
            inventory.Count = quantity;

            _productInventoryHandler.Save(mode, inventory);

            return inventory;
        }

        /// <summary>
        /// Upserts the one stock-on-hand row per product and company, setting its quantity
        /// outright. The incoming mode is replaced by whether a row exists.
        /// </summary>
        private CompanyProductStockOnHand _createUpdateStockOnHand(CreateUpdateMode mode, long productId, decimal quantity)
        {
            CompanyProductStockOnHand _stockOnHand = null;
            _stockOnHand = _stockOnHandHandler.Find(c => c.ProductId == productId && c.CompanyId == _currentProfile.Company.Id);

            if (_stockOnHand == null)
            {
                mode = CreateUpdateMode.Add;
                _stockOnHand = new CompanyProductStockOnHand();
            }
            else
            {
                mode = CreateUpdateMode.Update;
            }

            _stockOnHand.CompanyId = _currentProfile.Company.Id;
            _stockOnHand.ProductId = productId;
            _stockOnHand.Quantity = quantity;

            _stockOnHandHandler.Save(mode, _stockOnHand);

            return _stockOnHand;
        }

        /// <summary>
        /// Copies the stored product's identity, type, unit and accounts onto a document line.
        /// UnitId comes from the sub unit, or 0 without one; int.Parse throws for an id outside the
        /// int range. A missing buy account keeps the line's own value, while a missing sell
        /// account sets 0.
        /// </summary>
        private void _mapData(ref ProductItem item, ProductListView product)
        {
            item.Id = product.Id;
            item.BarCode = product.BarCode;
            item.ProductCode = product.ProductCode;
            item.Type = (ProductTypes)product.Type;
            item.AllowOverSold = product.AllowOverSold;
            item.UnitId = product.SubUnitId.HasValue ? int.Parse(product.SubUnitId.Value.ToString()) : 0;
            item.UnitAmount = 1;
            item.BuyChartOfAccountId = product.BuyChartOfAccountId.HasValue ? product.BuyChartOfAccountId.Value : item.BuyChartOfAccountId;
            item.SellChartOfAccountId = product.SellChartOfAccountId.HasValue ? product.SellChartOfAccountId.Value : 0;
        }
        /// <summary>
        /// Wraps the product in a one-item list so the batch lookup helpers can be reused. It then
        /// picks the sell and buy accounts by id from the accounts found, and either can be null.
        /// </summary>
        private ProductESModel ToProductESModel(ProductList product, decimal? stockOnHand)
        {
            var productCompanies = new List<ProductList>() { product };
            var _productUnit = FindUnit(productCompanies).FirstOrDefault();
            var _productCategory = FindCategory(productCompanies).FirstOrDefault();
            var chartOfAccounts = FindChartOfAccount(productCompanies);
            var coaSells = chartOfAccounts.Where(w => w.Id == product.SellChartOfAccountId).FirstOrDefault();
            var coaBys = chartOfAccounts.Where(w => w.Id == product.BuyChartOfAccountId).FirstOrDefault();
            return product.ToProductESModel(_productCategory, _productUnit, coaSells, coaBys, _currentProfile.Company.Id, stockOnHand);
        }

        /// <summary>
        /// Collects main and sub unit ids, removes duplicates through Union and drops zero. It
        /// returns the non-deleted units among them, so one query serves a whole page.
        /// </summary>
        private List<ProductUnit> FindUnit(IEnumerable<ProductListView> productListViews)
        {
            //Find ProductUnit
            var unitIds = productListViews.Where(u => u.MainUnitId.HasValue).Select(u => u.MainUnitId.GetValueOrDefault()).Union(productListViews.Where(u => u.SubUnitId.HasValue).Select(u => u.SubUnitId.GetValueOrDefault())).Where(c => c != default(long)).ToList();

            return _productUnitHandler.FindList(c => c.IsDelete != true && unitIds.Contains(c.Id)).ToList();
        }
        /// <summary>
        /// Same lookup as above, taking saved products instead of list views.
        /// </summary>
        private List<ProductUnit> FindUnit(IEnumerable<ProductList> productList)
        {
            var unitIds = productList.Where(u => u.MainUnitId.HasValue).Select(u => u.MainUnitId.GetValueOrDefault()).Union(productList.Where(u => u.SubUnitId.HasValue).Select(u => u.SubUnitId.GetValueOrDefault())).Where(c => c != default(long)).ToList();

            return _productUnitHandler.FindList(c => c.IsDelete != true && unitIds.Contains(c.Id)).ToList();
        }

        /// <summary>
        /// Category ids are not deduplicated; the Contains filter makes repeats harmless. Deleted
        /// categories are left out.
        /// </summary>
        private List<ProductCategory> FindCategory(IEnumerable<ProductListView> productListViews)
        {
            //Find ProductCategory
            var categoryIds = productListViews.Where(u => u.CategoryId.HasValue).Select(s => s.CategoryId.GetValueOrDefault()).ToList();
            return _productCategoryHandler.FindList(c => c.IsDelete != true && categoryIds.Contains(c.Id)).ToList();
        }
        private List<ProductCategory> FindCategory(IEnumerable<ProductList> productList)
        {
            //Find ProductCategory
            var categoryIds = productList.Where(u => u.CategoryId.HasValue).Select(s => s.CategoryId.GetValueOrDefault()).ToList();
            return _productCategoryHandler.FindList(c => c.IsDelete != true && categoryIds.Contains(c.Id)).ToList();
        }

        /// <summary>
        /// Buy and sell account ids are merged without duplicates, and the accounts are matched by
        /// id alone.
        /// </summary>
        private List<ChartOfAccount> FindChartOfAccount(IEnumerable<ProductListView> productListViews)
        {
            //Find ChartOfAccount
            var chartOfAccountIds = productListViews.Where(u => u.BuyChartOfAccountId.HasValue).Select(p => p.BuyChartOfAccountId.Value).Union(productListViews.Where(u => u.SellChartOfAccountId.HasValue).Select(p => p.SellChartOfAccountId.Value)).ToList();

            return _chartOfAccountHandler.FindList(c => chartOfAccountIds.Contains(c.Id)).ToList();
        }
        private List<ChartOfAccount> FindChartOfAccount(IEnumerable<ProductList> productList)
        {
            //Find ChartOfAccount
            var chartOfAccountIds = productList.Where(u => u.BuyChartOfAccountId.HasValue).Select(p => p.BuyChartOfAccountId.Value).Union(productList.Where(u => u.SellChartOfAccountId.HasValue).Select(p => p.SellChartOfAccountId.Value)).ToList();

            return _chartOfAccountHandler.FindList(c => chartOfAccountIds.Contains(c.Id)).ToList();
        }
        /// <summary>
        /// Used by the duplicate check. The database path needs an exact code match inside the
        /// current company.
        /// </summary>
        private ProductListView FindProductCode(string productCode)
        {
            if (_productESHandler.IsTakeEs())
            {
                return _productESHandler.FindCode(productCode).ToProductListView();
            }
            else
            {
                return _productListViewHandler.Find(c => c.ProductCode == productCode && c.CompanyId == _currentProfile.Company.Id);
            }
        }

        /// <summary>
        /// Maps the grid's sort field names onto the index's field names, changing the caller's
        /// object in place. A name containing "productcode" becomes "productcode", and one
        /// containing "unitprice" becomes "sellprice", both ignoring case. Other names are left as
        /// they are. A null query or sort list is returned unchanged.
        /// </summary>
        private SimpleQuery SortESModel(SimpleQuery searchQuery)
        {
            if (searchQuery == null || searchQuery.SortBy == null) return searchQuery;

            searchQuery.SortBy.ForEach(c =>
           {
               var sortName = c.name.ToLower();
               

               if (sortName.Contains("productcode"))
               {
                   c.name = "productcode";
                   return;
               }

               if (sortName.Contains("unitprice"))
               {
                   c.name = "sellprice";
                   return;
               }          
           });


            return searchQuery;          

        }

        #endregion


        /// <summary>
        /// Pushes an account's code and names to the index through UpdateChart. Unlike the other
        /// index writes in this class, it runs without checking IsTakeEs().
        /// </summary>
        public void UpdateChartOfAccount(ChartOfAccount chart)
        {
            var coa = new ChartOfAccountESModel 
            {
                Id                  = chart.Id,
                Code                = chart.Code,
                NameLocal           = chart.NameLocal,
                NameForeign         = chart.NameForeign,
                
            };

            _productESHandler.UpdateChart(coa);
        }
    }
}

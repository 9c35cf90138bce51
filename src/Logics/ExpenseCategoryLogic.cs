/*
 * Manages a company's expense categories and builds the list of fixed-asset categories with their
 * linked chart-of-account entries. Writes go through the category data handler. When the caching
 * toggle is on, each write then drops the company's entry in the expense-category cache service.
 * Every lookup is scoped to the current profile's company, where ownership comes from
 * CompanyExpenseCategory link rows. GetCategory is the gate that Update and Delete pass through,
 * so shared categories are never changed here. Deletion is soft: it sets IsDelete, and it is
 * refused while a live fixed asset still points at the category.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Implements the category service for ExpenseCategory. The synchronous methods hold the logic,
    /// and the Async variants wrap them.
    /// </summary>
    public class ExpenseCategoryLogic : ICategoryService<ExpenseCategory>
    {
        /// <summary>
        /// The constructor sets every dependency once. _currentProfile supplies the company id that
        /// scopes each query, each link row and each cache key.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private IDataHandler<ExpenseCategory> _categorytHandler;
        private IDataHandler<CompanyExpenseCategory> _companyExpenseCategoryHandler;
        private IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;
        private IDataHandler<ChartOfAccount> _chartOfAccountHandler;
        private IDataHandler<FixedAsset> _fixAssetHandler;
        private IRedisExpenseCategoriesService _redisExpenseCategoriesService;
        private IFeatureToggle _featureToggle;

        public ExpenseCategoryLogic(
            ICurrentProfile currentProfile,
            IDataHandler<ExpenseCategory> categorytHandler,
            IDataHandler<CompanyExpenseCategory> companyExpenseCategory,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IDataHandler<ChartOfAccount> chartOfAccountHandler,
            IDataHandler<FixedAsset> fixAssetHandler,
            IRedisExpenseCategoriesService redisExpenseCategoriesService,
            IFeatureToggle featureToggle)
        {
            _currentProfile = currentProfile;
            _categorytHandler = categorytHandler;
            _companyExpenseCategoryHandler = companyExpenseCategory;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _chartOfAccountHandler = chartOfAccountHandler;
            _fixAssetHandler = fixAssetHandler;
            _redisExpenseCategoriesService = redisExpenseCategoriesService;
            _featureToggle = featureToggle;
        }

        /// <summary>
        /// Create runs synchronously on the caller's thread before Task.FromResult wraps its value.
        /// Any exception is therefore thrown by the call itself instead of being stored in the
        /// returned task.
        /// </summary>
        public Task<ExpenseCategory> CreateAsync(Data.Interfaces.ICategory _item)
        {
            return Task.FromResult(Create(_item));
        }

        public ExpenseCategory Create(Data.Interfaces.ICategory _item)
        {
            // The item must really be an ExpenseCategory, or this cast throws
            // InvalidCastException. The flags below are forced to a company-owned, not-deleted,
            // GL-system category, whatever the caller sent.
            var _items = (ExpenseCategory)_item;
            _items.IsShare = false;
            _items.IsDelete = false;
            _items.IsGLSystem = true;
            _categorytHandler.Save(CreateUpdateMode.Add, _items);

            // The category is saved before this link row, so the link is built from the Id as read
            // after that save. This link is what lets GetCategory and FindFixedAssetCategories see
            // the category for this company.
            var _company_item = new CompanyExpenseCategory
            {
                CompanyId = _currentProfile.Company.Id,
                ExpenseCategoryId = _items.Id
            };

            _companyExpenseCategoryHandler.Save(CreateUpdateMode.Add, _company_item);

            // The cache is keyed by company id, so removing the entry forces the whole category
            // set for this company to be reloaded, not just this item.
            if (_featureToggle.IsExpenseCategoryCaching)
                _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);

            return _items;
        }

        public Task<ExpenseCategory> UpdateAsync(Data.Interfaces.ICategory _item)
        {
            return Task.FromResult(Update(_item));
        }

        public ExpenseCategory Update(Data.Interfaces.ICategory _item)
        {
            // Existence is checked through GetCategory, so an id that is deleted, shared or owned
            // by another company is reported as not found. Unlike Create, this path doesn't reset
            // IsDelete, so the caller's value is saved as given.
            if (GetCategory(_item.Id) != null)
            {
                var _items = (ExpenseCategory)_item;
                _items.IsShare = false;
                _items.IsGLSystem = true;
                int _result = _categorytHandler.Save(CreateUpdateMode.Update, _items);

                // The cache entry is dropped before the row count is checked. It is cleared even
                // when the save reports zero rows and the method then throws.
                if (_featureToggle.IsExpenseCategoryCaching)
                    _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);

                if (_result == 0) throw new Exception("Cannot update expense category.");

                return _items;
            }
            else
            {
                throw new Exception("Cannot find expense category.");
            }
        }

        public Task<bool> DeleteAsync(List<long> _item)
        {
            return Task.FromResult(Delete(_item));
        }

        /// <summary>
        /// Every id is loaded first, then all are validated, then all are saved in one call. A
        /// missing id throws from inside ForEach, and nothing is saved. Each loaded category is
        /// flagged IsDelete in memory before the fixed-asset check, so a refused deletion leaves
        /// those objects flagged but unsaved.
        /// </summary>
        public bool Delete(List<long> _item)
        {
            var items = new List<ExpenseCategory>();

            _item.ForEach(id =>
            {
                var category = GetCategory(id);

                if (category == null)
                {
                    throw new Exception("Cannot find expense category.");
                }

                category.IsDelete = true;

                items.Add(category);
            });

            // Every listed category is checked against fixed assets; an empty list checks
            // nothing. Deletion is refused with CoaAlreadyUsedInAnEntry before anything is saved.
            if (items.Any(c => validateExpensCategoryId(c.Id)))
            {
                throw new Exceptions.FlowAdvanceException(
                  Exceptions.ExceptionCode.CoaAlreadyUsedInAnEntry,
                  Data.Exceptions.MessageTypes.CoaAlreadyUsedInAnEntry,
                  "This account can't be deleted, since it has already been used in an entry.",
                  null,
                  null
                  );
            }


            // All categories are saved in one Save call. With ids [4, 7, 9], a result of 3 returns
            // true and a result of 2 returns false. A result of 0 throws after the cache is
            // cleared instead of returning false.
            int result = _categorytHandler.Save(CreateUpdateMode.Update, items.ToArray());

            if (_featureToggle.IsExpenseCategoryCaching)
                _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);

            if (result == 0) throw new Exception("Cannot update expense category.");
            return result == _item.Count;
        }

        /// <summary>
        /// Returns true when at least one non-deleted fixed asset of the current company has this
        /// category as its ExpenseCategoryId. Delete uses this to block deletion.
        /// </summary>
        public Boolean validateExpensCategoryId(Int64 catId)
        {
            var assets = _fixAssetHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ExpenseCategoryId == catId);
            return assets.Count() > 0;
        }

        /// <summary>
        /// Unlike the other Async wrappers, this one queues FindFixedAssetCategories on the thread
        /// pool with Task.Run. Its exceptions therefore surface when the task is awaited.
        /// </summary>
        public Task<List<ExpenseCatgoryCustom>> FindFixedAssetCategoriesAsync()
        {
            return Task.Run(() =>
            {
                return FindFixedAssetCategories();
            });
        }

        /// <summary>
        /// Builds the result from two sources and returns them in that order. First come categories
        /// with a SystemCode, resolved through the company's system chart-of-account mappings. Then
        /// come categories with no SystemCode but their own ChartOfAccountId, resolved directly
        /// against the accounts.
        /// </summary>
        public List<ExpenseCatgoryCustom> FindFixedAssetCategories()
        {

            // Keeps categories that are not deleted and have either a SystemCode or their own
            // ChartOfAccountId. They must also be linked to this company, or be both shared and
            // GL-system. The right side of the first OR matches only when SystemCode is null, so
            // it adds just the account-linked categories.
            var expcategories = _categorytHandler.FindList(c => !c.IsDelete && (c.SystemCode != null || (!c.SystemCode.HasValue && c.ChartOfAccountId.HasValue)) && (c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(_currentProfile.Company.Id) || (c.IsShare && c.IsGLSystem)), c => c.CompanyExpenseCategory).ToList();

            var startingSystemCode = 1001;
            // Only mappings at or above startingSystemCode are loaded. Both the category join and
            // the depreciation lookup search this list, so a system code below that value never
            // matches.
            var systemChartOfAccounts = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode >= startingSystemCode, c => c.ChartOfAccount).ToList();

            // These are the company's postable accounts: not deleted and not folders. Each
            // FirstOrDefault below filters this query per row, so a referenced account that is
            // deleted, a folder or from another company leaves its fields unset.
            var coa = _chartOfAccountHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && !c.IsFolder);


            // An inner join by SystemCode, so a system-coded category without a mapping for this
            // company is skipped. CreditId is 0 when ChartOfAccountIdCredit is null.
            var orData = expcategories.Where(x => x.SystemCode.HasValue).GroupJoin(systemChartOfAccounts, c => c.SystemCode, s => (int?)s.SystemCode, (c, cs) => new { c = c, cs = cs }).SelectMany(a => a.cs, (a, s) => new ExpenseCatgoryChartOfAccount
            {
                CategoryId = a.c.Id,
                CategoryNameLocal = a.c.Name,
                CategoryNameForeign = a.c.NameForeign,
                DebitId = s.ChartOfAccountId,
                DebitCategory = s.ChartOfAccount.Category,
                DebitCode = s.ChartOfAccount.Code,
                DebitNameLocal = s.ChartOfAccount.NameLocal,
                DebitNameForeign = s.ChartOfAccount.NameForeign,
                SystemCode = s.SystemCode,
                TaxLife = s.ChartOfAccount.Code.GetTaxLife(s.SystemCode),
                CreditId = s.ChartOfAccountIdCredit.GetValueOrDefault(),
                IsShare = a.c.IsShare
            }).ToList().Where(c => FixedAssetExtensions.IsFixedAssetCOACode(c.DebitCode)).Select(s =>
            {
                // Only rows whose debit account code passes IsFixedAssetCOACode reach this point.
                // For system-coded rows, TaxLife comes from GetTaxLife on the debit code and
                // system code, and DepreciableAsset is always true.
                var custom = new ExpenseCatgoryCustom()
                {
                    CategoryId = s.CategoryId,
                    CategoryNameLocal = s.CategoryNameLocal,
                    CategoryNameForeign = s.CategoryNameForeign,
                    Id = s.Id,
                    TaxLife = s.TaxLife,
                    IsShare = s.IsShare,
                    DepreciableAsset = true
                };

                if (s.SystemCode.HasValue)
                {
                    var chartOfAccount = coa.FirstOrDefault(c => c.Id == s.DebitId);
                    if (chartOfAccount != null)
                    {
                        custom.ChartOfAccountId = chartOfAccount.Id;
                        custom.ChartOfAccountCategory = chartOfAccount.Category;
                        custom.ChartOfAccountCode = chartOfAccount.Code;
                        custom.ChartOfAccountNameLocal = chartOfAccount.NameLocal;
                        custom.ChartOfAccountNameForeign = chartOfAccount.NameForeign;
                    }

                    // The asset's system code is cast to ChartOfAccountId and mapped by
                    // GetDepreciationSystemCode to another system code. The mapping found for that
                    // code supplies the depreciation account through ChartOfAccountId and the
                    // accumulated depreciation account through ChartOfAccountIdCredit. If that
                    // mapping isn't in systemChartOfAccounts, both groups of fields stay unset.
                    var depreSystemCode = FixedAssetExtensions.GetDepreciationSystemCode((ChartOfAccountId)s.SystemCode.Value);

                    var depreciationSystemChart = systemChartOfAccounts.FirstOrDefault(c => c.SystemCode == (int)depreSystemCode);
                    if (depreciationSystemChart != null)
                    {

                        chartOfAccount = coa.FirstOrDefault(c => c.Id == depreciationSystemChart.ChartOfAccountId);
                        if (chartOfAccount != null)
                        {
                            custom.DepreciationChartOfAccountId = chartOfAccount.Id;
                            custom.DepreciationChartOfAccountCategory = chartOfAccount.Category;
                            custom.DepreciationChartOfAccountCode = chartOfAccount.Code;
                            custom.DepreciationChartOfAccountNameLocal = chartOfAccount.NameLocal;
                            custom.DepreciationChartOfAccountNameForeign = chartOfAccount.NameForeign;
                        }

                        chartOfAccount = coa.FirstOrDefault(c => c.Id == depreciationSystemChart.ChartOfAccountIdCredit);
                        if (chartOfAccount != null)
                        {
                            custom.AccumulatedDepreciationChartOfAccountId = chartOfAccount.Id;
                            custom.AccumulatedDepreciationChartOfAccountCategory = chartOfAccount.Category;
                            custom.AccumulatedDepreciationChartOfAccountCode = chartOfAccount.Code;
                            custom.AccumulatedDepreciationChartOfAccountNameLocal = chartOfAccount.NameLocal;
                            custom.AccumulatedDepreciationChartOfAccountNameForeign = chartOfAccount.NameForeign;
                        }
                    }

                }

                return custom;
            }).ToList();


            // Categories without a SystemCode carry their own account ids. This Select is deferred
            // and runs only when AddRange enumerates it. TaxLife defaults to 0 and
            // DepreciableAsset to true when null, and Id is the category id narrowed to int.
            var data = expcategories.Where(s => !s.SystemCode.HasValue && s.ChartOfAccountId.HasValue).Select(s =>
            {
                var custom = new ExpenseCatgoryCustom
                {
                    CategoryId = s.Id,
                    CategoryNameLocal = s.Name,
                    CategoryNameForeign = s.NameForeign,
                    Id = (int)s.Id,
                    TaxLife = s.TaxLife ?? 0,
                    IsShare = s.IsShare,
                    DepreciableAsset = s.DepreciableAsset.GetValueOrDefault(true)
                };

                var chartOfAccount = coa.FirstOrDefault(c => c.Id == s.ChartOfAccountId);
                if (chartOfAccount != null)
                {
                    custom.ChartOfAccountId = chartOfAccount.Id;
                    custom.ChartOfAccountCategory = chartOfAccount.Category;
                    custom.ChartOfAccountCode = chartOfAccount.Code;
                    custom.ChartOfAccountNameLocal = chartOfAccount.NameLocal;
                    custom.ChartOfAccountNameForeign = chartOfAccount.NameForeign;
                }

                // Each optional account id is looked up only when it is set. An id that matches no
                // account in coa leaves that group of fields empty, while the category itself
                // stays in the result.
                if (s.DepreciationChartOfAccountId.HasValue)
                {
                    chartOfAccount = coa.FirstOrDefault(c => c.Id == s.DepreciationChartOfAccountId);
                    if (chartOfAccount != null)
                    {
                        custom.DepreciationChartOfAccountId = chartOfAccount.Id;
                        custom.DepreciationChartOfAccountCategory = chartOfAccount.Category;
                        custom.DepreciationChartOfAccountCode = chartOfAccount.Code;
                        custom.DepreciationChartOfAccountNameLocal = chartOfAccount.NameLocal;
                        custom.DepreciationChartOfAccountNameForeign = chartOfAccount.NameForeign;
                    }
                }

                if (s.AccumulatedDepreciationChartOfAccountId.HasValue)
                {
                    chartOfAccount = coa.FirstOrDefault(c => c.Id == s.AccumulatedDepreciationChartOfAccountId);
                    if (chartOfAccount != null)
                    {
                        custom.AccumulatedDepreciationChartOfAccountId = chartOfAccount.Id;
                        custom.AccumulatedDepreciationChartOfAccountCategory = chartOfAccount.Category;
                        custom.AccumulatedDepreciationChartOfAccountCode = chartOfAccount.Code;
                        custom.AccumulatedDepreciationChartOfAccountNameLocal = chartOfAccount.NameLocal;
                        custom.AccumulatedDepreciationChartOfAccountNameForeign = chartOfAccount.NameForeign;
                    }
                }
                return custom;
            });

            // The system-coded rows come first, followed by the account-linked ones. No sorting or
            // de-duplication is applied.
            var mergedData = orData.ToList();

            mergedData.AddRange(data);

            return mergedData;
        }

        public ExpenseCategory GetCategory(long id, params System.Linq.Expressions.Expression<Func<ExpenseCategory, Object>>[] navigationProperties)
        {
            // This is the single ownership check for Update and Delete. A match must be not
            // deleted, not shared, and linked to the current company through
            // CompanyExpenseCategory. It returns null when nothing matches, and
            // navigationProperties are passed to Find unchanged.
            return _categorytHandler.Find(c => c.Id == id && !c.IsDelete && !c.IsShare && c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(_currentProfile.Company.Id), navigationProperties);
        }

        public Task<ChartOfAccountCatgoryCustom> GetChartOfAccountSelector(Object a)
        {
            return Task.Run(() =>
            {
                // All three lists come from this one query of the company's non-deleted,
                // non-folder accounts, ordered by Category descending and then by Code. Each
                // ToList below runs its own prefix filter on the query. An account whose code
                // matches none of the listed prefixes appears in no list.
                var coa = _chartOfAccountHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && !c.IsFolder)
                .OrderByDescending(o => o.Category).ThenBy(o => o.Code);

                var chartOfAccountSel = coa.Where(c => c.Code.StartsWith("126") || c.Code.StartsWith("127"))
                                    .ToList();
                var depreciationSel = coa.Where(c => c.Code.StartsWith("586") || c.Code.StartsWith("587"))
                                    .ToList();
                var accumeDepreciationSel = coa.Where(c => c.Code.StartsWith("186") || c.Code.StartsWith("187"))
                                    .ToList();

                return new ChartOfAccountCatgoryCustom
                {
                    ChartOfAccountSelector = chartOfAccountSel,
                    DepreciationSelector = depreciationSel,
                    AccumulatedDepreciationSelector = accumeDepreciationSel
                };
            });
        }

        public IList<ExpenseCategory> GetCategories(params System.Linq.Expressions.Expression<Func<ExpenseCategory, Object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public IList<ExpenseCategory> FindCategories(string query)
        {
            throw new NotImplementedException();
        }

        public IList<ExpenseCategory> FindSharedCategories(params System.Linq.Expressions.Expression<Func<ExpenseCategory, Object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public ExpenseCategory HandleCategory(string _categoryName, long _categoryId)
        {
            throw new NotImplementedException();
        }

        public bool IsCategoryNameExists(string _name)
        {
            throw new NotImplementedException();
        }
    }
}

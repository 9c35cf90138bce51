/*
 * Builds expense category lists for the current company (`_currentProfile.Company.Id`) and handles
 * category create, update, delete and lookup through the injected data handlers.
 * FindSharedCategories joins categories to system chart-of-account rows by system code and groups
 * them under fixed parent codes. With the caching toggle on, it reads and writes that list through
 * the Redis service. FindFixedAssetCategories uses the same joins to build one fixed-asset parent.
 * Its children are the categories whose debit code is a fixed-asset code, the shared categories,
 * and every other fixed-asset account. The Async methods wrap the synchronous ones.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Dallanix.Data.Models.Constants;

namespace Dallanix.Logic
{
    public class ExpenseCategoryService : ICategoryService<ExpenseCategory>, IExpenseCategoryService
    {
        /// <summary>
        /// Supplies the company id that scopes every category, system-account and chart-of-account
        /// query in this class.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private IDataHandler<ExpenseCategory> _categorytHandler;
        private IDataHandler<CompanyExpenseCategory> _companyExpenseCategoryHandler;
        private IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;
        private IDataHandler<ChartOfAccount> _chartOfAccountHandler;
        /// <summary>
        /// Read and written only by FindSharedCategories, and only when the caching toggle is on
        /// and the fixed-asset group is included.
        /// </summary>
        private IRedisExpenseCategoriesService _redisExpenseCategoriesService;
        private IFeatureToggle _featureToggle;

        public ExpenseCategoryService(ICurrentProfile currentProfile, IDataHandler<ExpenseCategory> categorytHandler, IDataHandler<CompanyExpenseCategory> companyExpenseCategory, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IDataHandler<ChartOfAccount> chartOfAccountHandler, IRedisExpenseCategoriesService redisExpenseCategoriesService, IFeatureToggle featureToggle)
        {
            _currentProfile = currentProfile;
            _categorytHandler = categorytHandler;
            _companyExpenseCategoryHandler = companyExpenseCategory;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _chartOfAccountHandler = chartOfAccountHandler;
            _redisExpenseCategoriesService = redisExpenseCategoriesService;
            _featureToggle = featureToggle;
        }

        public List<BusinessCategoryView> GetBusinessCategoryView()
        {
            // The handler's context is cast to InvoicingEntities, so this method only works when
            // the handler is backed by that context type.
            IObjectContextAdapter _context = _categorytHandler.Context();
            // `{0}` is filled by EF's SqlQuery as a parameter with the company id. Result columns
            // are mapped by name onto BusinessCategoryView properties.
            string _sql = "select Id, DebitId, DebitCode, DebitNameLocal, DebitNameForeign, SystemCode, CategoryId, CategoryNameLocal, CategoryNameForeign, CreditId, CreditCode, CreditNameLocal, CreditNameForeign from  ufnGetBusinessCategoryView_V2({0})";
            return ((InvoicingEntities)_context).Database.SqlQuery<BusinessCategoryView>(_sql, _currentProfile.Company.Id).ToList();
        }

        public Task<List<ExpenseCatgoryChartOfAccount>> FindSharedCategoriesAsync()
        {
            // Task.FromResult runs the whole query on the calling thread before returning an
            // already completed task.
            return Task.FromResult(FindSharedCategories());
        }

        public List<ExpenseCatgoryChartOfAccount> FindSharedCategories(bool withFixedAssetCategory = true)
        {
            // The cache is used only for the full list. A call with withFixedAssetCategory false
            // always rebuilds from the database, so a partial list is never cached or served.
            if (_featureToggle.IsExpenseCategoryCaching && withFixedAssetCategory)
            {
                var redisValue = _redisExpenseCategoriesService.GetValue(_currentProfile.Company.Id, RedisExpenseCategoriesKeys.Business);
                // A cache miss (null) falls through to the database build below, which then
                // refills the cache at the end.
                if (redisValue != null) return JsonConvert.DeserializeObject<List<ExpenseCatgoryChartOfAccount>>(redisValue);
            }

            // Keeps non-deleted categories that have a system code, or that have no system code
            // but a chart account. Each must also be linked to the current company, or be both
            // shared and a GL-system category.
            var catList = _categorytHandler.FindList(c => !c.IsDelete && (c.SystemCode != null || (!c.SystemCode.HasValue && c.ChartOfAccountId.HasValue)) && ((c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(_currentProfile.Company.Id) || (c.IsShare && c.IsGLSystem))), c => c.CompanyExpenseCategory).ToList();


            // Only system account rows with SystemCode 1001 and above take part in the joins
            // below.
            int startingSystemCode = 1001;

            var sysAcc = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id
                  &&
                  c.SystemCode >= startingSystemCode
                  ,
                  c => c.ChartOfAccount
                  ).ToList();
            // The account under system code 131 becomes the credit side of every category that has
            // no system code.
            var OtherPayableSystemChartOfAccount = _systemChartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 131, c => c.ChartOfAccount);
            // Deleted accounts and folder accounts are excluded, so a credit or debit id pointing
            // at one of them leaves its text fields unset.
            var coa = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && !c.IsFolder).ToList();

            long ChartOfAccountCategoryFixedAsset = 6;

            // GroupJoin followed by SelectMany over the groups acts as an inner join. A category
            // with code 1008 and one matching system row yields one item, with no match it yields
            // none, and with two rows it yields two. DebitCategoryCode is 6 when the debit code is
            // a fixed-asset code, otherwise the numeric Category.
            var itemCats = catList.Where(x => x.SystemCode.HasValue).GroupJoin(sysAcc, c => c.SystemCode, s => s.SystemCode, (c, cs) => new { c, cs }).SelectMany(a => a.cs, (a, s) => new ExpenseCatgoryChartOfAccount() { CategoryId = a.c.Id, CategoryNameLocal = a.c.Name, CategoryNameForeign = a.c.NameForeign, DebitId = s.ChartOfAccountId, DebitCategory = s.ChartOfAccount.Category, DebitCode = s.ChartOfAccount.Code, DebitNameLocal = s.ChartOfAccount.NameLocal, DebitNameForeign = s.ChartOfAccount.NameForeign, SystemCode = s.SystemCode, CreditId = s.ChartOfAccountIdCredit ?? 0, DebitCategoryCode = s.ChartOfAccount.Code.IsFixedAssetCOACode() ? ChartOfAccountCategoryFixedAsset : (int)s.ChartOfAccount.Category }).ToList();

            itemCats.ForEach(item =>
            {
                // SingleOrDefault expects at most one account per id. A CreditId of 0 from the
                // `??` above normally finds none and leaves the credit fields empty.
                var cred = coa.Where(c => c.Id == item.CreditId).SingleOrDefault();
                if (cred != null)
                {
                    item.CreditCode = cred.Code;
                    item.CreditCategory = cred.Category;
                    item.CreditNameLocal = cred.NameLocal;
                    item.CreditNameForeign = cred.NameForeign;
                }
            });

            // Collects the parent items in the order they are built. They are appended after the
            // ungrouped items at the end.
            var result = new List<ExpenseCatgoryChartOfAccount>();

            List<int> subCategories = null;

            #region "วัสดุ"

            subCategories = new List<int> { 1008, 1009, 1010 };


            // Each region follows the same pattern. It finds the parent by system code, attaches
            // the children whose codes are listed, and adds the parent to result. It then removes
            // the parent and children from itemCats, so they are not returned twice at the top
            // level. Each region expects its parent code to be present in itemCats.
            ExpenseCatgoryChartOfAccount goodsMaterialsPackaging = itemCats.Where(c => c.SystemCode == 1007).FirstOrDefault();
            goodsMaterialsPackaging.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            goodsMaterialsPackaging.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());
            result.Add(goodsMaterialsPackaging);
            // The parent's SystemCode is read here, after the parent item was found above.
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == goodsMaterialsPackaging.SystemCode.Value));

            #endregion

            #region "หมวดสินทรัพย์"

            subCategories = new List<int> { 1012, 1013, 1043, 1044, 1045 };


            ExpenseCatgoryChartOfAccount fixedAssetBusinessCategoies = itemCats.Where(c => c.SystemCode == 1046).FirstOrDefault();
            fixedAssetBusinessCategoies.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            fixedAssetBusinessCategoies.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());

            // Categories with no system code become children of the fixed-asset parent. The debit
            // side comes from their own chart account, the credit side from the code-131 account,
            // and a null TaxLife becomes 0.
            var sharedCats = catList.Where(s => !s.SystemCode.HasValue && s.ChartOfAccountId.HasValue).Select(s =>
            {
                ExpenseCatgoryChartOfAccount _i = new ExpenseCatgoryChartOfAccount()
                {
                    CategoryId = s.Id,
                    CategoryNameLocal = s.Name,
                    CategoryNameForeign = s.NameForeign,
                    Id = (int)s.Id,
                    IsShare = s.IsShare,

                    TaxLife = s.TaxLife == null ? 0 : s.TaxLife.Value
                };

                var _coa = coa.FirstOrDefault(c => c.Id == s.ChartOfAccountId);
                if (_coa != null)
                {
                    _i.DebitId = _coa.Id;
                    _i.DebitCategory = _coa.Category;
                    _i.DebitCode = _coa.Code;
                    _i.DebitNameLocal = _coa.NameLocal;
                    _i.DebitNameForeign = _coa.NameForeign;
                }

                if (OtherPayableSystemChartOfAccount != null)
                {
                    _i.CreditId = OtherPayableSystemChartOfAccount.ChartOfAccount.Id;
                    _i.CreditCategory = OtherPayableSystemChartOfAccount.ChartOfAccount.Category;
                    _i.CreditCode = OtherPayableSystemChartOfAccount.ChartOfAccount.Code;
                    _i.CreditNameLocal = OtherPayableSystemChartOfAccount.ChartOfAccount.NameLocal;
                    _i.CreditNameForeign = OtherPayableSystemChartOfAccount.ChartOfAccount.NameForeign;
                }

                return _i;
            }).ToList();
            fixedAssetBusinessCategoies.SubCategories.AddRange(sharedCats);

            // When false, the fixed-asset parent is not added to result. The RemoveAll below still
            // drops it and its listed children from itemCats, so none of them reach the returned
            // list.
            if (withFixedAssetCategory)
            {
                result.Add(fixedAssetBusinessCategoies);
            }
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == fixedAssetBusinessCategoies.SystemCode.Value));
            #endregion



            #region "ค่าใช้จ่ายในสำนักงาน"

            // The office-expense parent is 1011 and its listed children are below. The order of
            // the codes does not matter because Contains only tests membership.
            subCategories = new List<int> { 1014, 1015, 1016, 1017, 1018, 1019, 1041, 1040 };


            ExpenseCatgoryChartOfAccount officeExpenses = itemCats.Where(c => c.SystemCode == 1011).FirstOrDefault();
            officeExpenses.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            officeExpenses.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());
            result.Add(officeExpenses);
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == officeExpenses.SystemCode.Value));
            #endregion


            #region "ผู้รับเหมาบริการชั่วคราว"

            subCategories = new List<int> { 1021, 1022 };


            ExpenseCatgoryChartOfAccount serviceContractorExpenses = itemCats.Where(c => c.SystemCode == 1020).FirstOrDefault();
            serviceContractorExpenses.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            serviceContractorExpenses.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());
            result.Add(serviceContractorExpenses);
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == serviceContractorExpenses.SystemCode.Value));
            #endregion


            #region "เงินเดือน ค่าจ้าง ค่าแรง และผลประโยชน์พนักงาน"

            subCategories = new List<int> { 1024, 1025, 1039, 1042, 1026, 1027 };


            ExpenseCatgoryChartOfAccount payrollEmployeeBenefits = itemCats.Where(c => c.SystemCode == 1023).FirstOrDefault();
            payrollEmployeeBenefits.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            payrollEmployeeBenefits.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());
            result.Add(payrollEmployeeBenefits);
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == payrollEmployeeBenefits.SystemCode.Value));
            #endregion

            #region "อื่นๆ"

            subCategories = new List<int> { 1034, 1035, 1036, 1037, 1038 };


            var otherExpenses = itemCats.Where(c => c.SystemCode == 1033).FirstOrDefault();
            otherExpenses.SubCategories = new List<ExpenseCatgoryChartOfAccount>();
            otherExpenses.SubCategories.AddRange(itemCats.Where(c => subCategories.Contains(c.SystemCode.Value)).ToList());

            #endregion
            // This RemoveAll runs after the region closes but before the parent is added. Removing
            // first keeps the later AddRange from losing the parent, since result and itemCats are
            // separate lists.
            itemCats.RemoveAll(c => (subCategories.Contains(c.SystemCode.Value) || c.SystemCode.Value == otherExpenses.SystemCode.Value));
            result.Add(otherExpenses);

            // The returned list is the ungrouped items followed by the parents in region order:
            // 1007, 1046 (when included), 1011, 1020, 1023 and 1033.
            itemCats.AddRange(result);

            if (_featureToggle.IsExpenseCategoryCaching && withFixedAssetCategory)
            {
                // The cache is written only for the full list, matching the read condition at the
                // top of the method.
                _redisExpenseCategoriesService.SetHashData(_currentProfile.Company.Id, itemCats, RedisExpenseCategoriesKeys.Business);
            }

            return itemCats;
        }

        /// <summary>
        /// Returns all non-deleted categories linked to the current company, or shared and
        /// GL-system. The query argument does not take part in the filter.
        /// </summary>
        public IList<ExpenseCategory> FindCategories(string query)
        {
            var catList = new List<ExpenseCategory>();
            catList = _categorytHandler.FindList(c => !c.IsDelete && ((c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(_currentProfile.Company.Id) || (c.IsShare && c.IsGLSystem))), c => c.CompanyExpenseCategory).ToList();

            int startingSystemCode = 1001;
            var sysAcc = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id
                   &&
                   c.SystemCode >= startingSystemCode
                   ).ToList();

            return catList;
        }

        public IList<ExpenseCategory> FindSharedCategories(params System.Linq.Expressions.Expression<Func<ExpenseCategory, object>>[] navigationProperties)
        {
            // Any category flagged IsShare that is not deleted is returned, with no company
            // filter. The navigation properties are passed straight through for eager loading.
            return _categorytHandler.FindList(c => !c.IsDelete && c.IsShare, navigationProperties);
        }

        public IList<ExpenseCategory> GetCategories(params System.Linq.Expressions.Expression<Func<ExpenseCategory, object>>[] navigationProperties)
        {
            return _categorytHandler.FindList(c => !c.IsDelete, navigationProperties);
        }

        public ExpenseCategory GetCategory(long id, params System.Linq.Expressions.Expression<Func<ExpenseCategory, object>>[] navigationProperties)
        {
            // A deleted category is not returned even when the id matches.
            return _categorytHandler.Find(c => c.Id == id && !c.IsDelete, navigationProperties);
        }


        public Task<bool> DeleteAsync(List<long> ids)
        {
            return Task.FromResult(Delete(ids));
        }

        /// <summary>
        /// Builds stub entities that carry only Id and IsDelete = true, and hands them to the
        /// handler in Delete mode.
        /// </summary>
        public bool Delete(List<long> ids)
        {
            var itemsToDelete = new List<ExpenseCategory>();
            ids.ForEach(id =>
            {
                var itemToDelete = new ExpenseCategory() { Id = id, IsDelete = true };
                itemsToDelete.Add(itemToDelete);
            });

            // Success means the handler's returned count equals the number of ids passed in. For
            // example, three ids with a returned count of 3 gives true, and with a count of 2
            // gives false.
            return _categorytHandler.Save(CreateUpdateMode.Delete, itemsToDelete.ToArray()) == ids.Count;
        }


        public Task<ExpenseCategory> CreateAsync(ICategory _item)
        {
            return Task.FromResult(Create(_item));
        }

        public ExpenseCategory Create(ICategory _item)
        {
            // The cast requires the argument to be an ExpenseCategory at runtime. The same
            // instance is saved and returned, so any changes the save makes to it are visible to
            // the caller.
            ExpenseCategory _category = (ExpenseCategory)_item;
            _categorytHandler.Save(CreateUpdateMode.AddOrUpdate, _category);
            return _category;
        }

        public Task<ExpenseCategory> UpdateAsync(ICategory _item)
        {
            return Task.FromResult(Update(_item));
        }

        public ExpenseCategory Update(ICategory _item)
        {
            ExpenseCategory _category = (ExpenseCategory)_item;
            // Uses Update mode, unlike Create, which uses AddOrUpdate.
            _categorytHandler.Save(CreateUpdateMode.Update, _category);
            return _category;
        }

        /// <summary>
        /// Resolves a category from either a name or an id. A non-empty name with id 0 finds or
        /// creates the category, and a non-zero id loads by id. Otherwise the default
        /// goods-materials-packaging category is returned.
        /// </summary>
        public ExpenseCategory HandleCategory(string _categoryName, long _categoryId)
        {
            // A null or empty name with id 0 falls to the default branch. A whitespace-only name
            // still enters this branch and is matched as an empty string after Trim.
            if (_categoryName != null && _categoryName != string.Empty && _categoryId == 0)
            {
                // The comparison ignores case and surrounding spaces. For example, " Fuel "
                // becomes "fuel" and matches a stored "FUEL".
                string _tempName = _categoryName.ToLower().Trim();
                // Any shared category counts here. This differs from FindSharedCategories, which
                // also requires IsGLSystem.
                Expression<Func<ExpenseCategory, bool>> _exp = c => (c.Name.ToLower().Trim() == _tempName && !c.IsDelete && (c.CompanyExpenseCategory.Any(cc => cc.CompanyId == _currentProfile.Company.Id) || c.IsShare));

                ExpenseCategory _ec = _categorytHandler.Find(_exp, c => c.CompanyExpenseCategory);

                if (_ec != null) { return _ec; }
                else
                {
                    // The new category keeps the caller's casing but has its surrounding spaces
                    // trimmed.
                    ExpenseCategory _category = new ExpenseCategory
                    {
                        Name = _categoryName.Trim()
                    };
                    // The category is saved before the company link is built, because the link
                    // reads _category.Id.
                    _categorytHandler.Save(CreateUpdateMode.AddOrUpdate, _category);

                    CompanyExpenseCategory _companyExpenseCategory = new CompanyExpenseCategory
                    {
                        CompanyId = _currentProfile.Company.Id,
                        ExpenseCategoryId = _category.Id
                    };
                    _companyExpenseCategoryHandler.Save(CreateUpdateMode.AddOrUpdate, _companyExpenseCategory);
                    return _category;
                }
            }
            else if (_categoryId != 0)
            {
                long _cId = _categoryId;
                // The name is ignored when an id is given. The lookup does not filter IsDelete or
                // company.
                Expression<Func<ExpenseCategory, bool>> _exp = a => a.Id == _cId;

                ExpenseCategory _category = _categorytHandler.Find(_exp);
                return _category;
            }
            else
            {
                // Compares lower-cased names against the text of
                // DefaultCategories.GoodsMaterialsPackaging and requires the match to be shared.
                return _categorytHandler.Find(a => a.Name.ToLower() == DefaultCategories.GoodsMaterialsPackaging.ToString().ToLower() && a.IsShare);
            }
        }

        public bool IsCategoryNameExists(string _name)
        {
            // Uses the same case- and space-insensitive name rule as HandleCategory. Deleted
            // categories and those of other unshared companies do not count as existing.
            if (_categorytHandler.Find(exp => (exp.Name.ToLower().Trim() == _name.ToString().ToLower().Trim() && !exp.IsDelete && (exp.CompanyExpenseCategory.Select(a => a.CompanyId).Contains(_currentProfile.Company.Id) || exp.IsShare))) != null)
            {
                return true;
            }
            return false;
        }


        public Task<List<ExpenseCatgoryChartOfAccount>> FindFixedAssetCategoriesAsync()
        {
            // Unlike the other Async wrappers, this runs the work on a thread-pool thread through
            // Task.Run.
            return Task.Run(() =>
            {
                return FindFixedAssetCategories();
            });
        }

        public List<ExpenseCatgoryChartOfAccount> FindFixedAssetCategories()
        {
            // Uses the same category filter as FindSharedCategories, so both methods start from
            // the same set.
            var catList = _categorytHandler.FindList(c => !c.IsDelete && (c.SystemCode != null || (!c.SystemCode.HasValue && c.ChartOfAccountId.HasValue)) && ((c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(_currentProfile.Company.Id) || (c.IsShare && c.IsGLSystem))), c => c.CompanyExpenseCategory).ToList();


            int startingSystemCode = 1001;

            var sysAcc = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id
                  &&
                  c.SystemCode >= startingSystemCode
                  ,
                  c => c.ChartOfAccount
                  ).ToList();

            var coa = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && !c.IsFolder).ToList();
            // The same inner join as in FindSharedCategories. Here each item also gets a TaxLife
            // from its debit code and system code, and every joined item is marked depreciable.
            var itemCats = catList.Where(x => x.SystemCode.HasValue).GroupJoin(sysAcc, c => c.SystemCode, s => s.SystemCode, (c, cs) => new { c, cs }).SelectMany(a => a.cs, (a, s) => new ExpenseCatgoryChartOfAccount() { CategoryId = a.c.Id, CategoryNameLocal = a.c.Name, CategoryNameForeign = a.c.NameForeign, DebitId = s.ChartOfAccountId, DebitCategory = s.ChartOfAccount.Category, DebitCode = s.ChartOfAccount.Code, DebitNameLocal = s.ChartOfAccount.NameLocal, DebitNameForeign = s.ChartOfAccount.NameForeign, SystemCode = s.SystemCode, TaxLife = s.ChartOfAccount.Code.GetTaxLife(s.SystemCode), CreditId = s.ChartOfAccountIdCredit ?? 0, DepreciableAsset = true }).ToList();

            // The children are chosen by debit account code, not by the fixed system-code lists
            // used in FindSharedCategories.
            var subCatfixedAssetBusinessCategoies = itemCats.Where(c => c.DebitCode.IsFixedAssetCOACode()).ToList();

            itemCats.ForEach(item =>
            {
                var cred = coa.Where(c => c.Id == item.CreditId).SingleOrDefault();
                if (cred != null)
                {
                    item.CreditCode = cred.Code;
                    item.CreditCategory = cred.Category;
                    item.CreditNameLocal = cred.NameLocal;
                    item.CreditNameForeign = cred.NameForeign;
                }
            });

            var OtherPayableSystemChartOfAccount = _systemChartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 131, c => c.ChartOfAccount);

            var sharedCats = catList.Where(s => !s.SystemCode.HasValue && s.ChartOfAccountId.HasValue).Select(s =>
            {
                ExpenseCatgoryChartOfAccount _i = new ExpenseCatgoryChartOfAccount()
                {
                    CategoryId = s.Id,
                    CategoryNameLocal = s.Name,
                    CategoryNameForeign = s.NameForeign,
                    Id = (int)s.Id,
                    IsShare = s.IsShare,
                    TaxLife = s.TaxLife != null ? s.TaxLife.Value : 5,
                    DepreciableAsset = s.DepreciableAsset != null ? s.DepreciableAsset.Value : true
                };

                var _coa = coa.FirstOrDefault(c => c.Id == s.ChartOfAccountId);
                if (_coa != null)
                {
                    _i.DebitId = _coa.Id;
                    _i.DebitCategory = _coa.Category;
                    _i.DebitCode = _coa.Code;
                    _i.DebitNameLocal = _coa.NameLocal;
                    _i.DebitNameForeign = _coa.NameForeign;
                }

                if (OtherPayableSystemChartOfAccount != null)
                {
                    _i.CreditId = OtherPayableSystemChartOfAccount.ChartOfAccount.Id;
                    _i.CreditCategory = OtherPayableSystemChartOfAccount.ChartOfAccount.Category;
                    _i.CreditCode = OtherPayableSystemChartOfAccount.ChartOfAccount.Code;
                    _i.CreditNameLocal = OtherPayableSystemChartOfAccount.ChartOfAccount.NameLocal;
                    _i.CreditNameForeign = OtherPayableSystemChartOfAccount.ChartOfAccount.NameForeign;
                }

                return _i;
            }).ToList();

            subCatfixedAssetBusinessCategoies.AddRange(sharedCats);

            // The debit ids already present let the next step add only the fixed-asset accounts
            // that are not yet shown.
            var selectedId = subCatfixedAssetBusinessCategoies.Select(c => c.DebitId).ToList();

            // Each remaining fixed-asset account becomes a placeholder child with CategoryId 0,
            // SystemCode 0, no names and no credit. Its TaxLife comes from its code with system
            // code 0.
            var remainsCats = coa.Where(c => c.Code.IsFixedAssetCOACode() && !selectedId.Contains(c.Id)).Select(c => new ExpenseCatgoryChartOfAccount
            {
                CategoryId = 0,
                CategoryNameLocal = null,
                CategoryNameForeign = null,
                DebitId = c.Id,
                DebitCategory = c.Category,
                DebitCode = c.Code,
                DebitNameLocal = c.NameLocal,
                DebitNameForeign = c.NameForeign,
                SystemCode = 0,
                CreditId = 0,
                TaxLife = c.Code.GetTaxLife(0),
                DepreciableAsset = true
            }).ToList();

            subCatfixedAssetBusinessCategoies.AddRange(remainsCats);

            // Only items with system code 1046 are returned, usually one. Every such item gets the
            // same child list, so the result is empty when no 1046 item comes out of the join.
            return itemCats.Where(c => c.SystemCode == 1046).Select(cat =>
            {
                cat.SubCategories = subCatfixedAssetBusinessCategoies;
                return cat;
            }).ToList();
        }

        public Task<List<ExpenseCatgoryChartOfAccount>> FindSharedCategoriesWithoutAssetAsync()
        {
            // Passing false skips the cache and leaves out the fixed-asset group and its children.
            return Task.FromResult(FindSharedCategories(false));
        }
    }
}

/*
 * Extends ICategoryService of ExpenseCategory with a BusinessCategoryView list and
 * ExpenseCatgoryChartOfAccount lists. It adds a FindSharedCategories overload whose
 * withFixedAssetCategory flag defaults to true.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IExpenseCategoryService : ICategoryService<ExpenseCategory>
    {
        List<BusinessCategoryView> GetBusinessCategoryView();

        List<ExpenseCatgoryChartOfAccount> FindSharedCategories(bool withFixedAssetCategory = true);

        List<ExpenseCatgoryChartOfAccount> FindFixedAssetCategories();
    }
}

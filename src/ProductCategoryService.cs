/*
 * Manages product categories that belong to the signed-in profile's company, storing them through
 * a generic data handler. Creation first looks for a live category with the same trimmed,
 * case-insensitive name that the company owns or that is shared, and returns it instead of adding
 * a duplicate. New categories are linked to the company through a join record, and deletion is a
 * soft delete that also unshares the row. The synchronous methods hold the logic, and the Async
 * variants wrap their results.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    public class ProductCategoryService : ICategoryService<ProductCategory>
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<ProductCategory> _categorytHandler;
        private IDataHandler<CompanyProductCategory> _companyProductCategoryHandler;

        public ProductCategoryService(
            ICurrentProfile currentProfile,
            IDataHandler<ProductCategory> categorytHandler,
            IDataHandler<CompanyProductCategory> companyProductCategoryHandler)
        {
            _currentProfile = currentProfile;
            _categorytHandler = categorytHandler;
            _companyProductCategoryHandler = companyProductCategoryHandler;
        }

        public Task<ProductCategory> CreateAsync(ICategory _item)
        {
            // Runs Create synchronously, so any exception is thrown by this call itself rather
            // than stored in the returned task.
            return Task.FromResult(Create(_item));
        }
        public ProductCategory Create(ICategory _item)
        {
            ProductCategory item = (ProductCategory)_item;
            // A match needs the same name after trimming and lower-casing, so "  Shoes " matches
            // "shoes". It must also be undeleted and either linked to the current company or
            // shared.
            ProductCategory find = _categorytHandler.Find(c => (c.Name.ToLower().Trim() == item.Name.ToLower().Trim() && ((!c.IsDelete && c.CompanyProductCategory.Any(cc => cc.CompanyId == _currentProfile.Company.Id)) || (!c.IsDelete && c.IsShare))), c => c.CompanyProductCategory);
            // An existing match is returned as it is, without linking it to the current company.
            if (find != null) return find;
            item.CompanyProductCategory = new List<CompanyProductCategory>();
            item.CompanyProductCategory.Add(new CompanyProductCategory()
            {
                CompanyId = _currentProfile.Company.Id,
                ProductCategoryId = _item.Id
            });
            item.Name = item.Name.Trim();
            // A result of zero from Save is treated as failure, and nothing is returned.
            if (_categorytHandler.Save(CreateUpdateMode.Add, item) == 0)
                throw new Exception("Cannot create product category");
            return item;
        }

        public Task<ProductCategory> UpdateAsync(ICategory _item)
        {
            return Task.FromResult(Update(_item));
        }
        public ProductCategory Update(ICategory _item)
        {
            ProductCategory item = (ProductCategory)_item;
            // Only the name is normalised here, and unlike Create, no duplicate-name lookup runs.
            item.Name = item.Name.Trim();
            if (_categorytHandler.Save(CreateUpdateMode.Update, item) == 0)
                throw new Exception("Cannot update product category.");
            return item;
        }

        public Task<bool> DeleteAsync(List<long> ids)
        {
            return Task.FromResult(Delete(ids));
        }
        public bool Delete(List<long> ids)
        {
            List<ProductCategory> items = new List<ProductCategory>();
            // Every id is checked before anything is saved. An id that is missing, already deleted
            // or not linked to the current company throws, and then none of the categories are
            // changed.
            ids.ForEach(id => {
                ProductCategory item = _categorytHandler.Find(c => c.Id == id && !c.IsDelete && c.CompanyProductCategory.Any(cc => cc.CompanyId == _currentProfile.Company.Id));
                if (item == null) throw new Exception("Cannot delete product category.");
                item.IsDelete = true;
                item.IsShare = false;
                items.Add(item);
            });
            // Returns true only if the handler's count equals the number of requested ids.
            return _categorytHandler.Save(CreateUpdateMode.Update, items.ToArray()) == ids.Count;
        }
        public System.Collections.Generic.IList<ProductCategory> FindCategories(string query)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.IList<ProductCategory> FindSharedCategories(params System.Linq.Expressions.Expression<Func<ProductCategory, object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.IList<ProductCategory> GetCategories(params System.Linq.Expressions.Expression<Func<ProductCategory, object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public ProductCategory GetCategory(long id, params Expression<Func<ProductCategory, object>>[] navigationProperties)
        {
            // Looks up by id alone and skips soft-deleted rows. The navigationProperties are
            // passed on, so the caller chooses which related data is loaded.
            var result = _categorytHandler.Find(m =>
            m.Id == id &&
            !m.IsDelete, navigationProperties);
            return result;
        }

        public ProductCategory HandleCategory(string _categoryName, long _categoryId)
        {
            throw new NotImplementedException();
        }

        public bool IsCategoryNameExists(string _name)
        {
            throw new NotImplementedException();
        }
    }
}

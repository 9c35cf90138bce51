/*
 * Creates, renames and soft-deletes product units for the current company, linking each unit to
 * companies through CompanyProductUnit rows. Create reuses an existing unit with the same name
 * instead of adding a duplicate. Update and Delete first check that the unit is linked to the
 * current company. The async methods run the synchronous ones and wrap the result in a completed
 * task.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic.Services
{
    public class ProductUnitService : ICategoryService<Data.ProductUnit>
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<Data.ProductUnit> _productUnitHandler;
        private IDataHandler<CompanyProductUnit> _companyProductUnitHandler;

        public ProductUnitService(ICurrentProfile currentProfile, IDataHandler<Data.ProductUnit> unitHandler, IDataHandler<CompanyProductUnit> companyProductUnitHandler)
        {
            _currentProfile = currentProfile;
            _productUnitHandler = unitHandler;
            _companyProductUnitHandler = companyProductUnitHandler;
        }

        public Task<Data.ProductUnit> CreateAsync(Data.Interfaces.ICategory _item)
        {
            // Create runs before Task.FromResult, so its exceptions are thrown straight to the
            // caller rather than returned inside a faulted task.
            return Task.FromResult<ProductUnit>(Create(_item));
        }


        public ProductUnit Create(Data.Interfaces.ICategory _item)
        {
            Data.ProductUnit _unit = (Data.ProductUnit)_item;
            // Names are compared lower-cased and trimmed, so " Box" matches "box". A match can be
            // a non-deleted unit linked to this company or any non-deleted shared unit.
            Data.ProductUnit _result = _productUnitHandler.Find(c => c.Name.ToLower().Trim() == _unit.Name.ToLower().Trim() && ((!c.IsDelete && (c.CompanyProductUnit.Any(cc => cc.CompanyId == _currentProfile.Company.Id)))
                || (!c.IsDelete && c.IsShare))
                , c => c.CompanyProductUnit); // if exits return existing one
            if (_result != null)
            {
                return _result;
            }
            // A new unit is linked only to the current company through one CompanyProductUnit row.
            _unit.CompanyProductUnit = new List<CompanyProductUnit>();
            _unit.CompanyProductUnit.Add(new CompanyProductUnit() { CompanyId = _currentProfile.Company.Id, ProductUnitId = _item.Id });
            // The name is trimmed before saving, matching the trimmed comparison above.
            _unit.Name = _unit.Name.Trim();
            int _result_save = _productUnitHandler.Save(CreateUpdateMode.CREATE, _unit);
            // The unit is detached right after saving, before the result is checked.
            _productUnitHandler.Detached(_unit);

            // A save count of 0 is treated as failure.
            if (_result_save == 0)
            {
                throw new Exception("Cannot create product unit");
            }
            return _unit;
        }

        public Task<ProductUnit> UpdateAsync(Data.Interfaces.ICategory _item)
        {
            return Task.FromResult<ProductUnit>(Update(_item));
        }
        public ProductUnit Update(Data.Interfaces.ICategory _item)
        {
            Data.ProductUnit _unit = (Data.ProductUnit)_item;
            // The unit must be linked to the current company. Shared units from other companies
            // are not found here, so they cannot be renamed.
            Data.ProductUnit _existing = FindAccessibleUnit(_unit.Id);
            if (_existing == null)
            {
                throw new Exception("Cannot update product unit.");
            }
            // The loaded copy is detached before the caller's instance is saved with the same id.
            _productUnitHandler.Detached(_existing);
            _unit.Name = _unit.Name.Trim();
            int _result_update = _productUnitHandler.Save(CreateUpdateMode.UPDATE, _unit);
            if (_result_update == 0)
            {
                throw new Exception("Cannot update product unit.");
            }
            return _unit;
        }

        public Task<bool> DeleteAsync(List<long> ids)
        {
            return Task.FromResult<bool>(Delete(ids));
        }

        /// <summary>
        /// Delete is soft: IsDelete is set and IsShare cleared, so the unit no longer matches
        /// Create's lookup. The first id not linked to the company throws before anything is saved.
        /// </summary>
        public bool Delete(List<long> ids)
        {
            List<Data.ProductUnit> _items = new List<ProductUnit>();
            ids.ForEach(id => // change is_delete = true and is_share = false
            {
                Data.ProductUnit _item = FindAccessibleUnit(id);
                if (_item == null)
                {
                    throw new Exception("Cannot delete product unit.");
                }
                _item.IsDelete = true;
                _item.IsShare = false;
                _items.Add(_item);
            });
            // Returns true only when the saved count equals the number of ids passed in.
            return _productUnitHandler.Save(CreateUpdateMode.UPDATE, _items.ToArray()) == ids.Count;
        }

        private Data.ProductUnit FindAccessibleUnit(long id)
        {
            long _companyId = _currentProfile.Company.Id;
            // Checks only the company link, not IsDelete, so units that are already deleted can
            // still be updated or deleted again.
            return _productUnitHandler.Find(c => c.Id == id && c.CompanyProductUnit.Any(cc => cc.CompanyId == _companyId));
        }

        public Data.ProductUnit GetCategory(long id, params Expression<Func<Data.ProductUnit, object>>[] navigationProperties)
        {
            // Filters out deleted units but does not check the company link.
            return _productUnitHandler.Find(c => c.Id == id && !c.IsDelete, navigationProperties);
        }

        public IList<Data.ProductUnit> FindCategories(string query)
        {
            throw new NotImplementedException();
        }

        public IList<Data.ProductUnit> FindSharedCategories(params Expression<Func<Data.ProductUnit, object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public IList<Data.ProductUnit> GetCategories(params Expression<Func<Data.ProductUnit, object>>[] navigationProperties)
        {
            throw new NotImplementedException();
        }

        public Data.ProductUnit HandleCategory(string _categoryName, long _categoryId)
        {
            throw new NotImplementedException();
        }

        public bool IsCategoryNameExists(string _name)
        {
            throw new NotImplementedException();
        }
    }
}

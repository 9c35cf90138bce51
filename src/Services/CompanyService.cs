/*
 * Returns the active companies whose ids are in the given list, loaded together with their
 * product, unit, category, user, expense category, stock-on-hand and preference collections, all
 * through one injected data handler.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces.Service;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Services
{
    public class CompanyService : ICompanyService
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<Company> _companyHandler;

        public CompanyService(ICurrentProfile currentProfile, IDataHandler<Company> companyHandler)
        {
            _currentProfile = currentProfile;
            _companyHandler = companyHandler;
        }

        public IList<Company> GetCompanyList(List<long> ids)
        {
            // An empty id list matches no company, and inactive companies are left out even when
            // their id is listed; each lambda after the filter names a navigation collection to
            // load with the result.
            return _companyHandler.FindList(c => ids.Contains(c.Id) && c.IsActive
            , c => c.CompanyProduct
            , c => c.CompanyProductUnit
            , c => c.CompanyProductCategory
            , c => c.CompanyUser
            , c => c.CompanyExpenseCategory
            , c => c.CompanyProductStockOnHand
            , c => c.CompanyPreferences);
        }
    }
}

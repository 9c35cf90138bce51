/*
 * Declares company lookup by a list of ids and create, update and remove operations that each
 * report a bool.
 */
using System.Collections.Generic;
using Dallanix.Data;

namespace Dallanix.Logic
{
    public interface ICompanyLogic
    {
        IList<Company> GetCompanyList(List<long> ids);

        bool CreateCompany(Company company);

        bool UpdateCompanyInfo(Company company);

        bool RemoveCompany(Company company);
    }
}

/*
 * Contract that loads the companies matching a list of ids.
 */
using Dallanix.Data;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface ICompanyService
    {
        IList<Company> GetCompanyList(List<long> ids);
    }
}

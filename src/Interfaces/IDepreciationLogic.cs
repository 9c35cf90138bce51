/*
 * Declares Task-based depreciation calls, each driven by a SimpleQuery: creating or finding one
 * DepreciationResult, and batch creating or updating lists of them.
 */
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface IDepreciationLogic
    {
        Task<DepreciationResult> CreateAsync(SimpleQuery _searchQuery);

        Task<List<DepreciationResult>> BatchCreateAsync(SimpleQuery searchQuery);

        Task<List<DepreciationResult>> BatchUpdateAsync(SimpleQuery searchQuery);

        Task<DepreciationResult> FindResultByAsync(SimpleQuery _searchQuery);
    }
}

/*
 * Reads and writes AutoKeyHistory records, with sync and async forms of each lookup. There is a
 * single-record Create in both forms and a sync-only Update.
 */
using System.Collections.Generic;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.SimpleModel;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    internal interface IHistoryLogic
    {
        Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(long id);
        Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(SimpleQuery searchQuery, long? historyId);
        /// <summary>
        /// With id defaulting to null, a call that passes only a SimpleQuery binds here, because
        /// the long? overload requires its second argument.
        /// </summary>
        Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null);
        ISimpleListResult<AutoKeyHistory> FindResultBy(long id);
        ISimpleListResult<AutoKeyHistory> FindResultBy(SimpleQuery searchQuery, long? productId);
        ISimpleListResult<AutoKeyHistory> FindResultBy(SimpleQuery _searchQuery, IEnumerable<long> id = null);
        SimpleList<AutoKeyHistory> FindBy(SimpleQuery _searchQuery);
        Task<int> CreateAsync(AutoKeyHistory history);
        int Create(AutoKeyHistory history);
        int Update(AutoKeyHistory history);

    }
}

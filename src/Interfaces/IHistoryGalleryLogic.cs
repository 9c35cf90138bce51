/*
 * Reads and writes AutoKeyHistoryGallery records, returning AutokeyHistoryGalleryResult lists.
 * Most lookups come as sync and async pairs. Create has a single-record overload and an array
 * overload in both forms. Update takes params, so one or many records can be passed.
 */
using System.Collections.Generic;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.SimpleModel;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    internal interface IHistoryGalleryLogic
    {
        Task<ISimpleListResult<Models.AutokeyHistoryGalleryResult>> FindResultByAsync(long id);
        Task<ISimpleListResult<Models.AutokeyHistoryGalleryResult>> FindResultByAsync(SimpleQuery searchQuery, long? historyId);
        /// <summary>
        /// Because id has a default, a call that passes only a SimpleQuery binds to this overload,
        /// not the one taking long? historyId, which needs its second argument.
        /// </summary>
        Task<ISimpleListResult<Models.AutokeyHistoryGalleryResult>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null);
        ISimpleListResult<Models.AutokeyHistoryGalleryResult> FindResultBy(long id);
        /// <summary>
        /// The second parameter is named productId here but historyId in the async counterpart
        /// above.
        /// </summary>
        ISimpleListResult<Models.AutokeyHistoryGalleryResult> FindResultBy(SimpleQuery searchQuery, long? productId);
        ISimpleListResult<Models.AutokeyHistoryGalleryResult> FindResultBy(SimpleQuery _searchQuery, IEnumerable<long> id = null);
        SimpleList<Models.AutokeyHistoryGalleryResult> FindBy(SimpleQuery _searchQuery);
        Task<int> CreateAsync(AutoKeyHistoryGallery history);
        Task<int> CreateAsync(AutoKeyHistoryGallery[] items);
        int Create(AutoKeyHistoryGallery history);
        int Create(AutoKeyHistoryGallery[] items);
        int Update(params AutoKeyHistoryGallery[] history);
        int Delete(AutoKeyHistoryGallery history);

        IList<AutoKeyHistoryGallery> GetHistoryGallery(long id);
        IList<AutoKeyHistoryGallery> GetHistoryGallery(long[] ids);
        IList<AutoKeyHistoryGallery> GetHistoryGalleryFromHistory(long[] ids);

        /// <summary>
        /// UnMerge works from a parent id and has an async counterpart below.
        /// </summary>
        bool UnMerge(long parentId);
        Task<bool> UnMergeAsync(long parentId);
    }
}

/*
 * Reads and saves autokey history records through one data handler, with reads limited to the
 * current profile's company. The id and single-id FindResultBy overloads build or forward a query
 * to the list overload, which copies the page that FindBy returns into a list result. FindBy adds
 * only the company restriction and leaves filters, sort and paging to the handler. The async
 * methods return completed tasks around the synchronous calls.
 */
using Elastic.Apm.Api;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dallanix.Logic.Autokey
{
    public class HistoryLogic : IHistoryLogic
    {
        private readonly ISimpleDataHandler<AutoKeyHistory> _historyListViewHandler;
        private readonly ISimpleDataHandler<AutoKeyHistoryGallery> _historyGalleryListViewHandler;
        private readonly ICurrentProfile _currentProfile;
        /// <summary>
        /// Reads filter on _currentProfile.Company.Id, so the profile must have a company before
        /// any find call.
        /// </summary>
        public HistoryLogic(ISimpleDataHandler<AutoKeyHistory> historyListViewHandler, ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _historyListViewHandler = historyListViewHandler;
        }

        /// <summary>
        /// Each async overload runs its synchronous counterpart on the calling thread and returns
        /// an already completed task.
        /// </summary>
        public virtual Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(long id)
        {
            return Task.FromResult(FindResultBy(id));
        }

        public virtual Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(SimpleQuery searchQuery, long? historyId)
        {
            return Task.FromResult(FindResultBy(searchQuery, historyId));
        }

        public virtual Task<ISimpleListResult<AutoKeyHistory>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {
            return Task.FromResult(FindResultBy(_searchQuery, id));
        }

        /// <summary>
        /// Builds a one-row query sorted by id descending. A non-zero id adds an equality filter on
        /// Id; with 0 the result is the first company record under that descending sort.
        /// </summary>
        public virtual ISimpleListResult<AutoKeyHistory> FindResultBy(long id)
        {
            var q = new SimpleQuery
            {
                CurrentPage = 1,
                PageSize = 1,
                SortBy = new List<SortOptions>
                {
                    new SortOptions
                    {
                        name = "id", sortOrder = OrderBy.DESC
                    }
                }
            };
            if (id != 0)
            {
                q.Filter = new List<FilterOptions>
                        {
                            new FilterOptions
                            {
                                ColumnName = "Id", ColumnValue = id.ToString(), ColumnPredicateOperator = PredicateOperator.Equal
                            }
                        };
            }
            return FindResultBy(q, id);
        }


        /// <summary>
        /// A present id becomes a one-item list and an absent one becomes null, so both forms reach
        /// the list overload.
        /// </summary>
        public ISimpleListResult<AutoKeyHistory> FindResultBy(SimpleQuery searchQuery, long? productId)
        {
            List<long> listedProductId = null;
            if (productId.HasValue)
            {
                listedProductId = new List<long>() { productId.Value };
            }
            return FindResultBy(searchQuery, listedProductId);
        }

        /// <summary>
        /// Copies page number, total and materialized items from FindBy into a list result and
        /// stops the span before returning.
        /// </summary>
        public virtual ISimpleListResult<AutoKeyHistory> FindResultBy(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {

            
            ISpan span = ApmHelper.GetSpan("HistoryLogic:FindResultBy");
            var data = new SimpleList<AutoKeyHistory>();
            var query = FindBy(_searchQuery);


            var temp = query.List.ToList();
            data.CurrentPage = query.CurrentPage;
            data.Total = query.Total;
            data.List = temp;

            var searchResult = new SimpleListResult<AutoKeyHistory>();
            searchResult.CurrentPage = data.CurrentPage;
            searchResult.Total = data.Total;
            searchResult.List = data.List;
            ApmHelper.StopSpan(span);

            return searchResult;
        }
        /// <summary>
        /// GetList applies the caller's filters, sort, CurrentPage and PageSize on top of the
        /// company restriction, so the query must not be null.
        /// </summary>
        public virtual SimpleList<AutoKeyHistory> FindBy(SimpleQuery _searchQuery)
        {
            ISpan span = ApmHelper.GetSpan("HistoryLogic:FindBy");
            IQueryable<AutoKeyHistory> queryable = _historyListViewHandler.GetQuery(x => x.CompanyId == _currentProfile.Company.Id);
            SimpleList<AutoKeyHistory> result = _historyListViewHandler.GetList(queryable, _searchQuery, _searchQuery.CurrentPage, _searchQuery.PageSize);
            ApmHelper.StopSpan(span);

            return result;
        }

        public Task<int> CreateAsync(AutoKeyHistory history)
        {
            return Task.FromResult(Create(history));
        }

        /// <summary>
        /// Create and Update save the record as given and return the handler's Save result
        /// unchanged.
        /// </summary>
        public int Create(AutoKeyHistory history)
        {
            return _historyListViewHandler.Save(Data.CreateUpdateMode.Add, history);
        }

        public int Update(AutoKeyHistory history)
        {
            return _historyListViewHandler.Save(Data.CreateUpdateMode.Update, history);
        }
    }
}

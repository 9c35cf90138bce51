/*
 * Reads and writes autokey history gallery records for the current profile's company through one
 * data handler, and turns paged gallery rows into result models that carry their child galleries.
 * The find calls funnel from the id and query overloads into FindResultBy, which copies the page
 * built by FindBy. FindBy picks the top-level rows by request platform, pages them, then loads the
 * children of that page in one extra lookup and groups them per parent. Delete and UnMerge change
 * a parent and its children through update saves rather than removing rows. The async methods wrap
 * the synchronous ones in completed tasks.
 */
using Elastic.Apm.Api;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Dallanix.Logic.Autokey
{
    public class HistoryGalleryLogic : IHistoryGalleryLogic
    {
        private readonly ISimpleDataHandler<AutoKeyHistoryGallery> _historyGalleryHandler;
        private readonly ICurrentProfile _currentProfile;
        private readonly IHistoryGalleryLogic _historyGalleryLogicImplementation;

        /// <summary>
        /// Every query in this class filters on _currentProfile.Company.Id, so the profile must
        /// have a company before any read, delete or unmerge.
        /// </summary>
        public HistoryGalleryLogic(ISimpleDataHandler<AutoKeyHistoryGallery> historyHandler, ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _historyGalleryHandler = historyHandler;
        }
        /// <summary>
        /// The async overloads do their work synchronously on the calling thread and return an
        /// already completed task.
        /// </summary>
        public virtual Task<ISimpleListResult<AutokeyHistoryGalleryResult>> FindResultByAsync(long id)
        {
            return Task.FromResult(FindResultBy(id));
        }

        public virtual Task<ISimpleListResult<AutokeyHistoryGalleryResult>> FindResultByAsync(SimpleQuery searchQuery, long? historyId)
        {
            return Task.FromResult(FindResultBy(searchQuery, historyId));
        }

        public virtual Task<ISimpleListResult<AutokeyHistoryGalleryResult>> FindResultByAsync(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {
            return Task.FromResult(FindResultBy(_searchQuery, id));
        }

        /// <summary>
        /// Builds a one-row query sorted by id descending. A non-zero id adds an equality filter on
        /// Id. With 0 there is no filter, so the single row returned is the first under that
        /// descending sort among the rows FindBy selects.
        /// </summary>
        public virtual ISimpleListResult<AutokeyHistoryGalleryResult> FindResultBy(long id)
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
        /// A present history id becomes a one-item list and an absent one becomes null, so both
        /// forms reach the list overload.
        /// </summary>
        public ISimpleListResult<AutokeyHistoryGalleryResult> FindResultBy(SimpleQuery searchQuery, long? historyId)
        {
            List<long> listedHistoryId = null;
            if (historyId.HasValue)
            {
                listedHistoryId = new List<long>() { historyId.Value };
            }
            return FindResultBy(searchQuery, listedHistoryId);
        }

        /// <summary>
        /// Copies the page number, total and materialized items from FindBy into a list result, and
        /// stops the tracing span before returning.
        /// </summary>
        public virtual ISimpleListResult<AutokeyHistoryGalleryResult> FindResultBy(SimpleQuery _searchQuery, IEnumerable<long> id = null)
        {

            
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:FindResultBy");
            var data = new SimpleList<AutokeyHistoryGalleryResult>();
            var query = FindBy(_searchQuery);


            var temp = query.List.ToList();
            data.CurrentPage = query.CurrentPage;
            data.Total = query.Total;
            data.List = temp;

            var searchResult = new SimpleListResult<AutokeyHistoryGalleryResult>();
            searchResult.CurrentPage = data.CurrentPage;
            searchResult.Total = data.Total;
            searchResult.List = data.List;
            ApmHelper.StopSpan(span);

            return searchResult;
        }
        /// <summary>
        /// Pages the top-level galleries with the caller's query, then attaches the live children
        /// of each gallery on the page.
        /// </summary>
        public virtual SimpleList<AutokeyHistoryGalleryResult> FindBy(SimpleQuery _searchQuery)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:FindBy");
            IQueryable<AutoKeyHistoryGallery> queryable = new List<AutoKeyHistoryGallery>().AsQueryable();

            var currentPlaform = HttpContext.Current.Request.GetPlatform();
            if (currentPlaform == Platform.dekstop || currentPlaform == Platform.mobile)
            {
                // Both branches keep live rows of the company that have no AutoKeyHistoryId and
                // are either parents or standalone rows with ParentId 0. On desktop or mobile
                // requests, only rows whose PlatformId is one of those two are also kept.
                queryable = _historyGalleryHandler.GetQuery(gallery => 
                gallery.CompanyId == _currentProfile.Company.Id &&
                !gallery.IsDeleted &&
                (gallery.IsParent || (!gallery.IsParent && gallery.ParentId == 0)) &&
                gallery.AutoKeyHistoryId == null &&
                (gallery.PlatformId == Platform.dekstop || gallery.PlatformId == Platform.mobile)
                );
            }
            else
            {
                queryable = _historyGalleryHandler.GetQuery(gallery => gallery.CompanyId == _currentProfile.Company.Id && !gallery.IsDeleted &&
                (gallery.IsParent || (!gallery.IsParent && gallery.ParentId == 0)) && gallery.AutoKeyHistoryId == null);
            }

           
            // GetList applies the caller's filters, sort and paging to the top-level query;
            // CurrentPage and PageSize are read from it, so the query must not be null.
            SimpleList<AutoKeyHistoryGallery> gallerys = _historyGalleryHandler.GetList(queryable, _searchQuery, _searchQuery.CurrentPage, _searchQuery.PageSize);
            var galleryIds = gallerys.List.Select(s => s.Id).ToList();
            // Children for the whole page come from one lookup. For example, page ids 5 and 9
            // fetch every live non-parent row whose ParentId is 5 or 9, and an empty page matches
            // nothing.
            var children = _historyGalleryHandler.FindList(gallery => gallery.CompanyId == _currentProfile.Company.Id && !gallery.IsDeleted &&
                (!gallery.IsParent) && galleryIds.Contains(gallery.ParentId));
            // Paging and Total come from the top-level query, so children are not counted in
            // Total.
            var result = new SimpleList<AutokeyHistoryGalleryResult>
            {
                CurrentPage = gallerys.CurrentPage,
                Total = gallerys.Total
            };
            var list = new List<AutokeyHistoryGalleryResult>();
            foreach (var gallery in gallerys.List)
            {
                // Each parent's children are ordered by No ascending, with a missing No sorted as
                // 0; for example, Nos 2, null, 1 come out as null, 1, 2.
                var m = new AutokeyHistoryGalleryResult()
                {
                    Id = gallery.Id,
                    Name = gallery.Name,
                    CompanyId = gallery.CompanyId,
                    CreatedBy = gallery.CreatedBy,
                    CreatedOn = gallery.CreatedOn,
                    ParentId = gallery.ParentId,
                    IsDeleted = gallery.IsDeleted,
                    Description = gallery.Description,
                    IsParent = gallery.IsParent,
                    No = gallery.No,
                    Status = gallery.Status,
                    Tags = gallery.Tags,
                    Guid = gallery.Guid,
                    ModifiedOn = gallery.ModifiedOn,
                    PlatformId = gallery.PlatformId,
                    AutoKeyHistoryId = gallery.AutoKeyHistoryId,
                    Children = children.Where(p => p.ParentId == gallery.Id).OrderBy(a => a.No.HasValue ? a.No.Value : 0).ToList()

                };
                list.Add(m);
            }
            result.List = list;
            ApmHelper.StopSpan(span);

            return result;
        }

        public Task<int> CreateAsync(AutoKeyHistoryGallery gallery)
        {
            return Task.FromResult(Create(gallery));
        }

        public Task<int> CreateAsync(AutoKeyHistoryGallery[] items)
        {
            return Task.FromResult(Create(items));
        }

        /// <summary>
        /// Saves in add mode and returns the handler's Save result unchanged; the array overload
        /// below does the same for several rows in one call.
        /// </summary>
        public int Create(AutoKeyHistoryGallery gallery)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:Create");

            var result = _historyGalleryHandler.Save(Data.CreateUpdateMode.Add, gallery);

            ApmHelper.StopSpan(span);
            return result;
        }

        public int Create(AutoKeyHistoryGallery[] items)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:Create");

            var result = _historyGalleryHandler.Save(Data.CreateUpdateMode.Add, items);
            
            ApmHelper.StopSpan(span);
            return result;
        }

        public int Update(params AutoKeyHistoryGallery[] gallery)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:Update");

            var result = _historyGalleryHandler.Save(Data.CreateUpdateMode.Update, gallery);

            ApmHelper.StopSpan(span);

            return result;
        }

        public Task<int> UpdateAsync(AutoKeyHistoryGallery[] items)
        {
            return Task.FromResult(Update(items));
        }


        /// <summary>
        /// The gallery itself is saved as an update with whatever fields the caller set; only its
        /// children are marked IsDeleted here. For a parent, its live children are saved before the
        /// parent, and only the parent save's result is returned.
        /// </summary>
        public int Delete(AutoKeyHistoryGallery gallery)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:Delete");
            if (gallery.IsParent)
            {
                var children = _historyGalleryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ParentId == gallery.Id && !c.IsDeleted).ToList();
                children.ForEach(a => a.IsDeleted = true);
                _historyGalleryHandler.Save(Data.CreateUpdateMode.Update, children.ToArray());
            }
            var result = _historyGalleryHandler.Save(Data.CreateUpdateMode.Update, gallery);

            ApmHelper.StopSpan(span);

            return result;

        }


        public virtual IList<AutoKeyHistoryGallery> GetHistoryGallery(long id)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:GetHistoryGallery");

            // Returns an empty list when the id is missing, deleted or belongs to another company.
            var result = _historyGalleryHandler.FindList(gallery => gallery.CompanyId == _currentProfile.Company.Id && !gallery.IsDeleted && gallery.Id == id);

            ApmHelper.StopSpan(span);

            return result;
        }

        public virtual IList<AutoKeyHistoryGallery> GetHistoryGallery(long[] ids)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:GetHistoryGallery");
            // A null or empty id array returns an empty list without querying.
            if (ids == null || ids.Length == 0)
            {
                ApmHelper.StopSpan(span);
                return new List<AutoKeyHistoryGallery>();
            }

            var result = _historyGalleryHandler.FindList(gallery => gallery.CompanyId == _currentProfile.Company.Id && !gallery.IsDeleted
            && ids.Contains(gallery.Id));

            ApmHelper.StopSpan(span);

            return result;
        }

        public virtual IList<AutoKeyHistoryGallery> GetHistoryGalleryFromHistory(long[] ids)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:GetHistoryGalleryFromHistory");
            if (ids == null || ids.Length == 0)
            {
                ApmHelper.StopSpan(span);
                return new List<AutoKeyHistoryGallery>();
            }
            // A null AutoKeyHistoryId is compared as -1, so rows without a history id match only
            // if the caller passes -1.
            var result = _historyGalleryHandler.FindList(gallery => gallery.CompanyId == _currentProfile.Company.Id &&
                            !gallery.IsDeleted
            && ids.Contains(gallery.AutoKeyHistoryId ?? -1)
            );

            ApmHelper.StopSpan(span);

            return result;
        }

        public Task<bool> UnMergeAsync(long parentId)
        {
            return Task.FromResult(UnMerge(parentId));
        }
        /// <summary>
        /// Turns a parent back into standalone galleries. The parent loses IsParent, and each live
        /// child gets ParentId 0; all of them are stamped with today's local date at midnight. It
        /// returns true even when no matching live parent exists.
        /// </summary>
        public bool UnMerge(long parentId)
        {
            ISpan span = ApmHelper.GetSpan("HistoryGalleryLogic:UnMerge");
            try
            {
                var parent = _historyGalleryHandler.Find(a => a.CompanyId == _currentProfile.Company.Id
                        && a.Id == parentId
                        && a.IsParent
                        && !a.IsDeleted);
                if (parent != null)
                {
                    var currentDate = DateTime.Now.Date;
                    parent.IsParent = false;
                    parent.ModifiedOn = currentDate;
                    var children =  _historyGalleryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ParentId == parent.Id && !c.IsDeleted).ToList();
                    children.ForEach(a => { a.ParentId = 0; a.ModifiedOn = currentDate; });

                    // Children are saved only when the parent save returns a positive result;
                    // otherwise they keep pointing at the parent.
                    if (_historyGalleryHandler.Save(Data.CreateUpdateMode.Update, parent) > 0)
                    {
                        _historyGalleryHandler.Save(Data.CreateUpdateMode.Update, children.ToArray());
                    }
                }
                ApmHelper.StopSpan(span);

                return true;
            }
            catch (Exception ex)
            {
                ApmHelper.StopSpan(span);

                // Any failure surfaces as a plain Exception whose message is the original message
                // prefixed with "Unmerge error : ", without the original attached as
                // InnerException.
                throw new Exception("Unmerge error : " + ex.Message);
            }
        }
    }
}

/*
 * Turns an entity query into one list page. The search query filters and sorts the rows; when it
 * is null, the rows only pass through SimpleQueryExtensions.Sort with a null argument. The total
 * is counted on the filtered query before paging, so it covers every matching row.
 */
using System.Linq;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.SimpleModel;

namespace Dallanix.Data.Handlers
{
    public class SimpleDataHandler<T> : DataHandler<T>, ISimpleDataHandler<T> where T : class
    {
        public SimpleDataHandler(InvoicingEntities context)
            : base(context)
        {
        }

        public SimpleList<T> GetList(IQueryable<T> query, SimpleQuery searchQuery, int? currentPage, int? pageSize)
        {
            var filtered = searchQuery != null ? searchQuery.Filter(query) : SimpleQueryExtensions.Sort(query, null);
            var result = new SimpleList<T>
            {
                Query = filtered,
                Total = filtered.Count(),
                CurrentPage = currentPage ?? 1
            };
            if (currentPage.HasValue && pageSize.HasValue)
            {
                // Pages are 1-based: page 3 with size 20 skips 40 rows and returns rows 41 to 60.
                result.List = filtered.Skip((currentPage.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            else
            {
                result.List = filtered.ToList();
            }
            return result;
        }
    }
}

using System.Linq;
using Dallanix.Data.Models.SimpleModel;

namespace Dallanix.Data
{
    /// <summary>
    /// A data handler that also pages a query for the simple list screens.
    /// </summary>
    public interface ISimpleDataHandler<T> : IDataHandler<T> where T : class
    {
        /// <summary>
        /// Applies the query's filters and sorting to the given rows and returns the requested
        /// page with the total count. Without a page number or size every row is returned.
        /// </summary>
        SimpleList<T> GetList(IQueryable<T> query, SimpleQuery searchQuery, int? currentPage, int? pageSize);
    }
}

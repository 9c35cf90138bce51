using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Data.Models.SimpleModel
{
    /// <summary>
    /// One page of rows with the total count of the whole query.
    /// </summary>
    public class SimpleList<T>
    {
        public IQueryable<T> Query { get; set; }

        public int Total { get; set; }

        public int CurrentPage { get; set; }

        public IEnumerable<T> List { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Dallanix.Data;

namespace Core.Helpers
{
    /// <summary>
    /// Paging, column filters, sorting and a date range sent by a list screen.
    /// </summary>
    public class SimpleQuery
    {
        public int? CurrentPage { get; set; }

        public int? PageSize { get; set; }

        public List<FilterOptions> Filter { get; set; }

        public List<SortOptions> SortBy { get; set; }

        public DataRange Range { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}

using Dallanix.Logic.Interfaces;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// General Return For API style List.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SimpleListResult<T> : ISimpleListResult<T>
    {
        /// <summary>
        /// Constructor set default as database True.
        /// </summary>
        public SimpleListResult()
        {
            // Results count as coming from the database unless a caller sets IsDB to false, for
            // example for a search-index source.
            IsDB = true;
        }

        /// <summary>
        /// total from searching condition.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// CurrentPage is data's current page  that include in List
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Object List in generic type.
        /// </summary>
        public IEnumerable<T> List { get; set; }

        /// <summary>
        /// Is Get data from Database or Elasticsearch .
        /// </summary>
        public bool IsDB
        {
            // Setting IsDB to false marks the data as coming from another source such as
            // Elasticsearch.
            set; get;
        }
    }
}

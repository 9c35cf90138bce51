/*
 * Holds one page of journal results: the total match count, the page number and that page's
 * journal entries.
 */
using Dallanix.Logic.Interfaces.GeneralLedger;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class JournalListResult : IJournalListResult
    {
        /// <summary>
        /// Starts CurrentPage at 1, so pages count from one unless a caller sets another value.
        /// </summary>
        public JournalListResult()
        {
            CurrentPage = 1;
        }
        public int Total
        {
            get;
            set;
        }

        public int CurrentPage
        {
            get;
            set;
        }

        public IEnumerable<IJournalResult> List
        {
            get; set;
        }
    }
}

using System.Linq;
using Core.Helpers;

namespace Dallanix.Data.Extensions
{
    public static class JournalEntryQueryExtensions
    {
        /// <summary>
        /// Applies the query's StartDate and EndDate to the document date (whole days), then its
        /// column filters and sort options.
        /// </summary>
        public static IQueryable<JournalEntry> JournalEntryFilter(this SimpleQuery query, IQueryable<JournalEntry> source)
        {
            if (query.StartDate.HasValue)
            {
                var start = query.StartDate.Value.Date;
                source = source.Where(j => j.DocumentDate >= start);
            }
            if (query.EndDate.HasValue)
            {
                var end = query.EndDate.Value.Date.AddDays(1);
                source = source.Where(j => j.DocumentDate < end);
            }
            return Handlers.Documents.SimpleQueryExtensions.Filter(query, source);
        }
    }
}

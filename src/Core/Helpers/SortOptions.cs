/*
 * One sort key of a SimpleQuery: a column name and a direction.
 */
namespace Core.Helpers
{
    public class SortOptions
    {
        public string name { get; set; }

        public OrderBy sortOrder { get; set; }
    }
}

/*
 * The direction in which a SortOptions sorts its named column.
 */
namespace Core.Helpers
{
    public enum OrderBy
    {
        ASC,
        DESC,
        Desc,
        Descending
    }
}

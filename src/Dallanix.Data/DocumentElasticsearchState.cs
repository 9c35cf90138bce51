/*
 * Enum with no named members; any value it holds is a cast integer.
 */
namespace Dallanix.Data
{
    public enum DocumentElasticsearchState
    {
    }
}

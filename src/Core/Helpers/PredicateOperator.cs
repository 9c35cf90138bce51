/*
 * The comparison a FilterOptions makes between its column and value.
 */
namespace Core.Helpers
{
    public enum PredicateOperator
    {
        Equal,
        Equals,
        IsEqualTo,
        OR
    }
}

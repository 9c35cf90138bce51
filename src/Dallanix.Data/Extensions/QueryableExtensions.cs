/*
 * Adds the Where filter only when condition is true; otherwise returns the query unchanged.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Data.Extensions
{
    public static class QueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
        {
            return condition ? query.Where(predicate) : query;
        }
    }
}

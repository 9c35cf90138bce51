using System;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Data
{
    public static class QueryableConditionExtensions
    {
        /// <summary>
        /// Adds the predicate to the query only when the condition holds.
        /// </summary>
        public static IQueryable<T> AddCondition<T>(this IQueryable<T> query, Func<bool> condition, Expression<Func<T, bool>> predicate)
        {
            return condition() ? query.Where(predicate) : query;
        }
    }
}

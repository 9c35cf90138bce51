/*
 * Builds expression trees by reflection. Filter combines Predicate, which turns each filter option
 * into an equality test and groups the tests by bracket markers, with Sort, which chains OrderBy
 * and ThenBy calls. Property lookup, value conversion and parameter wrapping are shared helpers
 * used by the filter path and by WhereEqual and WhereIdIn. Nothing executes here; each public
 * method returns a query or an expression for the provider to translate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Dallanix.Data.Handlers.Documents
{
    /// <summary>
    /// Turns the column filters and sort options of a query into LINQ on the rows. Column names
    /// match public properties regardless of case; a column that matches no property is left
    /// out. Values reach the database as parameters.
    /// </summary>
    public static class SimpleQueryExtensions
    {
        /// <summary>
        /// Column names, matched regardless of case, that open and close an OR group instead of
        /// naming a property.
        /// </summary>
        private const string BracketStart = "bracketstart";
        private const string BracketEnd = "bracketend";

        /// <summary>
        /// Applies the query's filters and then its sort options to the rows. Without a sort
        /// option that matches a property, rows are sorted by Id descending when T has an Id, so
        /// that the result can be paged.
        /// </summary>
        public static IQueryable<T> Filter<T>(this SimpleQuery query, IQueryable<T> source)
        {
            if (source == null)
            {
                // A null source gives null rather than an empty query.
                return null;
            }
            var predicate = Predicate<T>(query.Filter);
            if (predicate != null)
            {
                source = source.Where(predicate);
            }
            return Sort(source, query.SortBy);
        }

        /// <summary>
        /// Conditions between a bracketstart and a bracketend column are joined with OR; all
        /// other conditions and groups are joined with AND. Null when nothing applies.
        /// </summary>
        public static Expression<Func<T, bool>> Predicate<T>(IEnumerable<FilterOptions> filters)
        {
            if (filters == null)
            {
                return null;
            }
            // A single parameter is shared by every condition so that they can all be combined
            // into one lambda.
            var parameter = Expression.Parameter(typeof(T), "x");
            Expression body = null;
            List<Expression> group = null;
            foreach (var filter in filters)
            {
                // A null column name is treated as empty, which matches no marker and no property,
                // so that filter is skipped.
                var name = filter.ColumnName ?? string.Empty;
                if (string.Equals(name, BracketStart, StringComparison.OrdinalIgnoreCase))
                {
                    group = new List<Expression>();
                    continue;
                }
                if (string.Equals(name, BracketEnd, StringComparison.OrdinalIgnoreCase))
                {
                    if (group != null && group.Count > 0)
                    {
                        // For example, Status=1, bracketstart, Type=A, Type=B, bracketend gives
                        // x.Status == 1 && (x.Type == A || x.Type == B). An empty group adds
                        // nothing.
                        body = And(body, group.Aggregate(Expression.OrElse));
                    }
                    group = null;
                    continue;
                }
                var condition = Condition(parameter, filter);
                if (condition == null)
                {
                    continue;
                }
                if (group != null)
                {
                    group.Add(condition);
                }
                else
                {
                    body = And(body, condition);
                }
            }
            // A group still open at the end is closed and ANDed in as well.
            if (group != null && group.Count > 0)
            {
                body = And(body, group.Aggregate(Expression.OrElse));
            }
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        /// <summary>
        /// Sorts by the options in order; falls back to Id descending as described on Filter.
        /// </summary>
        public static IQueryable<T> Sort<T>(IQueryable<T> source, IEnumerable<SortOptions> sortBy)
        {
            var sorted = false;
            if (sortBy != null)
            {
                foreach (var sort in sortBy)
                {
                    var property = FindProperty(typeof(T), sort.name);
                    if (property == null)
                    {
                        continue;
                    }
                    // Any sort order other than ASC sorts descending. The first matching option
                    // uses OrderBy and later ones use ThenBy, so earlier options take priority.
                    source = OrderBy(source, property, sort.sortOrder != Core.Helpers.OrderBy.ASC, sorted);
                    sorted = true;
                }
            }
            if (!sorted)
            {
                var id = FindProperty(typeof(T), "Id");
                if (id != null)
                {
                    // A type without an Id property is returned unsorted.
                    source = OrderBy(source, id, true, false);
                }
            }
            return source;
        }

        /// <summary>
        /// The rows whose property equals the value, e.g. CompanyId equal to a company's id.
        /// </summary>
        public static IQueryable<T> WhereEqual<T>(IQueryable<T> source, string propertyName, object value)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var property = FindProperty(typeof(T), propertyName);
            // propertyName must name a property of T. The value is converted to that property's
            // type; for example, the string "3" becomes 3 for an int property.
            var condition = Expression.Equal(Expression.Property(parameter, property), Parameter(ConvertValue(value, property.PropertyType), property.PropertyType));
            return source.Where(Expression.Lambda<Func<T, bool>>(condition, parameter));
        }

        /// <summary>
        /// The rows whose Id is one of the ids.
        /// </summary>
        public static IQueryable<T> WhereIdIn<T>(IQueryable<T> source, List<long> ids)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var property = Expression.Property(parameter, FindProperty(typeof(T), "Id"));
            // The list is embedded as a constant, which EF translates into an IN list; T's Id must
            // be a long for Contains to bind.
            var contains = Expression.Call(Expression.Constant(ids), typeof(List<long>).GetMethod("Contains"), property);
            return source.Where(Expression.Lambda<Func<T, bool>>(contains, parameter));
        }

        public static PropertyInfo FindProperty(Type type, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var property = type.GetProperty(name, flags);
            if (property == null && type.IsInterface)
            {
                // Type.GetProperty does not search inherited interfaces, so properties declared on
                // a base interface are found here, in GetInterfaces order.
                property = type.GetInterfaces().Select(i => i.GetProperty(name, flags)).FirstOrDefault(p => p != null);
            }
            return property;
        }

        private static Expression Condition(ParameterExpression parameter, FilterOptions filter)
        {
            var property = FindProperty(parameter.Type, filter.ColumnName);
            if (property == null)
            {
                return null;
            }
            // ObjectValue takes precedence over ColumnValue when both are set, and every filter
            // becomes an equality test.
            var value = ConvertValue(filter.ObjectValue ?? filter.ColumnValue, property.PropertyType);
            return Expression.Equal(Expression.Property(parameter, property), Parameter(value, property.PropertyType));
        }

        private static object ConvertValue(object value, Type propertyType)
        {
            if (value == null)
            {
                return null;
            }
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            // Nullable property types are unwrapped, so a value of the underlying type passes
            // through unchanged.
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var text = value as string;
            if (type.IsEnum)
            {
                // Text is parsed by member name ignoring case, and a number maps to the member
                // with that value.
                return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            // Any other value goes through Convert.ChangeType with the invariant culture, so "1.5"
            // reads the same under every locale; a value that cannot convert throws.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static Expression Parameter(object value, Type type)
        {
            // The value is stored in a field of a QueryValue of the property's exact type, so both
            // operands of the comparison match. EF reads the field like a captured variable and
            // sends a parameter instead of an inline literal.
            var holder = Activator.CreateInstance(typeof(QueryValue<>).MakeGenericType(type));
            holder.GetType().GetField("Value").SetValue(holder, value);
            return Expression.Field(Expression.Constant(holder), "Value");
        }

        private static Expression And(Expression left, Expression right)
        {
            // When there is no condition yet, the new one becomes the whole body.
            return left == null ? right : Expression.AndAlso(left, right);
        }

        private static IQueryable<T> OrderBy<T>(IQueryable<T> source, PropertyInfo property, bool descending, bool thenBy)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var selector = Expression.Lambda(Expression.Property(parameter, property), parameter);
            var methodName = thenBy
                ? (descending ? "ThenByDescending" : "ThenBy")
                : (descending ? "OrderByDescending" : "OrderBy");
            // Picks the Queryable overload with two parameters (source and key selector, with no
            // comparer) and closes it over T and the property type.
            var method = typeof(Queryable).GetMethods()
                .Single(m => m.Name == methodName && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), property.PropertyType);
            return (IQueryable<T>)method.Invoke(null, new object[] { source, selector });
        }

        private class QueryValue<TValue>
        {
            public TValue Value;
        }
    }
}

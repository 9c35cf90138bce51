using System;
using System.Collections.Generic;
using System.Linq;
using Nest;

namespace Dallanix.Elasticsearch.Handlers
{
    /// <summary>Query parts shared by the contact and product handlers.</summary>
    internal static class ESQuery
    {
        /// <summary>The field name NEST gives a model property (camel case).</summary>
        public static string FieldName(string propertyName)
        {
            return char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
        }

        /// <summary>
        /// One term filter per column filter of option whose column names a property of T (ignoring
        /// case); text properties are matched on their keyword sub-field. Other columns are left out.
        /// </summary>
        public static List<Func<QueryContainerDescriptor<T>, QueryContainer>> ColumnFilters<T>(SimpleQuery option) where T : class
        {
            var filters = new List<Func<QueryContainerDescriptor<T>, QueryContainer>>();
            if (option == null || option.Filter == null)
            {
                return filters;
            }
            var properties = typeof(T).GetProperties();
            foreach (var filter in option.Filter)
            {
                if (string.IsNullOrEmpty(filter.ColumnName))
                {
                    continue;
                }
                var property = properties.FirstOrDefault(p => string.Equals(p.Name, filter.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    continue;
                }
                var field = FieldName(property.Name) + (property.PropertyType == typeof(string) ? ".keyword" : string.Empty);
                var value = filter.ObjectValue ?? filter.ColumnValue;
                filters.Add(q => q.Term(field, value));
            }
            return filters;
        }

        /// <summary>Everything for empty text, otherwise a prefix-of-phrase match on the given fields.</summary>
        public static QueryContainer Text<T>(QueryContainerDescriptor<T> q, string text, params string[] fields) where T : class
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return q.MatchAll();
            }
            return q.MultiMatch(m => m
                .Type(TextQueryType.PhrasePrefix)
                .Fields(fields.Select(f => (Field)f).ToArray())
                .Query(text.Trim()));
        }
    }
}

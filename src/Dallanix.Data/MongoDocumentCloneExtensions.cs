using System.Linq;
using Dallanix.Data.Mongo;

namespace Dallanix.Data
{
    public static class MongoDocumentCloneExtensions
    {
        /// <summary>
        /// A new TResult (usually a result class derived from the document's class) holding a copy
        /// of every property value of the document that TResult can take.
        /// </summary>
        public static TResult CloneAndUpCast<TResult>(this IMongoDocument document) where TResult : new()
        {
            var result = new TResult();
            if (document == null)
            {
                return result;
            }
            var targetProperties = typeof(TResult).GetProperties()
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name);
            foreach (var property in document.GetType().GetProperties())
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                if (targetProperties.TryGetValue(property.Name, out var target) && target.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    target.SetValue(result, property.GetValue(document));
                }
            }
            return result;
        }
    }
}

using System.Linq;

namespace Dallanix.Logic.Helpers
{
    public static class MappingEntitiesHelper
    {
        /// <summary>
        /// Copies every public readable property of source to the public writable property of the
        /// same name on destination when the value fits that property's type, and returns destination.
        /// Properties with no counterpart are left as they are.
        /// </summary>
        public static TDestination MappingData<TSource, TDestination>(this TSource source, TDestination destination)
        {
            if (source == null || destination == null)
            {
                return destination;
            }

            var destinationProperties = destination.GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name);

            foreach (var sourceProperty in source.GetType().GetProperties())
            {
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                if (!destinationProperties.TryGetValue(sourceProperty.Name, out var destinationProperty))
                {
                    continue;
                }

                if (!destinationProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    continue;
                }

                destinationProperty.SetValue(destination, sourceProperty.GetValue(source));
            }

            return destination;
        }
    }
}

using System;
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

                var value = sourceProperty.GetValue(source);
                if (!destinationProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    // A whole number fits a whole-number property of another width (a card's int
                    // BankId in its result's long BankId) when it is in that property's range.
                    var destinationType = WholeNumberType(destinationProperty.PropertyType);
                    if (value == null || WholeNumberType(sourceProperty.PropertyType) == null || destinationType == null)
                    {
                        continue;
                    }
                    try
                    {
                        value = Convert.ChangeType(value, destinationType);
                    }
                    catch (OverflowException)
                    {
                        continue;
                    }
                }

                destinationProperty.SetValue(destination, value);
            }

            return destination;
        }

        private static Type WholeNumberType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var code = Type.GetTypeCode(type);
            return !type.IsEnum && code >= TypeCode.SByte && code <= TypeCode.UInt64 ? type : null;
        }
    }
}

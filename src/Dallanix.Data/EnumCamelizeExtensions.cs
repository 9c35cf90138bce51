using System;

namespace Dallanix.Data
{
    public static class EnumCamelizeExtensions
    {
        /// <summary>
        /// The enum member's name with its first letter in lower case, e.g. WorkWithWht gives
        /// "workWithWht".
        /// </summary>
        public static string ToCamelize(this Enum value)
        {
            var name = value.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}

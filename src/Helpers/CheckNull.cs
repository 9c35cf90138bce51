using System;

namespace Dallanix.Logic.Helpers
{
    public static class CheckNull
    {
        /// <summary>
        /// The value itself; a null value throws.
        /// </summary>
        public static T IsNotNull<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return value;
        }
    }
}

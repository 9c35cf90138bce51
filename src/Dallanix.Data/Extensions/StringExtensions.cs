/*
 * Reverses a string char by char; a null value throws on ToCharArray.
 */
using System;

namespace Dallanix.Data.Extensions
{
    public static class StringExtensions
    {
        public static string ReverseString(this string value)
        {
            char[] chars = value.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}

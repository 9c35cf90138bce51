/*
 * Reverses a string by reversing its char array, so "abc" becomes "cba".
 */
using System;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.Extensions
{
    public static class StringHelper
    {
        public static string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}

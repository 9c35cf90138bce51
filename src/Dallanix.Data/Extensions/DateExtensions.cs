/*
 * First and last day of a date's month, at midnight, with Kind Unspecified.
 */
using System;

namespace Dallanix.Data.Extensions
{
    public static class DateExtensions
    {
        public static DateTime FirstDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastDayOfMonth(this DateTime date)
        {
            // DaysInMonth covers leap years: a leap February gives day 29.
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }
    }
}

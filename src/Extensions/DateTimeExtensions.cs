/*
 * Date helpers for inclusive range checks and for moving a date to the first or last millisecond
 * of its calendar day.
 */
using System;

namespace Dallanix.Logic.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool IsInRange(this DateTime currentDate, DateTime beginDate, DateTime endDate)
        {
            return currentDate >= beginDate
                && currentDate <= endDate;
        }

        public static DateTime EndOfDay(this DateTime date)
        {
            // The new value has Unspecified kind whatever the input's kind was.
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);
        }

        public static DateTime StartOfDay(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 00, 00, 00, 00);
        }

    }
}

/*
 * Converts a query's range choice into an inclusive start and end timestamp. The current-period
 * options are measured from the local clock, and the others from the query's Year, Month, Day or
 * explicit dates. DeletableQuery only carries an id, a period and an optional serial.
 */
using Core.Extensions;
using Dallanix.Logic.Models;
using System;

namespace Dallanix.Logic.Extensions
{
	public static class SimpleQueryExtensions
	{
		public static Tuple<DateTime, DateTime> ToDateRange(this SimpleQuery self)
		{
			var now = DateTime.Now;
			var fromDate = now;
			var toDate = now;
			switch (self.Range)
			{
				case Data.DataRange.All:
					toDate = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 23, 59, 59, 999);
					// Month counts months ending with the current one, so Month 3 starts on the
					// first day of the month two months back.
					fromDate = new DateTime(toDate.AddMonths((self.Month - 1) * -1).Year, toDate.AddMonths((self.Month - 1) * -1).Month, 1, 0, 0, 0);
					break;
				// Select Month
				case Data.DataRange.MonthToDate:
					fromDate = new DateTime(self.Year, self.Month, 1, 0, 0, 0);
					// Ends one second before the next month starts, at 23:59:59 rather than at the
					// .999 used by All and Day.
					toDate = fromDate.AddMonths(1).AddSeconds(-1);
					break;
				case Data.DataRange.MonthNow:
					fromDate = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
					toDate = fromDate.AddMonths(1).AddSeconds(-1);
					break;
				case Data.DataRange.Year:
					fromDate = new DateTime(self.Year, 1, 1, 0, 0, 0);
					toDate = fromDate.AddMonths(12).AddSeconds(-1);
					break;
				case Data.DataRange.YearToDate:
					fromDate = new DateTime(now.Year, 1, 1, 0, 0, 0);
					toDate = fromDate.AddMonths(12).AddSeconds(-1);
					break;
				case Data.DataRange.YearNow:
					// An explicit StartDate and EndDate each override the current calendar year on
					// their own.
					fromDate = self.StartDate.HasValue ? self.StartDate.Value : new DateTime(now.Year, 1, 1, 0, 0, 0);
					toDate = self.EndDate.HasValue ? self.EndDate.Value : fromDate.AddMonths(12).AddSeconds(-1);
					break;
				case Data.DataRange.Day:
					// Day counts days ending today, so Day 7 starts at midnight six days ago.
					fromDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays((self.Day - 1) * -1);
					toDate = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59, 999);
					break;
				default:
					fromDate = new DateTime(now.Year, 1, 1, 0, 0, 0);
					toDate = fromDate.AddMonths(12).AddSeconds(-1);
					break;
			}
			return new Tuple<DateTime, DateTime>(fromDate, toDate);
		}
	}

	public class DeletableQuery
	{
		public long Id { get; set; }

		public int Month { get; set; }

		public int Year { get; set; }

		public long? DocumentSerial { get; set; }
	}
}

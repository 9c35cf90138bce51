/*
 * Extends the income statement with a second, comparison period. The base constructor first fills
 * Title, Period and PeriodShortFormat for the main range. When useCompare is true, this
 * constructor then swaps in a comparative title, replaces Period with a short undated label, and
 * builds one compact header per range for column headings. Revenue and Expenses are declared again
 * here with AccountingReportModelCompare items, so through this type they hide the base lists.
 * These new lists are never set here and start null, while the empty lists the base created can
 * only be reached through a ProfitAndLossReport reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class ProfitAndLossReportCompare : ProfitAndLossReport
    {
        public ProfitAndLossReportCompare(
            FilterBy filterBy,
            DateTime beginDate,
            DateTime endDate,
            bool useCompare,
            DateTime beginDateCompare,
            DateTime endDateCompare
        ) : base(
            filterBy,
            beginDate,
            endDate
        )
        {
            // If useCompare is false, the comparison dates are unused, Title and Period keep the
            // base values, and both header strings stay null.
            if (useCompare)
            {
                _setTitleCompare();
                // This must run after the base constructor, because it overwrites the dated Period
                // that the base wrote; PeriodShortFormat is left as the base set it.
                _setPeriodCompare(filterBy);
                HeaderDate = _getHeaderPeriod(beginDate, endDate);
                HeaderDateCompare = _getHeaderPeriod(beginDateCompare, endDateCompare);
            }
        }

        public List<AccountingReportModelCompare> Revenue { get; set; }
        public List<AccountingReportModelCompare> Expenses { get; set; }
        /// <summary>
        /// The comparison totals, differences and percentages are plain stored values that the
        /// caller fills; none is computed here.
        /// </summary>
        public decimal TotalRevenueCompare { get; set; }
        public decimal TotalExpensesCompare { get; set; }
        public decimal NetProfitCompare { get; set; }
        public decimal TotalRevenueDifference { get; set; }
        public decimal TotalExpensesDifference { get; set; }
        public decimal NetProfitDifference { get; set; }
        public decimal TotalRevenueDifferencePercent { get; set; }
        public decimal TotalExpensesDifferencePercent { get; set; }
        public decimal NetProfitDifferencePercent { get; set; }
        public string HeaderDate { get; set; }
        public string HeaderDateCompare { get; set; }

        protected void _setTitleCompare()
        {
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            if (culture == "th")
            {
                Title = "งบกำไรขาดทุนเปรียบเทียบ";
            }
            else
            {
                Title = "Comparative Income Statement";
            }
        }

        protected void _setPeriodCompare(FilterBy filterBy)
        {
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            // Only All, PeriodYear, Month and Quarter get a label, and it names the kind of period
            // without any dates.
            switch (filterBy)
            {
                case FilterBy.All:
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับปีงบประมาณ");
                    }
                    else
                    {
                        Period = string.Format("For the fiscal year");
                    }
                    break;
                case FilterBy.PeriodYear:
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับระยะเวลา 1 ปี");
                    }
                    else
                    {
                        Period = string.Format("For the year");
                    }
                    break;
                case FilterBy.Month:
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับงวดเดือน");
                    }
                    else
                    {
                        Period = string.Format("For the month");
                    }
                    break;
                case FilterBy.Quarter:
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับไตรมาส");
                    }
                    else
                    {
                        Period = string.Format("For the quarter");
                    }
                    break;
                case FilterBy.Range:
                case FilterBy.RangeHour:
                case FilterBy.DayFull:
                case FilterBy.RangeDate:
                case FilterBy.Week:
                case FilterBy.Day:
                // Range, Day, the other listed values and any unlisted value all set Period to an
                // empty string rather than leaving it null.
                default:
                    Period = string.Format("");
                    break;
            }
        }

        /// <summary>
        /// Picks the shortest form that stays unambiguous, using abbreviated month names from the
        /// current culture. 1 to 31 January 2024 gives "1 - 31 Jan 2024"; 15 January to 10 March
        /// 2024 gives "15 Jan - 10 Mar 2024"; 15 December 2023 to 10 January 2024 gives "15 Dec
        /// 2023 - 10 Jan 2024".
        /// </summary>
        private string _getHeaderPeriod(DateTime beginDate, DateTime endDate)
        {
            // The year is checked too, so the same month in different years falls through to the
            // full form.
            if (beginDate.Month == endDate.Month && beginDate.Year == endDate.Year)
            {
                string month_name = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(endDate.Month);
                return string.Format("{0} - {1} {2} {3}", beginDate.Day, endDate.Day, month_name, endDate.Year);
            }

            // Reached only when the months differ within one year, so one shared year at the end
            // is enough.
            if (beginDate.Year == endDate.Year)
            {
                string begin_month_name = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(beginDate.Month);
                string end_month_name = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(endDate.Month);
                return string.Format("{0} {1} - {2} {3} {4}", beginDate.Day, begin_month_name, endDate.Day, end_month_name, endDate.Year);
            }

            string begin_month_name_2 = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(beginDate.Month);
            string end_month_name_2 = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(endDate.Month);
            return string.Format("{0} {1} {2} - {3} {4} {5}", beginDate.Day, begin_month_name_2, beginDate.Year, endDate.Day, end_month_name_2, endDate.Year);


        }
    }
}

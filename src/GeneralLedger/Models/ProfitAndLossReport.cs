/*
 * Builds the header and holds the sections of an income statement over a date range. The
 * constructor sets the title from the current UI language, creates empty Revenue and Expenses
 * lists, and then formats a period label and a compact "begin_to_end" string from the filter and
 * both dates. ProfitAndLossReportCompare runs this constructor first and may then overwrite Title
 * and Period, so this class must fill them before the subclass body runs. TotalRevenue,
 * TotalExpenses and NetProfit are plain properties; nothing here computes them from the lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class ProfitAndLossReport
    {

        public string Title { get; set; }
        public string Period { get; set; }
        public string PeriodShortFormat { get; set; }
        public string CompanyName { get; set; }
        public List<AccountingReportModel> Revenue { get; set; }
        public List<AccountingReportModel> Expenses { get; set; }

        public decimal TotalRevenue { get; set; }
        public decimal TotalExpenses { get; set; }
        public decimal NetProfit { get; set; }

        public ProfitAndLossReport(
            FilterBy filterBy,
            DateTime beginDate,
            DateTime endDate
        )
        {
            // The title is set before the period; neither depends on the other, but both must be
            // done before a subclass constructor overwrites them.
            _setTitle();
            Revenue = new List<AccountingReportModel>();
            Expenses = new List<AccountingReportModel>();
            _setPeriod(filterBy, beginDate, endDate);
        }
        protected void _setPeriod(FilterBy filterBy, DateTime beginDate, DateTime endDate)
        {
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            switch (filterBy)
            {
                // All shows both dates in full, for example 1 January 2024 to 31 December 2024
                // gives the short form "01012024_to_31122024".
                case FilterBy.All:
                    string months_begin_date = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(beginDate.Month);
                    string month_end_date = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับปีงบประมาณ ตั้งแต่วันที่ {0} {1} {2} - {3} {4} {5}", beginDate.Day, months_begin_date, beginDate.Year, endDate.Day, month_end_date, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("For the fiscal year {0} {1} {2} - {3} {4} {5}", beginDate.Day, months_begin_date, beginDate.Year, endDate.Day, month_end_date, endDate.Year);
                    }
                    PeriodShortFormat = string.Format("{0}_to_{1}", beginDate.ToString("ddMMyyyy"), endDate.ToString("ddMMyyyy"));
                    break;
                // beginDate is ignored here: the label always spans 1 January to 31 December of
                // endDate's year, and the format string reuses argument {2} for both years.
                case FilterBy.PeriodYear:
                    string year = endDate.Year.ToString();
                    string month_begin = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(1);
                    string month_end = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(12);
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับระยะเวลา 1 ปี ตั้งแต่วันที่ 1 {0} {2} - 31 {1} {2}", month_begin, month_end, year);
                    }
                    else
                    {
                        Period = string.Format("For the year 1 {0} {2} - 31 {1} {2}", month_begin, month_end, year);
                    }
                    // The short form is the literal 31 followed by endDate's month and year, with
                    // no "_to_" part; endDate 31 December 2024 gives "31122024".
                    PeriodShortFormat = string.Format("{0}{1}", 31, endDate.ToString("MMyyyy"));
                    break;
                case FilterBy.Month:
                    int year2 = endDate.Year;
                    int month_number2 = endDate.Month;
                    string month_period2 = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month_number2);
                    // Only endDate's month is used; date1 is its first day and date2 its last,
                    // found by adding a month and going back a day. endDate 14 April 2023 gives
                    // "01042023_to_30042023", and beginDate is ignored.
                    var date1 = new DateTime(year2, month_number2, 1);
                    var date2 = date1.AddMonths(1).AddDays(-1);
                    if (culture == "th")
                    {
                        Period = string.Format("สำหรับงวดเดือน ตั้งแต่วันที่ 1 - {0} {1} {2}", date2.Day, month_period2, year2);
                    }
                    else
                    {
                        Period = string.Format("For the month 1 - {0} {1} {2}", date2.Day, month_period2, year2);
                    }
                    PeriodShortFormat = string.Format("{0}_to_{1}", date1.ToString("ddMMyyyy"), date2.ToString("ddMMyyyy"));
                    break;
                case FilterBy.Quarter:
                    string months_quarter_begin_date = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(beginDate.Month);
                    string month_quarter_end_date = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        // The label always starts on day 1 of beginDate's month and shows only
                        // endDate's year, while the short form below uses both dates exactly.
                        Period = string.Format("สำหรับไตรมาส ตั้งแต่วันที่ 1 {0} - {1} {2} {3}", months_quarter_begin_date, endDate.Day, month_quarter_end_date, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("For the quarter 1 {0} - {1} {2} {3}", months_quarter_begin_date, endDate.Day, month_quarter_end_date, endDate.Year);
                    }
                    PeriodShortFormat = string.Format("{0}_to_{1}", beginDate.ToString("ddMMyyyy"), endDate.ToString("ddMMyyyy"));
                    break;
                // Range and Day share one branch and show both dates in full, each with its own
                // year.
                case FilterBy.Range:
                case FilterBy.Day:
                    string months_begin_date2 = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(beginDate.Month);
                    string month_end_date2 = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        Period = string.Format("ตั้งแต่วันที่ {0} {1} {2} - {3} {4} {5}", beginDate.Day, months_begin_date2, beginDate.Year, endDate.Day, month_end_date2, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("From {0} {1} {2} - {3} {4} {5}", beginDate.Day, months_begin_date2, beginDate.Year, endDate.Day, month_end_date2, endDate.Year);
                    }
                    PeriodShortFormat = string.Format("{0}_to_{1}", beginDate.ToString("ddMMyyyy"), endDate.ToString("ddMMyyyy"));
                    break;
                // Any other filter value leaves Period and PeriodShortFormat null.
                default:
                    break;
            }
        }


        protected void _setTitle()
        {
            // Only a language of "th" gives the Thai title; every other language gets English.
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            if (culture == "th")
            {
                Title = "งบกำไรขาดทุน";
            }
            else
            {
                Title = "Income Statement";
            }
        }
    }
}

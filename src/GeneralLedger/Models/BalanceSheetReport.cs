/*
 * Builds the header and holds the sections of a balance sheet. The constructor picks the title
 * from the current UI language, creates empty Assets, Liabilities and Equity lists, and then turns
 * the filter and end date into an "as at" period label plus a compact date string. The totals are
 * plain properties, so whoever fills the lists must also set them. Only a two-letter language of
 * "th" gives Thai text; every other language gets English text, with month names still taken from
 * the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class BalanceSheetReport
    {
        public string Title { get; set; }
        public string Period { get; set; }
        public string PeriodShortFormat { get; set; }
        public string CompanyName { get; set; }

        public List<AccountingReportModel> Assets { get; set; }
        public List<AccountingReportModel> Liabilities { get; set; }
        public List<AccountingReportModel> Equity { get; set; }

        /// <summary>
        /// None of the four totals is computed here; TotalLiabilitiesWithEquity is stored on its
        /// own and is not derived from the other two.
        /// </summary>
        public decimal TotalAssets { get; set; }

        public decimal TotalLiabilities { get; set; }
        public decimal TotalEquity { get; set; }

        public decimal TotalLiabilitiesWithEquity { get; set; }

        public BalanceSheetReport(
            FilterBy filterBy,
            DateTime endDate
        )
        {
            _setTitle();

            // The lists start empty rather than null, so callers can add rows straight away.
            Assets = new List<AccountingReportModel>();
            Liabilities = new List<AccountingReportModel>();
            Equity = new List<AccountingReportModel>();
            _setPeriod(filterBy, endDate);
        }

        protected void _setTitle()
        {
            // Lower-cased two-letter ISO language of the current thread culture, for example "th"
            // for th-TH.
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            if (culture == "th")
            {
                Title = "งบแสดงฐานะการเงิน";
            }
            else
            {
                Title = "Balance Sheet";
            }
        }

        protected void _setPeriod(FilterBy filterBy, DateTime endDate)
        {
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            switch (filterBy)
            {
                case FilterBy.All:
                    // DateTime.Year is always the Gregorian year, even under a Thai culture, while
                    // the month name comes from that culture.
                    string year_all = endDate.Year.ToString();
                    string month_all = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    string day_month_all = endDate.Day.ToString();
                    if (culture == "th")
                    {
                        Period = string.Format("สิ้นสุด ณ วันที่ {0} {1} {2}", day_month_all, month_all, year_all);
                    }
                    else
                    {
                        Period = string.Format("As at {0} {1} {2}", day_month_all, month_all, year_all);
                    }
                    // Every handled case writes endDate as ddMMyyyy, for example 5 March 2024
                    // gives "05032024".
                    PeriodShortFormat = string.Format("{0}", endDate.ToString("ddMMyyyy"));
                    break;
                case FilterBy.PeriodYear:
                    string year_period = endDate.Year.ToString();
                    // The label is fixed at day 31 of month 12 in endDate's year, whatever
                    // endDate's own day and month are; the short format below still uses the
                    // actual endDate.
                    string months_period = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(12);
                    if (culture == "th")
                    {
                        Period = string.Format("สิ้นสุด ณ วันที่ 31 {0} {1}", months_period, year_period);
                    }
                    else
                    {
                        Period = string.Format("As at 31 {0} {1}", months_period, year_period);
                    }
                    PeriodShortFormat = string.Format("{0}", endDate.ToString("ddMMyyyy"));
                    break;
                case FilterBy.Month:
                    int year_period_month = endDate.Year;
                    int month_number = endDate.Month;

                    string month_period_month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month_number);

                    // The last day of the month is found by taking the first of the month, adding
                    // one month and going back one day: endDate 10 February 2024 gives 1 February,
                    // then 1 March, then 29 February. The label therefore reads "As at 29 February
                    // 2024", while PeriodShortFormat stays "10022024".
                    var date7 = new DateTime(year_period_month, month_number, 1);
                    var date9 = date7.AddMonths(1).AddDays(-1);
                    if (culture == "th")
                    {
                        Period = string.Format("สิ้นสุด ณ วันที่ {0} {1} {2}", date9.Day, month_period_month, year_period_month);
                    }
                    else
                    {
                        Period = string.Format("As at {0} {1} {2}", date9.Day, month_period_month, year_period_month);
                    }
                    PeriodShortFormat = string.Format("{0}", endDate.ToString("ddMMyyyy"));
                    break;
                case FilterBy.Quarter:
                    // The quarter label shows endDate as given; no quarter end is computed.
                    string months_quarter = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        Period = string.Format("ไตรมาส สิ้นสุด ณ วันที่ {0} {1} {2}", endDate.Day, months_quarter, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("For the quarter as at {0} {1} {2}", endDate.Day, months_quarter, endDate.Year);
                    }
                    PeriodShortFormat = string.Format("{0}", endDate.ToString("ddMMyyyy"));
                    break;
                // Range and Day share one branch and show endDate as given.
                case FilterBy.Range:
                case FilterBy.Day:
                    string months_def = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        Period = string.Format("สิ้นสุด ณ วันที่ {0} {1} {2}", endDate.Day, months_def, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("As at {0} {1} {2}", endDate.Day, months_def, endDate.Year);
                    }
                    PeriodShortFormat = string.Format("{0}", endDate.ToString("ddMMyyyy"));
                    break;
                // Any other filter value leaves Period and PeriodShortFormat null.
                default:
                    break;
            }
        }
    }
}

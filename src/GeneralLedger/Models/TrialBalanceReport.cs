/*
 * Builds the header and holds the account trees of a trial balance. Everything happens in the
 * constructor: it picks the title from the current UI language, creates five empty lists of
 * ChartOfAccountItem trees, and writes an "as at" period label from the filter and end date, using
 * the same rules as the balance sheet. Unlike the other reports, it never sets PeriodShortFormat,
 * which stays null. The three debit and credit total pairs are plain properties for the caller to
 * fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class TrialBalanceReport
    {
        public string Title { get; set; }
        public string Period { get; set; }
        public string PeriodShortFormat { get; set; }
        public string CompanyName { get; set; }

        public List<ChartOfAccountItem> Assets { get; set; }

        public List<ChartOfAccountItem> Liabilities { get; set; }

        public List<ChartOfAccountItem> Equity { get; set; }

        public List<ChartOfAccountItem> Revenue { get; set; }

        public List<ChartOfAccountItem> Expenses { get; set; }

        /// <summary>
        /// Three debit and credit total pairs, stored as given; nothing here adds them up from the
        /// lists.
        /// </summary>
        public decimal TotalDebit { get; set; }

        public decimal TotalCredit { get; set; }

        public decimal TotalDebit2 { get; set; }

        public decimal TotalCredit2 { get; set; }

        public decimal TotalDebit3 { get; set; }

        public decimal TotalCredit3 { get; set; }

        public TrialBalanceReport(FilterBy filterBy, DateTime endDate)
        {
            // The language is read once and used for both the title and the period label.
            string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            if (culture == "th")
            {
                Title = "งบทดลอง";
            }
            else
            {
                Title = "Trial balance";
            }
            // All five lists start empty, so callers can add account trees without null checks.
            this.Assets = new List<ChartOfAccountItem>();
            this.Liabilities = new List<ChartOfAccountItem>();
            this.Equity = new List<ChartOfAccountItem>();
            this.Revenue = new List<ChartOfAccountItem>();
            this.Expenses = new List<ChartOfAccountItem>();
            switch (filterBy)
            {
                case FilterBy.All:
                    // The year is Gregorian even under a Thai culture; only the month name follows
                    // the culture.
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
                    break;
                case FilterBy.PeriodYear:
                    string year_period = endDate.Year.ToString();
                    // The label is fixed at 31 of month 12 in endDate's year, whatever endDate's
                    // day and month are.
                    string months_period = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(12);
                    if (culture == "th")
                    {
                        Period = string.Format("สิ้นสุด ณ วันที่ 31 {0} {1}", months_period, year_period);
                    }
                    else
                    {
                        Period = string.Format("As at 31 {0} {1}", months_period, year_period);
                    }
                    break;
                case FilterBy.Month:
                    int year_period_month = endDate.Year;
                    int month_number = endDate.Month;
                    string month_period_month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month_number);
                    // The last day of the month comes from the first of the month, plus one month,
                    // minus one day: endDate 3 February 2023 gives "As at 28 February 2023".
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
                    break;
                case FilterBy.Quarter:
                    // The quarter label shows endDate as given; no quarter end is worked out.
                    string months_quarter = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(endDate.Month);
                    if (culture == "th")
                    {
                        Period = string.Format("ไตรมาส สิ้นสุด ณ วันที่ {0} {1} {2}", endDate.Day, months_quarter, endDate.Year);
                    }
                    else
                    {
                        Period = string.Format("For the quarter as at {0} {1} {2}", endDate.Day, months_quarter, endDate.Year);
                    }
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
                    break;
                // Any other filter value leaves Period null.
                default:
                    break;
            }
        }
    }
}

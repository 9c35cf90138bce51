/*
 * Holds a balance sheet for one end date and, optionally, a second date to compare against, with
 * line lists per section plus totals, differences and percent differences for each side. The
 * constructor passes the filter and end date to the base report. When comparison is on, it swaps
 * in a comparative title, builds an as-at header for each date from the current culture and blanks
 * Period. The compare values and totals are only held here; nothing in this class computes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class BalanceSheetReportCompare : BalanceSheetReport
    {
        public BalanceSheetReportCompare(
            FilterBy filterBy
            , DateTime endDate
            , bool useCompare
            , DateTime endDateCompare) : base(filterBy, endDate)
        {
            // Without useCompare, the base title and Period stay as the base constructor set them,
            // both header dates stay null, and endDateCompare is ignored.
            if (useCompare)
            {
                _setTitleCompare();
                HeaderDate = _getHeaderPeriod(endDate);
                HeaderDateCompare = _getHeaderPeriod(endDateCompare);
                // Blanked once both dated headers are set.
                Period = "";
            }
        }
        public List<AccountingReportModelCompare> Assets { get; set; } = new List<AccountingReportModelCompare>();
        public List<AccountingReportModelCompare> Liabilities { get; set; } = new List<AccountingReportModelCompare>();
        public List<AccountingReportModelCompare> Equity { get; set; } = new List<AccountingReportModelCompare>();
        public decimal TotalAssetsCompare { get; set; }
        public decimal TotalLiabilitiesCompare { get; set; }
        public decimal TotalEquityCompare { get; set; }
        public decimal TotalLiabilitiesWithEquityCompare { get; set; }
        public decimal TotalAssetsDifference { get; set; }
        public decimal TotalLiabilitiesDifference { get; set; }
        public decimal TotalEquityDifference { get; set; }
        public decimal TotalLiabilitiesWithEquityDifference { get; set; }
        public decimal TotalAssetsDifferencePercent { get; set; }
        public decimal TotalLiabilitiesDifferencePercent { get; set; }
        public decimal TotalEquityDifferencePercent { get; set; }
        public decimal TotalLiabilitiesWithEquityDifferencePercent { get; set; }
        public string HeaderDate { get; set; }
        public string HeaderDateCompare { get; set; }

        protected void _setTitleCompare()
        {
            // The test uses the current culture's two-letter language code, so a Thai culture of
            // any region gets the Thai title and every other culture gets the English one.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "th")
            {
                Title = "งบแสดงฐานะการเงินเปรียบเทียบ";
            }
            else
            {
                Title = "Comparative Balance Sheet";
            }
        }
        private string _getHeaderPeriod(DateTime endDate)
        {
            // Builds the label from the day, the culture's abbreviated month name and
            // endDate.Year. For example, Day 5 and Month 3 in an English culture give "As at 5
            // Mar" and then the year. The month name follows the current culture even on the
            // English branch, while the year is always the Gregorian number, never a culture
            // calendar year.
            string currentLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            string year = endDate.Year.ToString();
            string month = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(endDate.Month);
            string day = endDate.Day.ToString();
            if (currentLanguage == "th")
            {
                return $"ณ วันที่ {day} {month} {year}";
            }
            else
            {
                return $"As at {day} {month} {year}";
            }
        }
    }

    public class AccountingReportModelCompare : AccountingReportModel
    {
        /// <summary>
        /// Value for the comparison date; like Difference and DifferencePercent, it is only stored
        /// here.
        /// </summary>
        public decimal ValueCompare { get; set; }
        public decimal Difference { get; set; }
        public decimal DifferencePercent { get; set; }
        /// <summary>
        /// Child lines use the compare type too, so every level of a nested tree keeps the
        /// comparison columns.
        /// </summary>
        public List<AccountingReportModelCompare> Children { get; set; }
    }
}

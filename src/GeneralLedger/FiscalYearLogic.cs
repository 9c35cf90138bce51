/*
 * Works out fiscal-year boundaries for the current profile's company, either from stored
 * FiscalYear records or from the period setting's year-end month and day, and uses calendar years
 * when there is no setting. A year ends at 23:59:59 on the configured day, clamped to the month's
 * length, where day 0 means the last day. It begins on the day after the previous year's end, but
 * never before the company opening date. GetMonthsInFiscalYears splits a range of years into
 * monthly begin/end windows using the same rules. GetCurrentFiscalYear falls back to a computed
 * year when no record is marked current.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class FiscalYearLogic : IFiscalYearLogic
    {
        private ICurrentProfile _currentProfile;

        private IDataHandler<FiscalYear> _fiscalYearDataHandler;

        private IPeriodSettingLogic _periodSettingLogic;

        public FiscalYearLogic(ICurrentProfile currentProfile, IDataHandler<FiscalYear> fiscalYearDataHandler,
            IPeriodSettingLogic periodSettingLogic)
        {
            _currentProfile = currentProfile;
            _fiscalYearDataHandler = fiscalYearDataHandler;
            _periodSettingLogic = periodSettingLogic;
        }

        public FiscalYear GetFiscalYear(DateTime transactionDate)
        {
            // Both bounds are inclusive; the result is null when no stored year covers the date.
            return _fiscalYearDataHandler.Find(f => f.CompanyId == _currentProfile.Company.Id
                && transactionDate >= f.BeginPeriod && transactionDate <= f.EndPeriod);
        }

        public FiscalYear GetFiscalYear(int year)
        {
            // The lookup uses the calendar year of EndPeriod, so a fiscal year ending in March
            // 2024 counts as year 2024.
            var fiscalYear = _fiscalYearDataHandler.Find(f => f.CompanyId == _currentProfile.Company.Id
                && f.EndPeriod.Year == year);
            if (fiscalYear == null)
            {
                // The year built below is only returned, not saved.
                fiscalYear = new FiscalYear();
                var periodSetting = _periodSettingLogic.Get();
                if (periodSetting != null)
                {
                    fiscalYear.CompanyId = _currentProfile.Company.Id;
                    // Example: month 2 and day 30 in 2023 give min(28, 30) = 28, which is Feb 28
                    // 2023 23:59:59; day 0 gives the same date.
                    fiscalYear.EndPeriod = new DateTime(year, periodSetting.FisaclYearMonthEnd,
                      periodSetting.FisaclYearDayEnd == 0 ? DateTime.DaysInMonth(year, periodSetting.FisaclYearMonthEnd) : Math.Min(DateTime.DaysInMonth(year, periodSetting.FisaclYearMonthEnd), periodSetting.FisaclYearDayEnd), 23, 59, 59);
                    // Example: an end of Jun 30 2024 23:59:59 plus one day is Jul 1 2024, one year
                    // back is Jul 1 2023, and .Date drops the time to midnight.
                    fiscalYear.BeginPeriod = fiscalYear.EndPeriod.AddDays(1).AddYears(-1).Date;
                    // Clipping to the opening date makes the company's first fiscal year shorter
                    // than twelve months.
                    if (fiscalYear.BeginPeriod < periodSetting.OpeningCompanyDate)
                    {
                        fiscalYear.BeginPeriod = periodSetting.OpeningCompanyDate;
                    }
                }
                else
                {
                    fiscalYear.CompanyId = _currentProfile.Company.Id;
                    // With no period setting, the fiscal year is the calendar year.
                    fiscalYear.EndPeriod = new DateTime(year, 12, 31, 23, 59, 59);
                    fiscalYear.BeginPeriod = new DateTime(year, 01, 01, 00, 00, 00);
                }
            }

            return fiscalYear;
        }

        /// <summary>
        /// Every year is computed from the setting and stored records are not consulted; the
        /// setting is read once, and the list is empty when beginYear &gt; endYear.
        /// </summary>
        public List<FiscalYear> GetFiscalYears(int beginYear, int endYear)
        {
            var periodSetting = _periodSettingLogic.Get();
            List<FiscalYear> results = new List<FiscalYear>();
            for (int i = beginYear; i <= endYear; i++)
            {
                FiscalYear fiscalYear = new FiscalYear();
                if (periodSetting != null)
                {
                    fiscalYear.CompanyId = _currentProfile.Company.Id;
                    fiscalYear.EndPeriod = new DateTime(i, periodSetting.FisaclYearMonthEnd, 
                        periodSetting.FisaclYearDayEnd == 0 ? DateTime.DaysInMonth(i, periodSetting.FisaclYearMonthEnd) : Math.Min(DateTime.DaysInMonth(i, periodSetting.FisaclYearMonthEnd), periodSetting.FisaclYearDayEnd), 23, 59, 59);
                    fiscalYear.BeginPeriod = fiscalYear.EndPeriod.AddDays(1).AddYears(-1).Date;
                    if (fiscalYear.BeginPeriod < periodSetting.OpeningCompanyDate)
                    {
                        fiscalYear.BeginPeriod = periodSetting.OpeningCompanyDate;
                    }
                }
                else
                {
                    fiscalYear.CompanyId = _currentProfile.Company.Id;
                    fiscalYear.EndPeriod = new DateTime(i, 12, 31, 23, 59, 59);
                    fiscalYear.BeginPeriod = new DateTime(i, 01, 01, 00, 00, 00);
                }

                results.Add(fiscalYear);
            }

            return results;
        }

        public List<BeginDateEndDateMonth> GetMonthsInFiscalYears(long companyId, int startingYear, int endingYear)
        {
            var periodSetting = _periodSettingLogic.Get(companyId);

            int fisaclYearDayEnd;
            int fisaclYearMonthEnd;
            int fiscalYearEnd;
            DateTime openingCompanyDate;
            DateTime endDateInStartYear;
            if (periodSetting != null)
            {
                fisaclYearDayEnd = periodSetting.FisaclYearDayEnd;
                fisaclYearMonthEnd = periodSetting.FisaclYearMonthEnd;
                // fiscalYearEnd is the day-of-month cut-off that each monthly window below ends
                // on.
                fiscalYearEnd = periodSetting.FisaclYearDayEnd;
                openingCompanyDate = periodSetting.OpeningCompanyDate;
                // This uses the same clamp as GetFiscalYear: day 0 or a day past the month's end
                // becomes the month's last day.
                endDateInStartYear = new DateTime(startingYear, periodSetting.FisaclYearMonthEnd,
                                periodSetting.FisaclYearDayEnd == 0 ? DateTime.DaysInMonth(startingYear, periodSetting.FisaclYearMonthEnd) :
                                DateTime.DaysInMonth(startingYear, periodSetting.FisaclYearMonthEnd) < fisaclYearDayEnd
                                ? DateTime.DaysInMonth(startingYear, periodSetting.FisaclYearMonthEnd) : periodSetting.FisaclYearDayEnd, 23, 59, 59);
            }
            else
            {
                // Without a setting, the year ends on December 31 and the opening date is January
                // 1 of startingYear.
                fisaclYearDayEnd = 00;
                fisaclYearMonthEnd = 12;
                fiscalYearEnd = endingYear;
                openingCompanyDate = new DateTime(startingYear, 01, 01, 00, 00, 00);
                endDateInStartYear = new DateTime(startingYear, 12, 31, 23, 59, 59);
            }

            // When the year ends mid-year, this start falls in the previous calendar year; for
            // example, an end of Jun 30 2023 gives a start of Jul 1 2022, so the months begin in
            // 2022.
            DateTime startDateInStartYear = endDateInStartYear.AddDays(1).AddYears(-1).StartOfDay();
            if (startDateInStartYear < openingCompanyDate)
            {
                startDateInStartYear = openingCompanyDate;
            }

            // Enumerable.Range throws on a negative count, so that case returns an empty list
            // instead.
            if (endingYear - startDateInStartYear.Year + 1 < 0)
            {
                return new List<BeginDateEndDateMonth>();
            }
            // The last window emitted is the one for the fiscal year-end month in endingYear.
            DateTime endDate = new DateTime(endingYear, fisaclYearMonthEnd, fisaclYearDayEnd == 0 ? DateTime.DaysInMonth(endingYear, fisaclYearMonthEnd) :
                DateTime.DaysInMonth(endingYear, fisaclYearMonthEnd) < fisaclYearDayEnd ? DateTime.DaysInMonth(endingYear, fisaclYearMonthEnd) : fisaclYearDayEnd, 23, 59, 59);

            return Enumerable.Range(startDateInStartYear.Year, endingYear - startDateInStartYear.Year + 1)
                    .SelectMany(yearIndex =>
                    {
                        int beginIndexMonth = 1;
                        int endMonth = 12;
                        // Only the first year starts after January, at the start month, and only
                        // the final year stops before December, at the end month.
                        if (yearIndex == startDateInStartYear.Year && startDateInStartYear.Month > 1)
                        {
                            beginIndexMonth = startDateInStartYear.Month;
                        }
                        if (yearIndex == endDate.Year && endDate.Month < 12)
                        {
                            endMonth = endDate.Month;
                        }
                        return Enumerable.Range(beginIndexMonth, endMonth - beginIndexMonth + 1)
                         .SelectMany(monthIndex =>
                         {
                             int daysInMonth = DateTime.DaysInMonth(yearIndex, monthIndex);
                             // Example: a cut-off of 30 in February 2024 gives min(29, 30) = 29,
                             // so the window ends on Feb 29 23:59:59.
                             DateTime endDay = new DateTime(yearIndex, monthIndex, fiscalYearEnd == 0 ? daysInMonth :
                                daysInMonth < fiscalYearEnd ? daysInMonth : fiscalYearEnd, 23, 59, 59);
                             DateTime previousMonth = new DateTime(yearIndex, monthIndex, 1).AddMonths(-1);
                             int daysInPreviousMonth = DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month);
                             // Adding the clamped cut-off to the first day of the previous month
                             // lands on the day after that month's cut-off. For example, April
                             // with cut-off 15 gives Mar 1 + 15 = Mar 16, so the window runs from
                             // Mar 16 to Apr 15; with day 0, March gives Feb 1 + 29 = Mar 1 in
                             // 2024.
                             DateTime beginDay = previousMonth.AddDays(fiscalYearEnd == 0 ? daysInPreviousMonth :
                                Math.Min(daysInPreviousMonth, fiscalYearEnd)).StartOfDay();
                             // The first window is clipped to the opening date, like the year
                             // start.
                             if (beginDay < openingCompanyDate)
                             {
                                 beginDay = openingCompanyDate;
                             }

                             // A single-element list is returned so that SelectMany flattens the
                             // months into one list.
                             return new List<BeginDateEndDateMonth>()
                                    {
                                        new BeginDateEndDateMonth()
                                    {
                                        BeginDate = beginDay,
                                        EndDate = endDay

                                    }};

                         });
                    })
                    .ToList();
        }

        /// <summary>
        /// This overload uses the current profile's company.
        /// </summary>
        public List<BeginDateEndDateMonth> GetMonthsInFiscalYears(int startingYear, int endingYear)
        {
            return this.GetMonthsInFiscalYears(_currentProfile.Company.Id, startingYear, endingYear);
        }

        public FiscalYear GetCurrentFiscalYear()
        {
            // Only a record whose status is Current matches, not one whose dates cover today.
            var fiscalYear = _fiscalYearDataHandler.Find(f => f.CompanyId == _currentProfile.Company.Id
                && (f.Status == FiscalYearStatus.Current));
            if (fiscalYear == null)// There are no exist finacial year in system, so will create the new one for current calendar year.
            {
                fiscalYear = GetFiscalYear(DateTime.Now.Year);
            }
            return fiscalYear;
        }

        /// <summary>
        /// The stored Current record is set Inactive and saved before the new year is added with
        /// status Current, so the Current lookup no longer matches the old record. The new year
        /// comes from GetFiscalYear for the present calendar year.
        /// </summary>
        private FiscalYear CreateFiscalYear()
        {
            var activeFiscalYear = _fiscalYearDataHandler.Find(f => f.CompanyId == _currentProfile.Company.Id
                && (f.Status == FiscalYearStatus.Current));

            if (activeFiscalYear != null)
            {
                activeFiscalYear.Status = FiscalYearStatus.Inactive;
                _fiscalYearDataHandler.Save(CreateUpdateMode.Update, activeFiscalYear);
            }

            var fiscalYear = GetFiscalYear(DateTime.Now.Year);

            if (fiscalYear != null)
            {
                fiscalYear.CreatedOn = DateTime.Now;
                fiscalYear.CompanyId = _currentProfile.Company.Id;
                fiscalYear.Status = FiscalYearStatus.Current;
                _fiscalYearDataHandler.Save(CreateUpdateMode.Add, fiscalYear);
            }
            return fiscalYear;
        }
    }
}

/*
 * Keeps one period setting per company and keeps that company's active fiscal year in line with
 * it. CreateUpdate either edits the company's stored setting in place or adds the given one. It
 * then derives the fiscal year end from the argument's year, month and day, where day 0 means the
 * last day of the month, and sets it to 23:59:59. The begin date is one year before the following
 * day, moved forward to the opening date if that is later. The active fiscal year is edited, or a
 * new active one is added if none exists.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.GeneralLedger.Interfaces;
using System;

namespace Dallanix.Logic.GeneralLedger
{
    public class PeriodSettingLogic : IPeriodSettingLogic
    {
        #region Dependencies

        private ICurrentProfile _currentProfile;
        private IDataHandler<PeriodSetting> _periodSettingDataHandler;
        private IDataHandler<FiscalYear> _fiscalYearDataHandler;

        #endregion

        #region Cosntructor

        public PeriodSettingLogic(
            ICurrentProfile currentProfile,
            IDataHandler<PeriodSetting> periodSettingDataHandler,
            IDataHandler<FiscalYear> fiscalYearDataHandler
            )
        {
            _currentProfile = currentProfile;
            _periodSettingDataHandler = periodSettingDataHandler;
            _fiscalYearDataHandler = fiscalYearDataHandler;
        }

        #endregion

        #region Methods

        public PeriodSetting Get()
        {
            return Get(_currentProfile.Company.Id);
        }

        /// <summary>
        /// Find returns whatever the handler gives when no setting matches, and CreateUpdate treats
        /// null as "none yet".
        /// </summary>
        public PeriodSetting Get(long companyId)
        {
            var periodSettingCurrentProfile = _periodSettingDataHandler.Find(p => p.CompanyId == companyId);
            return periodSettingCurrentProfile;
        }

        public bool CreateUpdate(PeriodSetting periodSetting)
        {
            // The lookup uses the profile's company, not periodSetting.CompanyId, so a setting can
            // only be written for the current company.
            var periodSettingCurrentProfile = Get();
            var rowAffected = 0;
            if (periodSettingCurrentProfile != null)
            {
                // Only the opening date, the three fiscal-end parts and the modified stamps are
                // copied; other fields of the argument are ignored on edit.
                periodSettingCurrentProfile.OpeningCompanyDate = periodSetting.OpeningCompanyDate;
                periodSettingCurrentProfile.FisaclYearDayEnd = periodSetting.FisaclYearDayEnd;
                periodSettingCurrentProfile.FisaclYearMonthEnd = periodSetting.FisaclYearMonthEnd;
                periodSettingCurrentProfile.FisaclYearEnd = periodSetting.FisaclYearEnd;
                periodSettingCurrentProfile.Modifiedby = _currentProfile.User.Id;
                periodSettingCurrentProfile.Modifiedon = DateTime.Now;
                rowAffected = _periodSettingDataHandler.Save(CreateUpdateMode.Edit, periodSettingCurrentProfile);
            }
            else
            {
                // Any CompanyId on the argument is overwritten with the profile's company before
                // it is added.
                periodSetting.CompanyId = _currentProfile.Company.Id;
                periodSetting.Createdon = DateTime.Now;
                periodSetting.Modifiedby = _currentProfile.User.Id;
                periodSetting.Modifiedon = DateTime.Now;
                rowAffected = _periodSettingDataHandler.Save(CreateUpdateMode.Add, periodSetting);
            }
            // BeginPeriod EndPeriod need to be created

            var fiscalYear = _fiscalYearDataHandler.Find(f => f.CompanyId == _currentProfile.Company.Id && f.Status == FiscalYearStatus.Active);

            if (fiscalYear != null)
            {
                // Values come from the argument, not the stored row. For example, year 2024, month
                // 2, day 0 uses DaysInMonth = 29 and gives 2024-02-29 23:59:59. A month or day
                // outside the calendar makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                var endFiscalPeriodSetting = new DateTime(periodSetting.FisaclYearEnd, periodSetting.FisaclYearMonthEnd, periodSetting.FisaclYearDayEnd == 0 ? DateTime.DaysInMonth(periodSetting.FisaclYearEnd, periodSetting.FisaclYearMonthEnd): periodSetting.FisaclYearDayEnd).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                fiscalYear.EndPeriod = endFiscalPeriodSetting;
                // Continuing the example, AddDays(1) gives 2024-03-01 23:59:59, AddYears(-1) gives
                // 2023-03-01, and Date drops the time, giving 2023-03-01 00:00.
                fiscalYear.BeginPeriod = fiscalYear.EndPeriod.AddDays(1).AddYears(-1).Date;
                // For a company opened mid-year, the first fiscal year is shortened to start at
                // the opening date.
                if (fiscalYear.BeginPeriod < periodSetting.OpeningCompanyDate)
                {
                    fiscalYear.BeginPeriod = periodSetting.OpeningCompanyDate;
                }
                // The fiscal year save result is not checked and does not affect the return value.
                _fiscalYearDataHandler.Save(CreateUpdateMode.Edit, fiscalYear);
            }
            else
            {
                // This uses the same end-date rule as the edit branch, so both branches give
                // identical periods for the same input.
                var endFiscalPeriodSetting = new DateTime(periodSetting.FisaclYearEnd, periodSetting.FisaclYearMonthEnd, periodSetting.FisaclYearDayEnd == 0 ? DateTime.DaysInMonth(periodSetting.FisaclYearEnd, periodSetting.FisaclYearMonthEnd) : periodSetting.FisaclYearDayEnd).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                var newFiscalYear = new FiscalYear
                {
                    CompanyId = _currentProfile.Company.Id,
                    CreatedOn = DateTime.Now,
                    Status = FiscalYearStatus.Active,
                    EndPeriod = endFiscalPeriodSetting,
                    BeginPeriod = endFiscalPeriodSetting.AddDays(1).AddYears(-1).Date
                };
                if (newFiscalYear.BeginPeriod < periodSetting.OpeningCompanyDate)
                {
                    newFiscalYear.BeginPeriod = periodSetting.OpeningCompanyDate;
                }
                _fiscalYearDataHandler.Save(CreateUpdateMode.Add, newFiscalYear);
            }

            // True reflects only the period setting save; it does not show whether the fiscal year
            // save succeeded.
            return rowAffected > 0;
        }
        #endregion
    }
}

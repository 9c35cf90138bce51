/*
 * Declares lookups returning a FiscalYear for one year or the current year, FiscalYear lists for a
 * range of years, and BeginDateEndDateMonth lists, optionally for a given companyId.
 */
using Dallanix.Data;
using Dallanix.Logic.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger.Interfaces
{
    public interface IFiscalYearLogic
    {
        FiscalYear GetFiscalYear(int year);

        FiscalYear GetCurrentFiscalYear();

        List<FiscalYear> GetFiscalYears(int beginYear, int endYear);

        List<BeginDateEndDateMonth> GetMonthsInFiscalYears(int startingYear, int endingYear);

        List<BeginDateEndDateMonth> GetMonthsInFiscalYears(long companyId, int startingYear, int endingYear);
    }
}

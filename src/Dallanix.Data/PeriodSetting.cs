using System;

namespace Dallanix.Data
{
    /// <summary>
    /// A company's fiscal year end (FisaclYearDayEnd 0 means the last day of the month) and its
    /// opening date.
    /// </summary>
    public partial class PeriodSetting
    {
        public long CompanyId { get; set; }
        public DateTime OpeningCompanyDate { get; set; }
        public int FisaclYearDayEnd { get; set; }
        public int FisaclYearMonthEnd { get; set; }
        public int FisaclYearEnd { get; set; }
        public DateTime Createdon { get; set; }
        public DateTime Modifiedon { get; set; }
        public long Modifiedby { get; set; }
    }
}

/*
 * A company's fiscal year: its begin and end period, status and creation time; status Current is
 * the same value as Active.
 */
using System;

namespace Dallanix.Data
{
    public partial class FiscalYear
    {
        public long CompanyId { get; set; }
        public DateTime BeginPeriod { get; set; }
        public DateTime EndPeriod { get; set; }
        public FiscalYearStatus Status { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}

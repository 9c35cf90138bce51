/*
 * Paged payroll results, at summary level (IPayroll) and detail level (IPayrollDetail). Both carry
 * salary and net totals, and both start on page 1.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Total and the two sums are set separately from List, so they can cover rows beyond the
    /// current page.
    /// </summary>
    public class PayrollListListResult : ISimpleListResult
    {
        public PayrollListListResult()
        {
            CurrentPage = 1;
        }

        public IEnumerable<IPayroll> List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal SalaryTotal { get; set; }
        public decimal NetTotal { get; set; }

    }

    /// <summary>
    /// Same shape as the list result, but with payroll detail rows.
    /// </summary>
    public class PayrollDetailListResult : ISimpleListResult
    {
        public PayrollDetailListResult()
        {
            CurrentPage = 1;
        }

        public IEnumerable<IPayrollDetail> List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal SalaryTotal { get; set; }
        public decimal NetTotal { get; set; }
    }
}

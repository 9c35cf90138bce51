/*
 * Maps one company's payroll for a StartDate to EndDate period, with its net total, optional
 * payment date and soft-delete flag, and reaches its detail rows through the PayrollDetail
 * collection.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class Payroll : IPayroll
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public PayrollStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime? DatePayment { get; set; }
        public decimal NetTotal { get; set; }
        public bool IsDelete { get; set; }
        public bool IsMigrate { get; set; }

        public virtual ICollection<PayrollDetail> PayrollDetail { get; set; }

        /// <summary>
        /// Status as its number under PayrollStatus, e.g. Paid gives 7.
        /// </summary>
        public int StatusInt
        {
            get { return (int)Status; }
        }
    }
}

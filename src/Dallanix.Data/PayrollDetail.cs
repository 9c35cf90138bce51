/*
 * Maps one employee's line in a payroll: names, earnings such as salary, overtime and bonus,
 * deductions and an optional Amount. PayrollId ties the line back to its Payroll.
 */
namespace Dallanix.Data
{
    public partial class PayrollDetail : IPayrollDetail
    {
        public long Id { get; set; }
        public long PayrollId { get; set; }
        public PayrollDetailStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }
        public string EmployeeFirstNameForeign { get; set; }
        public string EmployeeLastNameForeign { get; set; }
        public decimal Salary { get; set; }
        public decimal Overtime { get; set; }
        public decimal Commission { get; set; }
        public decimal Bonus { get; set; }
        public decimal Allowance { get; set; }
        public decimal Cola { get; set; }
        public decimal MedicalExpense { get; set; }
        public decimal Accommodation { get; set; }
        public decimal DirectorRemuneration { get; set; }
        public decimal OtherAddition { get; set; }
        public decimal Advance { get; set; }
        public decimal SocialSecurityValue { get; set; }
        public decimal OtherDeduction { get; set; }
        public decimal Deduction { get; set; }
        /// <summary>
        /// Nullable, unlike every other money field here, so a missing amount stays distinct from
        /// zero.
        /// </summary>
        public decimal? Amount { get; set; }

        public virtual Payroll Payroll { get; set; }

        /// <summary>
        /// Numbered by PayrollDetailStatus, not PayrollStatus: Export gives 1 here but 2 on
        /// Payroll, because PayrollStatus puts Consolidated at 1, so the two StatusInt values can't
        /// be compared directly.
        /// </summary>
        public int StatusInt
        {
            get { return (int)Status; }
        }
    }
}

/*
 * A per-company payroll setting holding an optional payroll bank account id.
 */
namespace Dallanix.Data
{
    public partial class PayrollPreferences
    {
        public long CompanyId { get; set; }
        public long? PayrollBankAccountId { get; set; }
    }
}

/*
 * Payroll states from 0 (Approved) to 7 (Paid); Consolidated shifts the later values up.
 */
namespace Dallanix.Data
{
    public enum PayrollStatus
    {
        Approved,
        Consolidated,
        Export,
        Exporting,
        InProcess,
        NotAllApproved,
        NotAllInProcess,
        Paid
    }
}

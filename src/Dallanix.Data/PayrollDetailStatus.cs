/*
 * Detail-line states, numbered by order from 0 (Approved) to 5 (NotAllInProcess).
 */
namespace Dallanix.Data
{
    public enum PayrollDetailStatus
    {
        Approved,
        Export,
        Exporting,
        InProcess,
        NotAllApproved,
        NotAllInProcess
    }
}

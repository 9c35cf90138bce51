/*
 * An unset value defaults to ApprovedAndProcessed (0); Rejected is 1.
 */
namespace Dallanix.Data
{
    public enum SalesAllowanceStatus
    {
        ApprovedAndProcessed,
        Rejected
    }
}

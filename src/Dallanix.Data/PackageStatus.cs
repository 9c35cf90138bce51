/*
 * Package states, numbered by order from 0 (CANCELED) to 4 (WAIT_CONFIRMED).
 */
namespace Dallanix.Data
{
    public enum PackageStatus
    {
        CANCELED,
        EXPIRED,
        PAID,
        REJECTED,
        WAIT_CONFIRMED
    }
}

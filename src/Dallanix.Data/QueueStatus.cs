/*
 * Queue states: InProcess is 0 and the default, and Pending is 1.
 */
namespace Dallanix.Data
{
    public enum QueueStatus
    {
        InProcess,
        Pending
    }
}

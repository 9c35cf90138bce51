/*
 * Enum with no named members; its only implicit value is 0.
 */
namespace Dallanix.Data
{
    public enum DocumentChangeStatusState
    {
    }
}

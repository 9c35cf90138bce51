/*
 * Lists log types; Audit, the only member, has value zero.
 */
namespace Dallanix.Data
{
    public enum LogType
    {
        Audit
    }
}

/*
 * Permission error codes; the enum declares no members.
 */
namespace Dallanix.Data.Exceptions
{
    public enum PermissionExceptionCode
    {
    }
}

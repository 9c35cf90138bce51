/*
 * Company user status with no named members, so 0 is its default.
 */
namespace Dallanix.Data
{
    public enum CompanyUserStatus
    {
    }
}

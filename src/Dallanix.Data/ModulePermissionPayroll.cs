/*
 * Payroll permissions; View is the only member, with value 0.
 */
namespace Dallanix.Data
{
    public enum ModulePermissionPayroll
    {
        View
    }
}

/*
 * Declares no named members; any value comes from a number cast.
 */
namespace Dallanix.Data
{
    public enum ModulePermission
    {
    }
}

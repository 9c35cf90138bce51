/*
 * Chart-of-account key enum whose only member is Products, set to 1.
 */
namespace Dallanix.Logic.Models
{
    public enum ChartOfAccountKeys
    {
        Products = 1
    }
}

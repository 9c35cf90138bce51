/*
 * Package kinds: None is 0 and the default, and Site is 1.
 */
namespace Dallanix.Data
{
    public enum PackageType
    {
        None,
        Site
    }
}

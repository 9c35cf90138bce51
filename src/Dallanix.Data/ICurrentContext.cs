/*
 * Gives access to Nancy's root path provider, from which callers can get the application's root
 * folder.
 */
using Nancy;

namespace Dallanix.Data
{
    public interface ICurrentContext
    {
        IRootPathProvider RootPathProvider { get; }
    }
}

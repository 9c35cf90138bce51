using Dallanix.Data;
using Nancy;

namespace Dallanix.CurrentProfile
{
    public class CurrentContext : ICurrentContext
    {
        public CurrentContext()
        {
            RootPathProvider = new DefaultRootPathProvider();
        }

        public IRootPathProvider RootPathProvider { get; private set; }
    }
}

// Stand-in for the Nancy web framework (not served on the package registry): the types that the
// Bootstrapper and the logic files name, and the bootstrapper's container life cycle that the host
// drives (one application container, then one child container per request holding its NancyContext).
using System;
using System.Collections.Generic;
using System.IO;
using Nancy.Bootstrapper;
using Nancy.TinyIoc;

namespace Nancy
{
    /// <summary>The signed-in user of a request.</summary>
    public interface IUserIdentity
    {
        string UserName { get; }
        IEnumerable<string> Claims { get; }
    }

    public class Request
    {
        public Request()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, string> Headers { get; private set; }
    }

    public sealed class NancyContext
    {
        public NancyContext()
        {
            Items = new Dictionary<string, object>();
            Request = new Request();
        }

        public IUserIdentity CurrentUser { get; set; }
        public Request Request { get; set; }
        public IDictionary<string, object> Items { get; private set; }
    }

    /// <summary>A file posted in a request.</summary>
    public class HttpFile
    {
        public string ContentType { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public Stream Value { get; set; }
    }

    public abstract class DefaultNancyBootstrapper
    {
        private TinyIoCContainer _applicationContainer;

        protected virtual NancyInternalConfiguration InternalConfiguration
        {
            get { return NancyInternalConfiguration.Default; }
        }

        public TinyIoCContainer ApplicationContainer
        {
            get { return _applicationContainer; }
        }

        /// <summary>Builds the application container once.</summary>
        public void Initialise()
        {
            if (_applicationContainer != null)
            {
                return;
            }
            var configuration = InternalConfiguration;
            var container = new TinyIoCContainer();
            container.Register<NancyInternalConfiguration>(configuration);
            ConfigureApplicationContainer(container);
            _applicationContainer = container;
        }

        /// <summary>Builds the container of one request, with its context registered in it.</summary>
        public TinyIoCContainer GetRequestContainer(NancyContext context)
        {
            Initialise();
            var container = _applicationContainer.GetChildContainer();
            ConfigureRequestContainer(container, context);
            return container;
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context)
        {
            container.Register<NancyContext>(context);
        }
    }
}

namespace Nancy.Bootstrapper
{
    public sealed class NancyInternalConfiguration
    {
        public static NancyInternalConfiguration Default
        {
            get { return new NancyInternalConfiguration { ViewLocationProvider = typeof(Nancy.ViewEngines.FileSystemViewLocationProvider) }; }
        }

        public Type ViewLocationProvider { get; set; }

        public static NancyInternalConfiguration WithOverrides(Action<NancyInternalConfiguration> builder)
        {
            var configuration = Default;
            builder(configuration);
            return configuration;
        }
    }
}

namespace Nancy.ViewEngines
{
    /// <summary>Finds views on disk (Nancy's default).</summary>
    public class FileSystemViewLocationProvider
    {
    }

    /// <summary>Finds views among embedded resources.</summary>
    public class ResourceViewLocationProvider
    {
    }
}

namespace Nancy
{
    /// <summary>The application's root folder on disk.</summary>
    public interface IRootPathProvider
    {
        string GetRootPath();
    }

    /// <summary>Nancy's default: the folder the application runs from.</summary>
    public class DefaultRootPathProvider : IRootPathProvider
    {
        public string GetRootPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}

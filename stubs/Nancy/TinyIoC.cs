// Stand-in for Nancy's embedded TinyIoC container (Nancy is not served on the package registry).
// Written from what the Bootstrapper and the host call: registration of type pairs, ready instances
// and factories, AsSingleton, Resolve, constructor injection, unregistered concrete classes,
// automatic registration of an interface with one implementation, and child containers that fall
// back to their parent. The last registration of a type wins; an interface registration makes one
// instance per container, a concrete one a new instance per resolution.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Nancy.TinyIoc
{
    /// <summary>
    /// NamedParameterOverloads here is only an empty dictionary: it lacks TinyIoC's Default
    /// instance, its FromIDictionary helper and its constructor that copies a dictionary.
    /// </summary>
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception inner = null)
            : base("Unable to resolve type: " + type.FullName, inner)
        {
        }
    }

    public sealed class TinyIoCContainer : IDisposable
    {
        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration)
            {
                _registration = registration;
            }

            public RegisterOptions AsSingleton()
            {
                _registration.Singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                _registration.Singleton = false;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Type Implementation;
            public Func<TinyIoCContainer, NamedParameterOverloads, object> Factory;
            public bool Singleton;
            public object Instance;
            public readonly object Gate = new object();
        }

        private static readonly ConcurrentDictionary<Type, Type[]> Implementations = new ConcurrentDictionary<Type, Type[]>();
        private readonly ConcurrentDictionary<Type, Registration> _registrations = new ConcurrentDictionary<Type, Registration>();
        private readonly TinyIoCContainer _parent;
        private readonly List<IDisposable> _owned = new List<IDisposable>();

        public TinyIoCContainer()
        {
        }

        private TinyIoCContainer(TinyIoCContainer parent)
        {
            _parent = parent;
        }

        /// <summary>The types registered in this container itself (not its parent).</summary>
        public IEnumerable<Type> RegisteredTypes
        {
            get { return _registrations.Keys.ToList(); }
        }

        public TinyIoCContainer GetChildContainer()
        {
            return new TinyIoCContainer(this);
        }

        public RegisterOptions Register(Type registerType, Type registerImplementation)
        {
            return Add(registerType, new Registration
            {
                Implementation = registerImplementation,
                Singleton = registerType.IsInterface || registerType.IsAbstract
            });
        }

        public RegisterOptions Register(Type registerType, object instance)
        {
            return Add(registerType, new Registration { Implementation = instance.GetType(), Instance = instance, Singleton = true });
        }

        public RegisterOptions Register<TRegister>() where TRegister : class
        {
            return Register(typeof(TRegister), typeof(TRegister));
        }

        public RegisterOptions Register<TRegister, TImplementation>()
            where TRegister : class
            where TImplementation : class, TRegister
        {
            return Register(typeof(TRegister), typeof(TImplementation));
        }

        public RegisterOptions Register<TRegister>(TRegister instance) where TRegister : class
        {
            return Register(typeof(TRegister), (object)instance);
        }

        public RegisterOptions Register<TRegister, TImplementation>(TImplementation instance)
            where TRegister : class
            where TImplementation : class, TRegister
        {
            return Register(typeof(TRegister), (object)instance);
        }

        public RegisterOptions Register<TRegister>(Func<TinyIoCContainer, NamedParameterOverloads, TRegister> factory)
            where TRegister : class
        {
            return Add(typeof(TRegister), new Registration { Implementation = typeof(TRegister), Factory = (c, p) => factory(c, p) });
        }

        private RegisterOptions Add(Type registerType, Registration registration)
        {
            _registrations[registerType] = registration;
            return new RegisterOptions(registration);
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type resolveType)
        {
            return Resolve(resolveType, this, new HashSet<Type>());
        }

        public bool CanResolve(Type resolveType)
        {
            return CanResolve(resolveType, new HashSet<Type>());
        }

        private Registration Find(Type type)
        {
            for (var container = this; container != null; container = container._parent)
            {
                if (container._registrations.TryGetValue(type, out var registration))
                {
                    return registration;
                }
            }
            return null;
        }

        private object Resolve(Type type, TinyIoCContainer requester, HashSet<Type> path)
        {
            var registration = Find(type);
            if (registration == null)
            {
                // An unregistered interface or abstract type that has exactly one concrete class
                // in the loaded non-framework assemblies is registered on its first resolution in
                // this stub; TinyIoC itself throws for an unregistered interface unless
                // AutoRegister has registered it.
                if (type.IsInterface || type.IsAbstract)
                {
                    var implementation = SingleImplementation(type);
                    if (implementation == null)
                    {
                        throw new TinyIoCResolutionException(type);
                    }
                    // Automatic registration: one shared instance in the container that asked.
                    registration = _registrations.GetOrAdd(type, t => new Registration { Implementation = implementation, Singleton = true });
                }
                else
                {
                    return Construct(type, requester, path);
                }
            }
            if (registration.Factory != null)
            {
                // A factory always gets an empty NamedParameterOverloads in this stub, because no
                // Resolve overload here takes named parameters; in TinyIoC the factory gets the
                // parameters passed to Resolve.
                return registration.Factory(requester, new NamedParameterOverloads());
            }
            if (!registration.Singleton)
            {
                return Construct(registration.Implementation, requester, path);
            }
            lock (registration.Gate)
            {
                if (registration.Instance == null)
                {
                    registration.Instance = Construct(registration.Implementation, requester, path);
                    if (registration.Instance is IDisposable disposable)
                    {
                        lock (_owned)
                        {
                            _owned.Add(disposable);
                        }
                    }
                }
                return registration.Instance;
            }
        }

        private bool CanResolve(Type type, HashSet<Type> path)
        {
            var registration = Find(type);
            if (registration != null)
            {
                return registration.Factory != null || registration.Instance != null || CanConstruct(registration.Implementation, path);
            }
            if (type.IsInterface || type.IsAbstract)
            {
                var implementation = SingleImplementation(type);
                return implementation != null && CanConstruct(implementation, path);
            }
            return CanConstruct(type, path);
        }

        private bool CanConstruct(Type type, HashSet<Type> path)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsValueType || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                return false;
            }
            if (!path.Add(type))
            {
                return false;
            }
            try
            {
                return Constructors(type).Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, path)));
            }
            finally
            {
                path.Remove(type);
            }
        }

        private object Construct(Type type, TinyIoCContainer requester, HashSet<Type> path)
        {
            if (!path.Add(type))
            {
                throw new TinyIoCResolutionException(type);
            }
            try
            {
                foreach (var constructor in Constructors(type))
                {
                    var parameters = constructor.GetParameters();
                    if (!parameters.All(p => p.HasDefaultValue || requester.CanResolve(p.ParameterType, new HashSet<Type>(path))))
                    {
                        continue;
                    }
                    var arguments = parameters
                        .Select(p => p.HasDefaultValue && !requester.CanResolve(p.ParameterType, new HashSet<Type>(path))
                            ? p.DefaultValue
                            : requester.Resolve(p.ParameterType, requester, path))
                        .ToArray();
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new TinyIoCResolutionException(type, e.InnerException);
                    }
                }
                throw new TinyIoCResolutionException(type);
            }
            finally
            {
                path.Remove(type);
            }
        }

        private static IEnumerable<ConstructorInfo> Constructors(Type type)
        {
            return type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
        }

        private static Type SingleImplementation(Type type)
        {
            var found = Implementations.GetOrAdd(type, t => AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !IsFrameworkAssembly(a))
                .SelectMany(LoadableTypes)
                .Where(c => c.IsClass && !c.IsAbstract && !c.ContainsGenericParameters && t.IsAssignableFrom(c))
                .ToArray());
            return found.Length == 1 ? found[0] : null;
        }

        private static bool IsFrameworkAssembly(Assembly assembly)
        {
            var name = assembly.GetName().Name ?? string.Empty;
            return name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib" || name == "netstandard";
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public void Dispose()
        {
            lock (_owned)
            {
                foreach (var disposable in _owned)
                {
                    disposable.Dispose();
                }
                _owned.Clear();
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Dallanix.Logic;
using Nancy;
using Nancy.TinyIoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dallanix.Host
{
    /// <summary>
    /// Does Nancy's part and no more: builds the application container once through the Bootstrapper,
    /// then for each request (one JSON object a line: user, company, service, method, arguments) a
    /// request container holding a NancyContext for that user and company; resolves the named service
    /// from it, calls the named method with the arguments read from JSON and prints the result as JSON.
    /// </summary>
    public static class Program
    {
        private class Identity : IUserIdentity
        {
            public string UserName { get; set; }
            public System.Collections.Generic.IEnumerable<string> Claims { get; set; }
        }

        public static int Main(string[] args)
        {
            var input = args.Length > 0 && args[0] != "-" ? new StreamReader(args[0]) : Console.In;
            var bootstrapper = new Bootstrapper();
            bootstrapper.Initialise();
            var failed = 0;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("//"))
                {
                    continue;
                }
                try
                {
                    Console.WriteLine(JsonConvert.SerializeObject(new { ok = true, result = Serve(bootstrapper, JObject.Parse(line)) },
                        new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                }
                catch (Exception e)
                {
                    failed++;
                    var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Console.WriteLine(JsonConvert.SerializeObject(new { ok = false, error = error.GetType().Name + ": " + error.Message }));
                }
            }
            return failed == 0 ? 0 : 1;
        }

        private static object Serve(Bootstrapper bootstrapper, JObject request)
        {
            var context = new NancyContext();
            context.CurrentUser = new Identity { UserName = (string)request["user"], Claims = new string[0] };
            if (request["company"] != null)
            {
                context.Request.Headers["CompanyId"] = (string)request["company"];
            }
            HttpContext.Current = new HttpContext(new HttpRequest((string)request["userAgent"]));
            using (var container = bootstrapper.GetRequestContainer(context))
            {
                var serviceType = FindType((string)request["service"]);
                var service = container.Resolve(serviceType);
                var arguments = (JArray)request["arguments"] ?? new JArray();
                var method = serviceType.GetMethods().Concat(serviceType.GetInterfaces().SelectMany(i => i.GetMethods()))
                    .FirstOrDefault(m => m.Name == (string)request["method"] && m.GetParameters().Count(p => !p.IsOptional) <= arguments.Count
                        && m.GetParameters().Length >= arguments.Count);
                if (method == null)
                {
                    throw new MissingMethodException(serviceType.Name, (string)request["method"]);
                }
                var parameters = method.GetParameters();
                var values = parameters.Select((p, i) => i < arguments.Count ? arguments[i].ToObject(Bindable(p.ParameterType)) : p.DefaultValue).ToArray();
                var result = method.Invoke(service, values);
                if (result is Task task)
                {
                    task.GetAwaiter().GetResult();
                    var property = task.GetType().GetProperty("Result");
                    result = property != null && property.PropertyType.Name != "VoidTaskResult" ? property.GetValue(task) : null;
                }
                return result;
            }
        }

        /// <summary>
        /// Model binding of an interface-typed argument: the one class of the logic assembly that
        /// implements it (closing an open generic class such as DocumentModel&lt;,&gt; where needed).
        /// </summary>
        private static Type Bindable(Type type)
        {
            if (!type.IsInterface || typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                return type;
            }
            foreach (var candidate in typeof(Bootstrapper).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                if (type.IsGenericType && candidate.IsGenericTypeDefinition
                    && candidate.GetGenericArguments().Length == type.GetGenericArguments().Length)
                {
                    var closed = candidate.MakeGenericType(type.GetGenericArguments());
                    if (type.IsAssignableFrom(closed))
                    {
                        return closed;
                    }
                }
                else if (!candidate.IsGenericTypeDefinition && type.IsAssignableFrom(candidate))
                {
                    return candidate;
                }
            }
            return type;
        }

        private static Type FindType(string name)
        {
            var types = typeof(Bootstrapper).Assembly.GetTypes().Where(t => t.FullName == name || t.Name == name).ToList();
            if (types.Count != 1)
            {
                throw new ArgumentException("No single service type named " + name);
            }
            return types[0];
        }
    }
}

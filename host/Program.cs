using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Dallanix.Logic;
using MongoDB.Bson;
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
    /// As a module binds the request: a Mongo id is its hex string, an uploaded file (HttpFile or Stream)
    /// is the path of a local file, a status dictionary's values take the status enum of the logic's
    /// document, an argument "$service" is resolved from the request container, "typeArguments" names a
    /// generic method's types, and "calls" makes several calls on the one service. A returned file (a
    /// stream, or a tuple of content and file name) is written under the temp folder and its path printed.
    /// </summary>
    public static class Program
    {
        private class Identity : IUserIdentity
        {
            public string UserName { get; set; }
            public System.Collections.Generic.IEnumerable<string> Claims { get; set; }
        }

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new ObjectIdConverter(), new UploadConverter() }
        });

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
                    var output = new StringWriter();
                    Serializer.Serialize(output, new { ok = true, result = Serve(bootstrapper, JObject.Parse(line)) });
                    Console.WriteLine(output.ToString());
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
                if (request["calls"] == null)
                {
                    return Call(container, serviceType, service, request);
                }
                return request["calls"].Select(call => Call(container, serviceType, service, (JObject)call)).ToList();
            }
        }

        private static object Call(TinyIoCContainer container, Type serviceType, object service, JObject request)
        {
            var arguments = (JArray)request["arguments"] ?? new JArray();
            var typeArguments = (request["typeArguments"] ?? new JArray()).Select(t => FindType((string)t)).ToArray();
            Exception unbound = null;
            foreach (var candidate in serviceType.GetMethods().Concat(serviceType.GetInterfaces().SelectMany(i => i.GetMethods()))
                .Where(m => m.Name == (string)request["method"] && m.GetGenericArguments().Length == typeArguments.Length))
            {
                var method = typeArguments.Length > 0 ? candidate.MakeGenericMethod(typeArguments) : candidate;
                var parameters = method.GetParameters();
                // A CancellationToken is Nancy's own argument to an async route, as an out argument is left out.
                var inputs = parameters.Where(p => !p.IsOut && p.ParameterType != typeof(CancellationToken)).ToList();
                if (inputs.Count(p => !p.IsOptional) > arguments.Count || inputs.Count < arguments.Count)
                {
                    continue;
                }
                object[] values;
                try
                {
                    values = parameters.Select(p => p.IsOut ? null
                        : p.ParameterType == typeof(CancellationToken) ? (object)CancellationToken.None
                        : inputs.IndexOf(p) < arguments.Count ? Bind(container, serviceType, p.ParameterType, arguments[inputs.IndexOf(p)])
                        : p.DefaultValue).ToArray();
                }
                catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException)
                {
                    // Another overload may fit the arguments' types.
                    unbound = e;
                    continue;
                }
                var result = method.Invoke(service, values);
                if (result is Task task)
                {
                    task.GetAwaiter().GetResult();
                    var property = task.GetType().GetProperty("Result");
                    result = property != null && property.PropertyType.Name != "VoidTaskResult" ? property.GetValue(task) : null;
                }
                var fileName = parameters.Where(p => p.IsOut).Select(p => values[p.Position] as string).FirstOrDefault();
                return File(result, fileName);
            }
            throw unbound ?? new MissingMethodException(serviceType.Name, (string)request["method"]);
        }

        private static object Bind(TinyIoCContainer container, Type serviceType, Type type, JToken argument)
        {
            if (argument.Type == JTokenType.String && (string)argument == "$service")
            {
                return container.Resolve(type);
            }
            if (type == typeof(Dictionary<long, Enum>))
            {
                // The values of a status change are the statuses of the logic's own document.
                var document = serviceType;
                while (document != null && !(document.IsGenericType && document.GetGenericTypeDefinition() == typeof(BaseDocumentLogic<,>)))
                {
                    document = document.BaseType;
                }
                var status = document.GetGenericArguments()[0].GetProperty("Status").PropertyType;
                return ((JObject)argument).Properties().ToDictionary(p => long.Parse(p.Name), p => (Enum)p.Value.ToObject(status, Serializer));
            }
            // An interface several classes implement (ICategory) is bound to the one the service is for (ICategoryService<ProductUnit>).
            var own = new[] { serviceType }.Concat(serviceType.GetInterfaces()).Where(i => i.IsGenericType).SelectMany(i => i.GetGenericArguments())
                .FirstOrDefault(t => type.IsInterface && t.IsClass && type.IsAssignableFrom(t));
            return argument.ToObject(own ?? Bindable(type), Serializer);
        }

        /// <summary>
        /// A returned stream, or a tuple of content and file name, is written to a file whose path is the result.
        /// </summary>
        private static object File(object result, string fileName)
        {
            var file = result as Tuple<MemoryStream, string>;
            var stream = file != null ? file.Item1 : result as Stream;
            if (stream == null)
            {
                return result;
            }
            var folder = Path.Combine(Path.GetTempPath(), "dallanix-host");
            Directory.CreateDirectory(folder);
            var name = file != null && !string.IsNullOrEmpty(file.Item2) ? file.Item2 : fileName;
            var path = Path.Combine(folder, Path.GetFileName(string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N") : name));
            using (var target = System.IO.File.Create(path))
            {
                stream.Position = stream.CanSeek ? 0 : stream.Position;
                stream.CopyTo(target);
            }
            stream.Dispose();
            return path;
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
            var types = typeof(Bootstrapper).Assembly.GetTypes().Concat(typeof(Dallanix.Data.IDocument).Assembly.GetTypes())
                .Where(t => t.FullName == name || t.Name == name).Distinct().ToList();
            if (types.Count != 1)
            {
                throw new ArgumentException("No single service type named " + name);
            }
            return types[0];
        }

        /// <summary>A Mongo id as its hex string.</summary>
        private class ObjectIdConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ObjectId) || objectType == typeof(ObjectId?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.Null ? (object)null : ObjectId.Parse((string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }

        /// <summary>An uploaded file, as Nancy hands in Request.Files: the path of a local file.</summary>
        private class UploadConverter : JsonConverter
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(HttpFile) || objectType == typeof(Stream);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var path = (string)reader.Value;
                var content = new MemoryStream(System.IO.File.ReadAllBytes(path));
                return objectType == typeof(Stream) ? (object)content : new HttpFile { Key = "file", Name = Path.GetFileName(path), Value = content };
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}

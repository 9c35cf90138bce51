// Stand-in for System.Web's HttpContext and HttpRequest, which .NET 10 lacks: the request that the
// host is serving, kept per asynchronous flow. The host sets HttpContext.Current for each request.
using System.Threading;

namespace System.Web
{
    public class HttpRequest
    {
        public HttpRequest(string userAgent)
        {
            UserAgent = userAgent;
        }

        public string UserAgent { get; private set; }
    }

    public class HttpContext
    {
        private static readonly AsyncLocal<HttpContext> CurrentContext = new AsyncLocal<HttpContext>();

        public HttpContext(HttpRequest request)
        {
            Request = request;
        }

        public static HttpContext Current
        {
            get { return CurrentContext.Value; }
            set { CurrentContext.Value = value; }
        }

        public HttpRequest Request { get; private set; }
    }
}

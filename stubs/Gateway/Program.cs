// Stand-in for the outside HTTP services that the site calls: the payment gateways and the SMS
// gateway. It listens on 127.0.0.1 (--port N). Each service is a set of methods marked [Route] in
// a file of its own; what the site sent is kept so that a test can read it, and a payment counts
// as made only when a test's own call says so.
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;

namespace GatewayStandIn
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) { Path = path; }
        public string Path { get; }
    }

    /// <summary>One request: its query and form values together, and its raw body.</summary>
    public class Request
    {
        public NameValueCollection Values { get; } = new NameValueCollection();
        public string Body { get; init; }
        public string this[string name] => Values[name];
    }

    public record Reply(string Body, string ContentType = "text/plain; charset=utf-8", int Status = 200);

    public static class Program
    {
        private static readonly Dictionary<string, Func<Request, Reply>> routes = Assembly.GetExecutingAssembly().GetTypes()
            .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(method => method.GetCustomAttribute<RouteAttribute>() != null)
            .ToDictionary(method => method.GetCustomAttribute<RouteAttribute>().Path,
                          method => (Func<Request, Reply>)method.CreateDelegate(typeof(Func<Request, Reply>)),
                          StringComparer.OrdinalIgnoreCase);

        public static async Task Main(string[] args)
        {
            int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Gateway stand-in on http://127.0.0.1:{port}/");
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                Request request = new Request { Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd() };
                request.Values.Add(context.Request.QueryString);
                if (context.Request.ContentType?.StartsWith("application/x-www-form-urlencoded") == true)
                    request.Values.Add(HttpUtility.ParseQueryString(request.Body));
                reply = routes.TryGetValue(context.Request.Url.AbsolutePath, out var handler)
                    ? handler(request)
                    : new Reply("not found", Status: 404);
            }
            catch (Exception e)
            {
                reply = new Reply(e.ToString(), Status: 500);
            }
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }
}

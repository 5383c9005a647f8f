// Stand-in for the cloud services this project calls (model sets, clash, derivatives, aggregates,
// coordination app, admin): a small HTTP server on 127.0.0.1 with an in-memory store seeded from
// data/ and filled by what clients send. Each service area adds its routes in a partial file of
// its own through a parameterless private method whose name starts with "Map".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public byte[] Body;
        public Match Match;
        public string this[string group] => Uri.UnescapeDataString(Match.Groups[group].Value);
        public string Text => Encoding.UTF8.GetString(Body);
        public JToken Json => Body.Length == 0 ? null : JToken.Parse(Text);
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    public partial class CloudServer : IDisposable
    {
        class Route
        {
            public string Method;
            public Regex Pattern;
            public Func<Request, Response> Handler;
            public bool Anonymous;
        }

        readonly List<Route> _routes = new List<Route>();
        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();

        /// <summary>The folder the store was seeded from.</summary>
        public string DataDir { get; }

        /// <summary>"http://127.0.0.1:port", with no trailing slash.</summary>
        public string BaseUrl { get; }

        /// <summary>The seeded world: account, project, model set, models, view, clash test.</summary>
        public JObject World { get; }

        /// <summary>Every request served, as "METHOD path?query status".</summary>
        public List<string> Log { get; } = new List<string>();

        public CloudServer(int port, string dataDir)
        {
            DataDir = dataDir;
            BaseUrl = $"http://127.0.0.1:{port}";
            World = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "world.json")));
            _listener.Prefixes.Add(BaseUrl + "/");
            foreach (var map in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(m => m.Name.StartsWith("Map") && m.GetParameters().Length == 0).OrderBy(m => m.Name))
            {
                map.Invoke(this, null);
            }
        }

        /// <summary>Starts a server on a free loopback port (for tests).</summary>
        public static CloudServer StartOnFreePort(string dataDir = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new CloudServer(port, dataDir ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(CloudServer).Assembly.CodeBase).LocalPath), "data"));
            server.Start();
            return server;
        }

        /// <summary>
        /// One server for a whole test process, with NWI_API_HOST pointing at it: the plug-ins and
        /// the worker keep the first service address they are given.
        /// </summary>
        public static CloudServer Shared
        {
            get
            {
                lock (typeof(CloudServer))
                {
                    if (_shared == null)
                    {
                        _shared = StartOnFreePort();
                        Environment.SetEnvironmentVariable("NWI_API_HOST", _shared.BaseUrl);
                    }
                    return _shared;
                }
            }
        }

        static CloudServer _shared;

        public void Start()
        {
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Adds a route; the pattern is matched against the whole path (no query).</summary>
        protected void Map(string method, string pattern, Func<Request, Response> handler, bool anonymous = false)
        {
            _routes.Add(new Route { Method = method, Pattern = new Regex("^" + pattern + "$"), Handler = handler, Anonymous = anonymous });
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            Response response;
            var http = ctx.Request;
            try
            {
                var body = new MemoryStream();
                http.InputStream.CopyTo(body);
                string path = http.Url.AbsolutePath;
                response = Error(404, "No such path");
                foreach (var route in _routes)
                {
                    var match = route.Pattern.Match(path);
                    if (!match.Success || !string.Equals(route.Method, http.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var auth = http.Headers["Authorization"];
                    // Any bearer token with at least one character after "Bearer " is accepted
                    // here. The real services check the token itself (its signature, expiry and
                    // scopes), so a request that they would refuse with 401 can pass in this stub.
                    if (!route.Anonymous && (auth == null || !auth.StartsWith("Bearer ") || auth.Length <= "Bearer ".Length))
                    {
                        response = Error(401, "Unauthorized");
                        break;
                    }
                    var request = new Request
                    {
                        Method = http.HttpMethod,
                        Path = path,
                        Query = HttpUtility.ParseQueryString(http.Url.Query),
                        Headers = http.Headers,
                        Body = body.ToArray(),
                        Match = match,
                    };
                    lock (_lock)
                    {
                        response = route.Handler(request);
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                response = Error(500, e.Message);
            }
            lock (Log)
            {
                Log.Add($"{http.HttpMethod} {http.Url.PathAndQuery} {response.Status}");
            }
            try
            {
                ctx.Response.StatusCode = response.Status;
                ctx.Response.ContentType = response.ContentType;
                foreach (var header in response.Headers)
                {
                    ctx.Response.AddHeader(header.Key, header.Value);
                }
                ctx.Response.ContentLength64 = response.Body.Length;
                if (http.HttpMethod != "HEAD")
                {
                    ctx.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                }
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        public static Response Json(object value, int status = 200)
        {
            var text = value is JToken token ? token.ToString(Formatting.None) : JsonConvert.SerializeObject(value);
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Response Bytes(byte[] body, string contentType = "application/octet-stream")
        {
            return new Response { Body = body, ContentType = contentType };
        }

        public static Response Error(int status, string message)
        {
            return Json(new JObject { ["status"] = status, ["message"] = message }, status);
        }

        /// <summary>Reads a JSON file of the data folder.</summary>
        public JToken ReadData(string relativePath)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(DataDir, relativePath)));
        }
    }
}

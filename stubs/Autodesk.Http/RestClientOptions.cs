// Stand-in for the outside fluent REST library's client options (Autodesk.Http: RestClientOptions, UriFragment, request signing).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http
{
    public class RestClientOptions
    {
        /// <summary>The service base every request path is added to.</summary>
        public UriFragment Host { get; set; }

        /// <summary>Headers sent with every request.</summary>
        public IDictionary<string, string> DefaultHeaders { get; set; } = new Dictionary<string, string>();

        /// <summary>Whether gzip/deflate answers are decompressed.</summary>
        public bool AutomaticDecompression { get; set; } = true;

        public AuthorizationOptions Authorization { get; set; } = new AuthorizationOptions();
    }

    public class AuthorizationOptions
    {
        /// <summary>Signs every request the client sends; null sends requests unsigned.</summary>
        public IRequestSigner CustomSigner { get; set; }
    }

    public interface IRequestSigner
    {
        Task SignAsync(HttpRequestMessage request, CancellationToken cancellationToken);

        /// <summary>Told when a signed request came back 401.</summary>
        void OnUnauthorized(HttpResponseMessage response);
    }

    /// <summary>Scheme ("https" or "https://"), host (with any port) and base path of a service.</summary>
    public class UriFragment
    {
        public string Scheme { get; set; } = "https";
        public string Host { get; set; }
        public string Path { get; set; }

        public override string ToString()
        {
            var scheme = Scheme.EndsWith("://") ? Scheme.Substring(0, Scheme.Length - 3) : Scheme;
            var path = (Path ?? "").Trim('/');
            return $"{scheme}://{Host.TrimEnd('/')}" + (path.Length == 0 ? "" : "/" + path);
        }
    }

    /// <summary>Settings of an app-level OAuth2 sign-in pipeline.</summary>
    public class PipelineOptions
    {
    }

    public class RestRequest
    {
    }
}

// Stand-in for the outside fluent REST library's developer-portal pieces (Autodesk.Http.DevPortal): ACM session, client factory base, gateway errors.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;
using Autodesk.Http.Pipeline;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Http.DevPortal
{
    /// <summary>Access-control scopes a request acts under, sent as a header.</summary>
    public class AcmSession
    {
        public const string ScopesHeader = "x-ads-acm-scopes";

        public string Scopes { get; set; }
    }

    public interface IOAuth2ClientFactory<T>
    {
        T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    public abstract class OAuth2ClientFactoryBase<T> : IOAuth2ClientFactory<T>
    {
        protected OAuth2ClientFactoryBase(IServiceProvider serviceProvider, bool ownsClients)
        {
            ServiceProvider = serviceProvider;
            OwnsClients = ownsClients;
        }

        protected IServiceProvider ServiceProvider { get; }

        protected bool OwnsClients { get; }

        public abstract T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    /// <summary>An error answered by the API gateway itself: {"fault":{"faultstring":..,"detail":{"errorcode":..}}}.</summary>
    public class ApigeeException : FluentRestException
    {
        public ApigeeException(HttpResponseMessage response, string message, string errorCode) : base(response, message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public static class ApigeeErrorParsing
    {
        /// <summary>An <see cref="ApigeeException"/> when the answer's body is a gateway fault, else null.</summary>
        public static async Task<ApigeeException> TryCreateApigeeException(HttpResponseMessage http)
        {
            if (http.Content == null)
            {
                return null;
            }
            try
            {
                var fault = JObject.Parse(await http.Content.ReadAsStringAsync().ConfigureAwait(false))["fault"] as JObject;
                return fault == null ? null : new ApigeeException(http, (string)fault["faultstring"], (string)fault.SelectToken("detail.errorcode"));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}

// Stand-in for the outside fluent REST library's request chain (Autodesk.Http.Fluent): client, method, path, query, body, headers, send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Http.Pipeline;
using Newtonsoft.Json;
using Polly;

namespace Autodesk.Http.Fluent
{
    public interface IFluentRestClientFactory
    {
        IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options);
    }

    public interface IExtendableFluentRestClient
    {
        /// <summary>Starts a request; the name goes into the request's properties for the pipeline.</summary>
        ISelectMethod BuildRequest(string name);
    }

    public interface IFluentRestClient : IExtendableFluentRestClient, IDisposable
    {
    }

    public interface ISelectMethod
    {
        ISelectMethod GET { get; }
        ISelectMethod POST { get; }
        ISelectMethod DELETE { get; }

        /// <summary>Adds one path segment, escaped.</summary>
        ISelectMethod AddPathFragment(string fragment);

        /// <summary>Adds a query item; a null value adds nothing.</summary>
        ISelectMethod QueryItem(string name, object value);

        IInvoke SendingNoBody { get; }
        IInvoke SendingJsonBody(object body);
    }

    public interface IInvoke
    {
        /// <summary>Adds a header (an enum by its name); a null value adds nothing.</summary>
        IInvoke WithHeader(string name, string value);
        IInvoke WithHeader(string name, bool? value);
        IInvoke WithEnumHeader<T>(string name, T? value) where T : struct, Enum;
        IInvoke WithProperties(IDictionary<string, object> properties);
        IInvoke WithAcmSession(AcmSession session);

        /// <summary>A failing status throws what <paramref name="exceptionFactory"/> makes of the answer.</summary>
        IInvoke WithExceptionOnFailure(Func<HttpResponseMessage, Task<FluentRestException>> exceptionFactory);

        Task<JsonResponse<T>> GetResponseAsync<T>(CancellationToken cancellationToken = default);
        Task<JsonResponse<T>> GetResponseAsync<T, TMarshaller>(CancellationToken cancellationToken = default) where TMarshaller : JsonResponseMarshaller<T>, new();
        Task<StringResponse> GetResponseAsStringAsync(CancellationToken cancellationToken = default);
        Task<StreamResponse> GetResponseAsStreamAsync(CancellationToken cancellationToken = default);
    }
}

namespace Autodesk.Http.Fluent.Implementation
{
    public class FluentRestClientFactory : IFluentRestClientFactory
    {
        public IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options)
        {
            return new FluentRestClient(new HttpClient(builder.Build(options)), options, builder.Policy);
        }
    }

    public sealed class FluentRestClient : IFluentRestClient
    {
        internal HttpClient Http { get; }
        internal RestClientOptions Options { get; }
        internal IAsyncPolicy<HttpResponseMessage> Policy { get; }

        public FluentRestClient(HttpClient http, RestClientOptions options, IAsyncPolicy<HttpResponseMessage> policy)
        {
            Http = http;
            Options = options;
            Policy = policy ?? Polly.Policy.NoOpAsync<HttpResponseMessage>();
        }

        public ISelectMethod BuildRequest(string name) => new FluentRequest(this, name);

        public void Dispose() => Http.Dispose();
    }

    /// <summary>Collects one request and sends it through the client's pipeline and policy.</summary>
    sealed class FluentRequest : ISelectMethod, IInvoke
    {
        public const string NameProperty = "Autodesk.Http.RequestName";

        readonly FluentRestClient _client;
        readonly string _name;
        HttpMethod _method = HttpMethod.Get;
        readonly List<string> _path = new List<string>();
        readonly List<string> _query = new List<string>();
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        string _jsonBody;
        Func<HttpResponseMessage, Task<FluentRestException>> _exceptionFactory;

        public FluentRequest(FluentRestClient client, string name)
        {
            _client = client;
            _name = name;
        }

        public ISelectMethod GET => Method(HttpMethod.Get);
        public ISelectMethod POST => Method(HttpMethod.Post);
        public ISelectMethod DELETE => Method(HttpMethod.Delete);

        ISelectMethod Method(HttpMethod method)
        {
            _method = method;
            return this;
        }

        public ISelectMethod AddPathFragment(string fragment)
        {
            _path.Add(Uri.EscapeDataString(fragment));
            return this;
        }

        public ISelectMethod QueryItem(string name, object value)
        {
            if (value != null)
            {
                var text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
                _query.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(text));
            }
            return this;
        }

        public IInvoke SendingNoBody => this;

        public IInvoke SendingJsonBody(object body)
        {
            _jsonBody = JsonConvert.SerializeObject(body);
            return this;
        }

        public IInvoke WithHeader(string name, string value)
        {
            if (value != null)
            {
                _headers.Add(new KeyValuePair<string, string>(name, value));
            }
            return this;
        }

        public IInvoke WithHeader(string name, bool? value) => WithHeader(name, value == null ? null : value.Value ? "true" : "false");

        public IInvoke WithEnumHeader<T>(string name, T? value) where T : struct, Enum
        {
            return WithHeader(name, value?.ToString());
        }

        public IInvoke WithProperties(IDictionary<string, object> properties)
        {
            foreach (var property in properties ?? new Dictionary<string, object>())
            {
                _properties[property.Key] = property.Value;
            }
            return this;
        }

        public IInvoke WithAcmSession(AcmSession session) => WithHeader(AcmSession.ScopesHeader, session?.Scopes);

        public IInvoke WithExceptionOnFailure(Func<HttpResponseMessage, Task<FluentRestException>> exceptionFactory)
        {
            _exceptionFactory = exceptionFactory;
            return this;
        }

        public Task<JsonResponse<T>> GetResponseAsync<T>(CancellationToken cancellationToken = default)
        {
            return GetResponseAsync<T, JsonResponseMarshaller<T>>(cancellationToken);
        }

        public async Task<JsonResponse<T>> GetResponseAsync<T, TMarshaller>(CancellationToken cancellationToken = default) where TMarshaller : JsonResponseMarshaller<T>, new()
        {
            using (var message = await SendAsync(HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
            {
                return await new TMarshaller().ReadAsync(message, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<StringResponse> GetResponseAsStringAsync(CancellationToken cancellationToken = default)
        {
            using (var message = await SendAsync(HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
            {
                var response = new StringResponse { Body = await message.Content.ReadAsStringAsync().ConfigureAwait(false) };
                response.SetStatus(message);
                return response;
            }
        }

        public async Task<StreamResponse> GetResponseAsStreamAsync(CancellationToken cancellationToken = default)
        {
            var message = await SendAsync(HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var response = new StreamResponse { Message = message, Body = await message.Content.ReadAsStreamAsync().ConfigureAwait(false) };
            response.SetStatus(message);
            return response;
        }

        Uri BuildUri()
        {
            var text = _client.Options.Host + (_path.Count == 0 ? "" : "/" + string.Join("/", _path));
            return new Uri(_query.Count == 0 ? text : text + "?" + string.Join("&", _query));
        }

        /// <summary>One send under the client's policy; a failing status becomes the factory's exception inside it, so a breaker sees it.</summary>
        Task<HttpResponseMessage> SendAsync(HttpCompletionOption completion, CancellationToken cancellationToken)
        {
            return _client.Policy.ExecuteAsync(async token =>
            {
                var request = new HttpRequestMessage(_method, BuildUri());
                if (_jsonBody != null)
                {
                    request.Content = new StringContent(_jsonBody, Encoding.UTF8, "application/json");
                }
                foreach (var header in (_client.Options.DefaultHeaders ?? new Dictionary<string, string>()).Concat(_headers))
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                request.Properties[NameProperty] = _name;
                foreach (var property in _properties)
                {
                    request.Properties[property.Key] = property.Value;
                }
                var response = await _client.Http.SendAsync(request, completion, token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode && _exceptionFactory != null)
                {
                    await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                    throw await _exceptionFactory(response).ConfigureAwait(false);
                }
                return response;
            }, cancellationToken);
        }
    }

    public class JsonResponseMarshaller<T>
    {
        /// <summary>Status from the answer, then the body through <see cref="MarshalAsync"/> when it succeeded.</summary>
        public async Task<JsonResponse<T>> ReadAsync(HttpResponseMessage input, CancellationToken ct)
        {
            var output = new JsonResponse<T>();
            output.SetStatus(input);
            if (input.IsSuccessStatusCode)
            {
                await MarshalAsync(output, input, ct).ConfigureAwait(false);
            }
            return output;
        }

        protected virtual async Task MarshalAsync(JsonResponse<T> output, HttpResponseMessage input, CancellationToken ct)
        {
            output.Body = JsonConvert.DeserializeObject<T>(await input.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}

// Stand-in for the outside fluent REST library's pipeline builder (Autodesk.Http.Pipeline): HttpClient handlers plus a policy around each send.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace Autodesk.Http.Pipeline
{
    public interface IRestClientPipelineBuilder
    {
        /// <summary>Adds a handler; handlers added first are outermost, all outside the signer.</summary>
        IRestClientPipelineBuilder AddHandler(Func<DelegatingHandler> createHandler);

        /// <summary>Sets the policy every send (with its failure exception) runs under.</summary>
        IRestClientPipelineBuilder UsePolicy(IAsyncPolicy<HttpResponseMessage> policy);

        IAsyncPolicy<HttpResponseMessage> Policy { get; }

        HttpMessageHandler Build(RestClientOptions options);
    }

    public class RestClientPipelineBuilder : IRestClientPipelineBuilder
    {
        readonly List<Func<DelegatingHandler>> _handlers = new List<Func<DelegatingHandler>>();

        public IAsyncPolicy<HttpResponseMessage> Policy { get; private set; }

        public IRestClientPipelineBuilder AddHandler(Func<DelegatingHandler> createHandler)
        {
            _handlers.Add(createHandler);
            return this;
        }

        public IRestClientPipelineBuilder UsePolicy(IAsyncPolicy<HttpResponseMessage> policy)
        {
            Policy = policy;
            return this;
        }

        public HttpMessageHandler Build(RestClientOptions options)
        {
            HttpMessageHandler handler = new HttpClientHandler
            {
                AutomaticDecompression = options.AutomaticDecompression ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None,
            };
            if (options.Authorization?.CustomSigner != null)
            {
                handler = new SigningHandler(options.Authorization.CustomSigner) { InnerHandler = handler };
            }
            for (int i = _handlers.Count - 1; i >= 0; i--)
            {
                var outer = _handlers[i]();
                outer.InnerHandler = handler;
                handler = outer;
            }
            return handler;
        }

        sealed class SigningHandler : DelegatingHandler
        {
            readonly IRequestSigner _signer;

            public SigningHandler(IRequestSigner signer)
            {
                _signer = signer;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                await _signer.SignAsync(request, cancellationToken).ConfigureAwait(false);
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _signer.OnUnauthorized(response);
                }
                return response;
            }
        }
    }
}

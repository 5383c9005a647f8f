// Stand-in for the outside fluent REST library's client registration with defaults (Autodesk.Http.OAuth.Implementation).
using System;
using System.Net.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Pipeline;
using Autodesk.Http.Retry;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Polly;

namespace Autodesk.Http.OAuth.Implementation
{
    public class ClientDefaultsOptions
    {
        public RestClientOptions RestClientOptions { get; set; }

        /// <summary>App-level OAuth2 sign-in; null when a custom signer signs requests.</summary>
        public PipelineOptions OAuth2Options { get; set; }

        public ClientDefaultsRetryOptions Retry { get; set; }

        /// <summary>Null turns Retry-After support off.</summary>
        public ClientDefaultsRetryAfterOptions RetryAfter { get; set; }

        /// <summary>Null: no breaker.</summary>
        public Func<IServiceProvider, IAsyncPolicy<HttpResponseMessage>> GetCircuitBreakerPolicy { get; set; }
    }

    public class ClientDefaultsRetryOptions
    {
        public TimeSpan Delta { get; set; }
        public TimeSpan Min { get; set; }
        public TimeSpan Max { get; set; }
        public int Retries { get; set; }
        public Func<IServiceProvider, HttpRetryDetectionStrategy> GetStrategy { get; set; }
        public string HandlerName { get; set; }
        public string RetryAfterHandlerName { get; set; }
        public string LinkName { get; set; }
    }

    public class ClientDefaultsRetryAfterOptions
    {
        public string BreakerName { get; set; }

        /// <summary>The longest Retry-After wait that is honoured.</summary>
        public TimeSpan Tolerance { get; set; }
    }

    public static class ClientDefaultsServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TClient"/> as a singleton made by <typeparamref name="TFactory"/>
        /// on a pipeline with retries and the breaker that <paramref name="getOptions"/> describes.
        /// </summary>
        public static IServiceCollection AddOAuth2ClientWithDefaults<TClient, TFactory>(this IServiceCollection services,
            Func<IServiceProvider, ClientDefaultsOptions> getOptions)
            where TClient : class
            where TFactory : IOAuth2ClientFactory<TClient>
        {
            services.TryAddSingleton(sp =>
            {
                var options = getOptions(sp);
                if (options.OAuth2Options != null)
                {
                    throw new NotSupportedException("App-level OAuth2 sign-in is not part of this stand-in; use a custom signer.");
                }
                var builder = new RestClientPipelineBuilder();
                var retry = options.Retry;
                if (retry != null && retry.Retries > 0)
                {
                    var strategy = retry.GetStrategy?.Invoke(sp) ?? new HttpRetryDetectionStrategy();
                    builder.AddHandler(() => new RetryHandler(strategy, retry, options.RetryAfter));
                }
                if (options.GetCircuitBreakerPolicy != null)
                {
                    builder.UsePolicy(options.GetCircuitBreakerPolicy(sp));
                }
                return sp.GetRequiredService<TFactory>().CreateBare(options.RestClientOptions, builder);
            });
            return services;
        }
    }
}

/*
 * Registers an IDerivativesClient with the DI container in one of three ways: bare, two-legged
 * OAuth, or three-legged with a desktop token signer. The bare path stores a factory delegate
 * through AddDerivativesClient. The two- and three-legged paths pass a
 * ClientDefaultsOptions-producing delegate to AddOAuth2ClientWithDefaults through
 * AddDerivativesDefault. Each path ends in AddDerivativesShared, which calls AddDerivatives.
 * Options are read from IOptions inside those delegates when the container invokes them, not at
 * registration, so configuration can be added after these calls. GetDefaultOptions assembles the
 * shared retry, retry-after and optional circuit-breaker settings.
 */
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.DevPortal;
using Autodesk.Http.OAuth.Implementation;
using Autodesk.Http.Pipeline;
using Autodesk.Http.Retry;
using Autodesk.Derivatives.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Net;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods for <see cref="IServiceCollection"/>.
    /// </summary>
    public static partial class ServiceCollectionExtensions
    {
        /// <summary>
        /// Configures "bare" <see cref="IDerivativesClient"/>.
        /// </summary>
        /// <param name="services">The collection to be configured.</param>
        /// <returns>This instance for chaining.</returns>
        public static IServiceCollection AddDerivativesClientCustomBuilt(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            return AddDerivativesClient(services, sp =>
            {
                // The options and their null checks are evaluated only when the container first
                // invokes this delegate, so a missing RestClientOptions or Builder surfaces at
                // resolution rather than here.
                DerivativesBareOptions options = sp.GetRequiredService<IOptions<DerivativesBareOptions>>().Value;
                Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
                Check.IsNotNull(options.Builder, nameof(options.Builder));
                // The factory's CreateBare receives the configured options and pipeline builder
                // directly, with none of the retry or OAuth defaults applied by the other two
                // registrations.
                return sp.GetRequiredService<IDerivativesClientFactory>().CreateBare(
                    options.RestClientOptions,
                    options.Builder
                );
            });
        }

        /// <summary>
        /// Configures two-legged <see cref="IDerivativesClient"/>.
        /// </summary>
        /// <param name="services">The collection to be configured.</param>
        /// <returns>This instance for chaining.</returns>
        public static IServiceCollection AddDerivativesClientTwoLegged(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            return AddDerivativesDefault(services, sp=>
            {
                DerivativesTwoLeggedOptions options = sp.GetRequiredService<IOptions<DerivativesTwoLeggedOptions>>().Value;
                Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
                Check.IsNotNull(options.OAuth2Options, nameof(options.OAuth2Options));
                // OAuth2Options is passed through as given, unlike the three-legged path.
                return GetDefaultOptions(
                    options.RestClientOptions,
                    options.OAuth2Options,
                    options.Retries,
                    options.CircuitBreaker,
                    options.RetryAfter
                );
            });
        }

        /// <summary>
        /// Configures three-legged <see cref="IDerivativesClient"/>.
        /// </summary>
        /// <param name="services">The collection to be configured.</param>
        /// <returns>This instance for chaining.</returns>
        public static IServiceCollection AddDerivativesClientThreeLegged(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            return AddDerivativesDefault(services, sp =>
            {
                DerivativesThreeLeggedOptions options = sp.GetRequiredService<IOptions<DerivativesThreeLeggedOptions>>().Value;
                Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
                Check.IsNotNull(options.DesktopTokenProvider, nameof(options.DesktopTokenProvider));
                Check.IsNotNull(options.DesktopTokenInvalidate, nameof(options.DesktopTokenInvalidate));
                // This assigns to the Authorization of the shared options instance, replacing any
                // CustomSigner already configured there.
                options.RestClientOptions.Authorization.CustomSigner = new DesktopRequestSigner(
                    options.DesktopTokenProvider,
                    options.DesktopTokenInvalidate
                );
                // OAuth2 options are null here, so the request signer set just above is the only
                // authorization this path adds.
                return GetDefaultOptions(
                    options.RestClientOptions,
                    null,
                    options.Retries,
                    options.CircuitBreaker,
                    options.RetryAfter
                );
            });
        }

        private static IServiceCollection AddDerivativesDefault(
            this IServiceCollection services,
            Func<IServiceProvider,ClientDefaultsOptions> gettor
        )
        {
            Check.IsNotNull(services, nameof(services));
            // The gettor is handed on uninvoked, so the options checks inside it run only when
            // that call uses it.
            return services.AddDerivativesShared().AddOAuth2ClientWithDefaults<IDerivativesClient,IDerivativesClientFactory>(gettor);
        }

        private static IServiceCollection AddDerivativesClient(
            this IServiceCollection services,
            Func<IServiceProvider,IDerivativesClient> gettor
        )
        {
            Check.IsNotNull(services, nameof(services));
            // TryAddSingleton leaves an existing IDerivativesClient registration in place, so if
            // one is already present this gettor is ignored and the first registration wins.
            services.TryAddSingleton(gettor);
            return services.AddDerivativesShared();
        }

        private static IServiceCollection AddDerivativesShared(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            return services.AddDerivatives();
        }

        private static ClientDefaultsOptions GetDefaultOptions(
            RestClientOptions restClientOptions,
            PipelineOptions oauthOptions,
            int retries,
            CircuitBreakerConfig dsBreakerConfig,
            bool addRetryAfterSupport
        )
        {
            // Only the retry count comes from the caller; the backoff delta, minimum and maximum
            // are the RetryConstants defaults, and LinkName reuses the shared RetryLinkName key.
            ClientDefaultsOptions results = new ClientDefaultsOptions
            {
                RestClientOptions = restClientOptions,
                OAuth2Options = oauthOptions,
                Retry = new ClientDefaultsRetryOptions
                {
                    Delta =RetryConstants.DefaultClientBackoff,
                    Min = RetryConstants.DefaultMinBackoff,
                    Max =RetryConstants.DefaultMaxBackoff,
                    Retries = retries,
                    GetStrategy = sp => new HttpRetryDetectionStrategy(),
                    HandlerName = "IDerivativesClient-RetryHandler",
                    RetryAfterHandlerName = "IDerivativesClient-RetryAfterHandler",
                    LinkName = Autodesk.Derivatives.Client.Constants.RetryLinkName
                },
                RetryAfter = !addRetryAfterSupport ? null : new ClientDefaultsRetryAfterOptions()
                {
                    BreakerName = "IDerivativesClient-RetryAfterCircuitBreaker",
                    Tolerance = RetryConstants.DefaultMaxBackoff,
                }
            };
            // With a null breaker config, GetCircuitBreakerPolicy is never assigned and keeps
            // whatever value ClientDefaultsOptions starts with.
            if ( dsBreakerConfig != null )
            {
                // The policy is built lazily from the service provider each time this delegate
                // runs, using the ICircuitBreakerPolicyFactory registered in the container.
                results.GetCircuitBreakerPolicy = sp => sp.GetRequiredService<ICircuitBreakerPolicyFactory>()
                    .CreatePolicy<DerivativesException>(dsBreakerConfig, (ex) =>
                    {
                        // The breaker counts a DerivativesException only when its response status
                        // code is in DefaultBreakCodes; other failures leave the breaker's state
                        // unchanged.
                        return CircuitBreakerPolicyFactory.DefaultBreakCodes.Contains(ex.Response.StatusCode);
                    },
                    null,
                    Enumerable.Empty<HttpStatusCode>())
                ;
            }
            return results;
        }
    }
}

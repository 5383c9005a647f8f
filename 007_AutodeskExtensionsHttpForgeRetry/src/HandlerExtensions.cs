using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Provides extensions to add HTTP handlers to a <see cref="IServiceCollection"/> and a <see cref="IHttpClientBuilder"/>.
    /// </summary>
    public static class HandlerExtensions
    {
        /// <summary>
        /// Registers necessary services for the <see cref="RetryingHandler"/>.
        /// </summary>
        /// <param name="services">A service collection to register services with.</param>
        /// <param name="retryPolicyConfig">Configuration information for the retry policies.</param>
        /// <returns>The service collection that was extended.</returns>
        public static IServiceCollection AddForgeRetryHandlerServices(this IServiceCollection services, IRetryPolicyConfig retryPolicyConfig)
        {
            // The config is shared as a singleton. The handler is transient because the HTTP
            // client factory must get a fresh handler instance each time it builds a pipeline; a
            // shared instance would fail when reused.
            return services
                .AddSingleton(retryPolicyConfig)
                .AddTransient<RetryingHandler>();
        }

        /// <summary>
        /// Registers necessary services for the <see cref="RetryingHandler"/> with default configuration.
        /// </summary>
        /// <param name="services">A service collection to register services with.</param>
        /// <returns>The service collection that was extended.</returns>
        public static IServiceCollection AddForgeRetryHandlerServices(this IServiceCollection services)
        {
            // The defaults are 3 retries, a 1 s first wait, a 2 s Retry-After extra, and a 15
            // minute Retry-After ceiling.
            return services
                .AddSingleton<IRetryPolicyConfig>(new RetryPolicyConfig())
                .AddTransient<RetryingHandler>();
        }



        /// <summary>
        /// Extends the provided <see cref="IHttpClientBuilder"/> with a <see cref="RetryingHandler"/>.
        /// </summary>
        /// <param name="builder">An existing builder to extend.</param>
        /// <returns>The builder.</returns>
        public static IHttpClientBuilder AddForgeRetryHandler(this IHttpClientBuilder builder)
        {
            // RetryingHandler is resolved from the container, so one of the
            // AddForgeRetryHandlerServices overloads must have registered it first, or resolution
            // fails when the client is created.
            return builder.AddHttpMessageHandler<RetryingHandler>();
        }
    }
}

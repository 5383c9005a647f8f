using Autodesk.Derivatives.Client;
using Autodesk.Extensions;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers what the AddDerivativesClient* entry points resolve: options, the fluent REST
        /// client factory, the circuit-breaker policy factory and <see cref="IDerivativesClientFactory"/>.
        /// An <see cref="Logging.ILoggerFactory"/> must be registered by the caller.
        /// </summary>
        public static IServiceCollection AddDerivatives(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            services.AddOptions();
            services.TryAddSingleton<IFluentRestClientFactory, FluentRestClientFactory>();
            services.TryAddSingleton<ICircuitBreakerPolicyFactory, CircuitBreakerPolicyFactory>();
            services.TryAddSingleton<IDerivativesClientFactory, DerivativesClientFactory>();
            return services;
        }
    }
}

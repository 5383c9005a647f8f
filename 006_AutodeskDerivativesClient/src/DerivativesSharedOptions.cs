/*
 * Holds defaults shared by the two-legged and three-legged option classes: new REST client
 * options, three retries, the retry-after flag on, and a circuit-breaker configuration that the
 * protected constructor fills in.
 */
using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;
using System;

namespace Autodesk.Derivatives.Client
{
    public abstract class
    DerivativesSharedOptions
    {
        public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();

        public int Retries { get; set; } = 3;

        public bool RetryAfter { get; set; } = true;

        protected
        DerivativesSharedOptions()
        {
            // Name evaluates to "IDerivativesClient-CircuitBreaker".
            CircuitBreaker = new CircuitBreakerConfig
            {
                DurationOfBreak = TimeSpan.FromSeconds(15),
                FailureThreshold = 0.6,
                MinimumThroughput = 16,
                Name = nameof(IDerivativesClient) + "-" + nameof(CircuitBreaker),
                SamplingWindow = TimeSpan.FromSeconds(13)
            };
        }

        public CircuitBreakerConfig CircuitBreaker { get; set; }
    }
}

// Stand-in for the outside fluent REST library's circuit breaker (Autodesk.Http.CircuitBreaker), built on Polly's advanced breaker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Polly;

namespace Autodesk.Http.CircuitBreaker
{
    public class CircuitBreakerConfig
    {
        public string Name { get; set; }
        public TimeSpan DurationOfBreak { get; set; }
        public double FailureThreshold { get; set; }
        public int MinimumThroughput { get; set; }
        public TimeSpan SamplingWindow { get; set; }
    }

    public interface ICircuitBreakerPolicyFactory
    {
        /// <summary>
        /// A breaker that counts <typeparamref name="TException"/>s matching <paramref name="exceptionPredicate"/>,
        /// answers matching <paramref name="resultPredicate"/> (null: none) and answers with a status in
        /// <paramref name="breakCodes"/> as failures.
        /// </summary>
        IAsyncPolicy<HttpResponseMessage> CreatePolicy<TException>(CircuitBreakerConfig config, Func<TException, bool> exceptionPredicate,
            Func<HttpResponseMessage, bool> resultPredicate, IEnumerable<HttpStatusCode> breakCodes) where TException : Exception;
    }

    public class CircuitBreakerPolicyFactory : ICircuitBreakerPolicyFactory
    {
        public static readonly IReadOnlyList<HttpStatusCode> DefaultBreakCodes = new[]
        {
            HttpStatusCode.InternalServerError, HttpStatusCode.BadGateway, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout,
        };

        public IAsyncPolicy<HttpResponseMessage> CreatePolicy<TException>(CircuitBreakerConfig config, Func<TException, bool> exceptionPredicate,
            Func<HttpResponseMessage, bool> resultPredicate, IEnumerable<HttpStatusCode> breakCodes) where TException : Exception
        {
            var codes = (breakCodes ?? Enumerable.Empty<HttpStatusCode>()).ToList();
            return Policy<HttpResponseMessage>
                .Handle(exceptionPredicate ?? (_ => true))
                .OrResult(r => codes.Contains(r.StatusCode) || (resultPredicate?.Invoke(r) ?? false))
                .AdvancedCircuitBreakerAsync(config.FailureThreshold, config.SamplingWindow, config.MinimumThroughput, config.DurationOfBreak);
        }
    }
}

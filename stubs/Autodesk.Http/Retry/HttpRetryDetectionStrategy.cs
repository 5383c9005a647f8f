// Stand-in for the outside fluent REST library's retry pieces (Autodesk.Http.Retry): backoff constants, transient-failure rules, the retrying handler.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.OAuth.Implementation;
using Polly;

namespace Autodesk.Http.Retry
{
    public static class RetryConstants
    {
        public static readonly TimeSpan DefaultClientBackoff = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan DefaultMinBackoff = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan DefaultMaxBackoff = TimeSpan.FromSeconds(10);
    }

    /// <summary>Retries connection failures and 408, 429, 500, 502, 503, 504 answers.</summary>
    public class HttpRetryDetectionStrategy
    {
        static readonly int[] TransientCodes = { 408, 429, 500, 502, 503, 504 };

        public virtual bool IsTransient(HttpResponseMessage response) => TransientCodes.Contains((int)response.StatusCode);

        public virtual bool IsTransient(HttpRequestException exception) => true;
    }

    /// <summary>
    /// Resends a transient failure up to Retries times, waiting Min + Delta * 2^(n-1) capped at Max,
    /// or the answer's Retry-After when retry-after support is on and it is within Tolerance.
    /// </summary>
    public sealed class RetryHandler : DelegatingHandler
    {
        readonly HttpRetryDetectionStrategy _strategy;
        readonly ClientDefaultsRetryOptions _retry;
        readonly ClientDefaultsRetryAfterOptions _retryAfter;

        public RetryHandler(HttpRetryDetectionStrategy strategy, ClientDefaultsRetryOptions retry, ClientDefaultsRetryAfterOptions retryAfter)
        {
            _strategy = strategy;
            _retry = retry;
            _retryAfter = retryAfter;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Policy<HttpResponseMessage>
                .Handle<HttpRequestException>(_strategy.IsTransient)
                .OrResult(_strategy.IsTransient)
                .WaitAndRetryAsync(_retry.Retries, (attempt, outcome, context) => Delay(attempt, outcome.Result), (outcome, delay, attempt, context) =>
                {
                    outcome.Result?.Dispose();
                    return Task.CompletedTask;
                })
                .ExecuteAsync(token => base.SendAsync(request, token), cancellationToken);
        }

        TimeSpan Delay(int attempt, HttpResponseMessage response)
        {
            var retryAfter = response?.Headers.RetryAfter;
            var wait = retryAfter?.Delta ?? (retryAfter?.Date - DateTimeOffset.UtcNow);
            if (_retryAfter != null && wait != null && wait.Value <= _retryAfter.Tolerance)
            {
                return wait.Value < TimeSpan.Zero ? TimeSpan.Zero : wait.Value;
            }
            var backoff = _retry.Min.Ticks + _retry.Delta.Ticks * (1L << Math.Min(attempt - 1, 30));
            return TimeSpan.FromTicks(Math.Min(backoff, _retry.Max.Ticks));
        }
    }
}

using Polly;
using Polly.Contrib.WaitAndRetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FoundationLogger = Microsoft.Extensions.Logging.ILogger;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Provides static factory methods to create <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handle
    /// retries of group-wise combined retry policies.
    /// </summary>
    public static class ForgePolicies
    {
        /// <summary>
        /// A policy key to use to identify retries of exceptions and exponential backoff retries.
        /// </summary>
        private const string DefaultPolicyKey = "ForgeDefaultRetryPolicy";



        /// <summary>
        /// A policy key to use to identify timeout retries.
        /// </summary>
        private const string TimeoutPolicyKey = "ForgeTimeoutRetryPolicy";



        /// <summary>
        /// A policy key to use to identify retries of responses that include a "Retry-After" header.
        /// </summary>
        private const string HeaderPolicyKey = "ForgeHeaderRetryPolicy";



        /// <summary>
        /// A policy key to use to identify IOException retries.
        /// </summary>
        private const string ConnectionPolicyKey = "ForgeConnectionRetryPolicy";



        /// <summary>
        /// The policy key to use for the wrapped policy created by <see cref="StandardRetry"/>.
        /// </summary>
        private const string WrappedPolicyKey = "ForgeWrappedRetryPolicy";



        /// <summary>
        /// Creates an <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handles retries of group-wise combined retry policies
        /// that combine an overall retry count with a decorrelated jitter backoff algorithm, 429 Retry-After header-based retries,
        /// and connection timeouts as well as `SocketError.ConnectionReset` socket exceptions.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        /// <returns>An async policy to handle retries of HTTP calls.</returns>
        public static IAsyncPolicy<HttpResponseMessage> StandardRetry(IRetryPolicyConfig config, FoundationLogger logger)
        {
            // Validated here because the child policy factories read config members directly and
            // would otherwise fail with a less helpful NullReferenceException.
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // The first policy is the outermost, so ConnectionRetry sees an exception first and
            // NormalRetry sees a result last. Each policy keeps its own retry count, so one call
            // can be attempted more than Retries + 1 times when different failure kinds occur.
            return Policy.WrapAsync(
                NormalRetry(config, logger),
                RetryAfter(config, logger),
                TimeoutRetry(config, logger),
                ConnectionRetry(config, logger)
            ).WithPolicyKey(WrappedPolicyKey);
        }



        /// <summary>
        /// Creates an <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handles retries of HTTP 429 responses that include the "Retry-After" header.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        /// <returns>An async policy to handle retries of HTTP calls.</returns>
        private static IAsyncPolicy<HttpResponseMessage> RetryAfter(IRetryPolicyConfig config, FoundationLogger logger)
        {
            // Any response whose Retry-After is below MaximumRetryAfterWait is handled here,
            // whatever its status code. Responses at or above that limit match neither this policy
            // nor NormalRetry, so they go back to the caller without a retry.
            return Policy.HandleResult<HttpResponseMessage>(r => RetryInspection.IsRetryAfterResponse(config, r))
                .WaitAndRetryAsync(config.Retries, (retryCount, result, context) =>
                {
                    // The handle predicate already required a Retry-After value, so a missing
                    // header here means the response changed between inspection and sleep
                    // calculation.
                    var retryAfter = RetryInspection.GetRetryAfter(result?.Result)
                    ?? throw new InvalidOperationException("Retry-After header is missing");

                    // The server's delay is treated as a minimum, and a jittered extra is added on
                    // top.
                    return GetSleepDurationForRetryAfter(config.MedianRetryAfterWait, retryAfter);
                }, (result, timeSpan, retryCount, context) =>
                {
                    // Polly awaits this task, so the logging must stay synchronous or be returned
                    // as a task.
                    logger.LogRetry(result.Result, result.Exception, timeSpan, retryCount, context);
                    return Task.CompletedTask;
                })
                .WithPolicyKey(HeaderPolicyKey);
        }



        /// <summary>
        /// Creates an <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handles retries of HTTP response results with code 500, 502, 503, 504 or 599,
        /// as well as equal to 429 or 408, using a decorrelated jitter backoff algorithm with an overall upper bound on wait time.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        /// <returns>An async policy to handle retries of HTTP calls.</returns>
        private static IAsyncPolicy<HttpResponseMessage> NormalRetry(IRetryPolicyConfig config, FoundationLogger logger)
        {
            // IsTransientHttpError rejects any response carrying Retry-After, so a 429 with that
            // header is left to RetryAfter rather than also backed off here.
            return Policy
                .HandleResult<HttpResponseMessage>(RetryInspection.IsTransientHttpError)
                .WaitAndRetryAsync(GetSleepDurations(config.MedianFirstWait, config.Retries), (result, span, retryCount, context) =>
                {
                    logger.LogRetry(result.Result, result.Exception, span, retryCount, context);
                })
                .WithPolicyKey(DefaultPolicyKey);
        }



        /// <summary>
        /// Gets an enumerable of sleep durations to progressively wait between retrying attempts.
        /// </summary>
        /// <param name="medianFirstWait">A time to tentatively wait before doing the first retry.</param>
        /// <param name="retries">The maximum number of sleep durations to provide.</param>
        /// <returns>An enumerable of sleep durations.</returns>
        internal static IEnumerable<TimeSpan> GetSleepDurations(TimeSpan medianFirstWait, int retries)
        {
            // Waits are randomized around a nominal first wait that grows roughly exponentially.
            // This keeps clients that failed together from retrying in lockstep.
            return Backoff.DecorrelatedJitterBackoffV2(medianFirstWait, retries);
        }



        /// <summary>
        /// Gets a sleep duration to wait when the HTTP header retry policy is met.
        /// </summary>
        /// <param name="medianRetryAfterWait">A time to tentatively wait before doing the first retry.</param>
        /// <param name="retryAfterDelay">A <see cref="TimeSpan"/> indicating for how long to delay at minimum.</param>
        /// <returns>A <see cref="TimeSpan"/> that indicates for how long to delay.</returns>
        internal static TimeSpan GetSleepDurationForRetryAfter(TimeSpan medianRetryAfterWait, TimeSpan retryAfterDelay)
        {
            // Asking for a single duration gives one randomized value based on
            // medianRetryAfterWait; Single() relies on the backoff returning exactly one item. For
            // example, Retry-After of 10 s with a 2 s median waits about 10 s plus a random extra.
            var jitteredExtra = GetSleepDurations(medianRetryAfterWait, 1).Single();
            // TimeSpan addition throws OverflowException if the sum exceeds TimeSpan.MaxValue;
            // MaximumRetryAfterWait keeps retryAfterDelay bounded.
            return retryAfterDelay + jitteredExtra;
        }



        /// <summary>
        /// Creates an <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handles HTTP timeout retries.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        /// <returns>An async policy to handle retries of HTTP calls.</returns>
        private static IAsyncPolicy<HttpResponseMessage> TimeoutRetry(IRetryPolicyConfig config, FoundationLogger logger)
        {
            // The exception-only policy is adapted with AsAsyncPolicy so it can be wrapped with
            // the result-typed policies; results pass through it untouched.
            return Policy
                .Handle<TimeoutException>()
                .WaitAndRetryAsync(GetSleepDurations(config.MedianFirstWait, config.Retries), (exception, span, retryCount, context) =>
                {
                    // No response exists when an exception is thrown, so only the exception is
                    // logged.
                    logger.LogRetry(null, exception, span, retryCount, context);
                })
                .AsAsyncPolicy<HttpResponseMessage>()
                .WithPolicyKey(TimeoutPolicyKey);
        }



        /// <summary>
        /// Creates an <see cref="IAsyncPolicy{HttpResponseMessage}"/> that handles IOExceptions and `SocketError.ConnectionReset` connection exceptions.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        /// <returns>An async policy to handle retries of HTTP calls.</returns>
        private static IAsyncPolicy<HttpResponseMessage> ConnectionRetry(IRetryPolicyConfig config, FoundationLogger logger)
        {
            // Only exceptions accepted by IsTransientConnectionError are retried; other
            // HttpRequestExceptions propagate immediately.
            return Policy
                .Handle<HttpRequestException>(RetryInspection.IsTransientConnectionError)
                .WaitAndRetryAsync(GetSleepDurations(config.MedianFirstWait, config.Retries), (exception, span, retryCount, context) =>
                {
                    logger.LogRetry(null, exception, span, retryCount, context);
                })
                .AsAsyncPolicy<HttpResponseMessage>()
                .WithPolicyKey(ConnectionPolicyKey);
        }
    }
}

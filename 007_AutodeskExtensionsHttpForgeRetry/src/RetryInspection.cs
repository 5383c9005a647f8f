using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Provides static methods to inspect the details of failed HTTP requests and determine whether a request should be retried.
    /// </summary>
    internal static class RetryInspection
    {
        /// <summary>
        /// Additional HTTP status code.
        /// </summary>
        private const HttpStatusCode TooManyRequests = (HttpStatusCode)429;



        /// <summary>
        /// Indicates whether the response indicates an HTTP 429 response with a 'Retry-After' delay, as opposed to an HTTP 429 response
        /// with no 'Retry-After' delay, which would indicate exponential backoff.
        /// </summary>
        /// <param name="config">The configuration information to use for configuring retry policies.</param>
        /// <param name="response">The response that was returned from the HTTP call.</param>
        /// <returns>True if the request should be retried using the 'Retry-After' header; false otherwise.</returns>
        internal static bool IsRetryAfterResponse(IRetryPolicyConfig config, HttpResponseMessage response)
        {
            var retryAfter = GetRetryAfter(response);

            // The comparison is strict, so a delay exactly equal to the maximum is not honored. A
            // zero delay, as from a past date, still qualifies.
            return retryAfter.HasValue && retryAfter.Value < config.MaximumRetryAfterWait;
        }



        /// <summary>
        /// Indicates whether the response indicates an HTTP error or timeout that should be retried.
        /// </summary>
        /// <param name="response">The response that was returned from the HTTP call.</param>
        /// <returns>True if the request should be retried based on an HTTP error or transient HTTP error; false otherwise.</returns>
        internal static bool IsTransientHttpError(HttpResponseMessage response)
        {
            // Excluding Retry-After responses keeps NormalRetry and RetryAfter from both acting on
            // the same response.
            if (GetRetryAfter(response).HasValue)
            {
                return false;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.RequestTimeout: // 408
                case TooManyRequests: // 429
                case HttpStatusCode.InternalServerError: // 500
                case HttpStatusCode.BadGateway: // 502
                case HttpStatusCode.ServiceUnavailable: // 503
                case HttpStatusCode.GatewayTimeout: // 504
                // 599 is not a named HttpStatusCode, so it is cast from its number.
                case (HttpStatusCode)599:
                    return true;
                default:
                    return false;
            }
        }



        /// <summary>
        /// Gets the Retry-After span out of the provided <see cref="HttpResponseMessage">response</see>.
        /// </summary>
        /// <param name="response">The response to check.</param>
        /// <returns>The retry timespan.</returns>
        public static TimeSpan? GetRetryAfter(HttpResponseMessage response)
        {
            // Null-conditional access lets callers pass a null response, such as a result when an
            // exception occurred, and get null back.
            var retryAfter = response?.Headers?.RetryAfter;

            if (retryAfter == null)
            {
                return null;
            }

            if (!retryAfter.Date.HasValue)
            {
                // The header holds either a delta or a date. Delta may itself be null, which
                // callers treat as no Retry-After.
                return retryAfter.Delta;
            }

            // An absolute date is converted to a wait relative to now; a date already in the past
            // is clamped to zero instead of producing a negative wait.
            var delay = retryAfter.Date.Value - DateTime.UtcNow;
            return delay < TimeSpan.Zero ? TimeSpan.Zero : delay;
        }



        /// <summary>
        /// Determines whether an <see cref="HttpRequestException"/> is caused by a transient connection error that is worth retrying.
        /// </summary>
        /// <param name="requestException">The request exception to check.</param>
        /// <returns>True if the exception is transient in nature; false otherwise.</returns>
        public static bool IsTransientConnectionError(HttpRequestException requestException)
        {
            // Only an IOException directly inside the request exception counts; any other inner
            // exception or a null input yields false.
            if (requestException?.InnerException is IOException)
            {
                // A bare IOException with no further cause is treated as transient.
                if (requestException.InnerException.InnerException == null)
                {
                    return true;
                }

                // When a socket error is the cause, only a connection reset is retried. Other
                // socket errors and other inner causes fall through to false.
                if (requestException.InnerException.InnerException is SocketException)
                {
                    return ((SocketException)requestException.InnerException.InnerException).SocketErrorCode
                        == SocketError.ConnectionReset;
                }
            }

            return false;
        }
    }
}

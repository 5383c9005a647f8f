using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Collections.Generic;
using System.Net.Http;
using FoundationLogger = Microsoft.Extensions.Logging.ILogger;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Provides extensions to loggers for logging retry attempts by the retry handler.
    /// </summary>
    internal static class RetryLoggerExtensions
    {
        /// <summary>
        /// Logs a retry request.
        /// </summary>
        /// <param name="logger">The logger to use for the retry logging.</param>
        /// <param name="response">The HTTP response message that failed.</param>
        /// <param name="exception">The exception that caused the failure.</param>
        /// <param name="span">The time that the retry policy will wait for before performing the retry.</param>
        /// <param name="retryCount">The current number of retries that have been performed by the current policy.</param>
        /// <param name="context">The current policy execution context.</param>
        public static void LogRetry(this FoundationLogger logger, HttpResponseMessage response, Exception exception, TimeSpan span, int retryCount, Context context)
        {
            // A null logger turns logging off instead of failing the retry.
            if (logger == null)
            {
                return;
            }

            // Polly's context values go into a logging scope so structured log sinks can correlate
            // retries of one execution across the wrapped policies.
            var properties = new Dictionary<string, object>
            {
                ["PollyCorrelationId"] = context.CorrelationId,
                ["PollyOperationKey"] = context.OperationKey,
                ["PollyPolicyKey"] = context.PolicyKey,
                ["PollyPolicyWrapKey"] = context.PolicyWrapKey,
                ["RetryCount"] = retryCount,
                ["RetryTimeSpan"] = span,
            };

            // When both are present, the exception takes precedence and the response is not
            // logged.
            if (exception != null)
            {
                using (logger.BeginScope(properties))
                {
                    logger.LogInformation(exception, "Got exception. Retrying call.");
                }
            }
            else if (response != null)
            {
                using (logger.BeginScope(properties))
                {
                    // This dereferences response.RequestMessage, so the response must carry its
                    // originating request, as responses from HttpClient do.
                    logger.LogInformation("Got error response: Request URI: {RetryRequestUri}, Response Status Code: {RetryResponseStatusCode}. Retrying call.", response.RequestMessage.RequestUri, response.StatusCode);
                }
            }
        }
    }
}

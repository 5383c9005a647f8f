using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// An HTTP message handler that uses Polly-based retry policies to retry various kinds of HTTP responses and exceptions.
    /// </summary>
    public class RetryingHandler : PolicyHttpMessageHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RetryingHandler"/> class.
        /// </summary>
        /// <param name="config">Configuration information for the retry policies.</param>
        /// <param name="logger">A logger to use for logging retry attempts.</param>
        public RetryingHandler(IRetryPolicyConfig config, ILogger<RetryingHandler> logger)
            : base(ForgePolicies.StandardRetry(config, logger))
        {
        }
    }
}

using System;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Implements a retry policy configuration that stores the configured information.
    /// </summary>
    public sealed class RetryPolicyConfig : IRetryPolicyConfig
    {
        /// <summary>
        /// Gets the maximum number of retries once any present 'Retry-After'-governed retries have been exhausted.
        /// </summary>
        public int Retries { get; set; } = 3;



        /// <summary>
        /// Gets the nominal amount of time between the first retry attempt and subsequent retry attempts.
        /// </summary>
        public TimeSpan MedianFirstWait { get; set; } = TimeSpan.FromSeconds(1);



        /// <summary>
        /// Gets the nominal amount of time to wait between retry attempts driven by the 'Retry-After' header of a 429 response.
        /// </summary>
        public TimeSpan MedianRetryAfterWait { get; set; } = TimeSpan.FromSeconds(2);



        /// <summary>
        /// Gets the maximum amount of time to wait for a retry from a result with a 'Retry-After' header.
        /// </summary>
        public TimeSpan MaximumRetryAfterWait { get; set; } = TimeSpan.FromMinutes(15);
    }
}

using System;

namespace Autodesk.Extensions.Http.ForgeRetry
{
    /// <summary>
    /// Defines a configuration data type that exposes options for setting up retry policies.
    /// </summary>
    public interface IRetryPolicyConfig
    {
        /// <summary>
        /// Gets the maximum number of retries once any present 'Retry-After'-governed retries have been exhausted.
        /// </summary>
        int Retries { get; }



        /// <summary>
        /// Gets the nominal amount of time between the first retry attempt and subsequent retry attempts.
        /// </summary>
        TimeSpan MedianFirstWait { get; }



        /// <summary>
        /// Gets the nominal amount of time to wait between retry attempts driven by the 'Retry-After' header of a 429 response.
        /// </summary>
        TimeSpan MedianRetryAfterWait { get; }



        /// <summary>
        /// Gets the maximum amount of time to wait for a retry from a result with a 'Retry-After' header.
        /// </summary>
        TimeSpan MaximumRetryAfterWait { get; }
    }
}

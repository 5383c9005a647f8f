using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Options for a Derivatives API client that should use 3-legged tokens, where a <see cref="DesktopPKCEAuthClient "/> is sending the
    /// actual access token
    /// </summary>
    public class
    DerivativesThreeLeggedOptions : DerivativesSharedOptions
    {
        /// <summary>
        /// The token class that is issuing the access tokens.
        /// </summary>
        public Func<CancellationToken, Task<String>>? DesktopTokenProvider { get; set; }

        /// <summary>
        /// Invalidate current token (due to failed use).
        /// </summary>
        public Action? DesktopTokenInvalidate { get; set; }
    }
}

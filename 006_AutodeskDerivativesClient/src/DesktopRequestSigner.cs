using Autodesk.Http;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Signs each request with the desktop user's current token as a bearer token (none when the
    /// provider gives none), and invalidates that token when the service answers 401.
    /// </summary>
    public class DesktopRequestSigner : IRequestSigner
    {
        private readonly Func<CancellationToken, Task<string>> _tokenProvider;
        private readonly Action _tokenInvalidate;

        public DesktopRequestSigner(Func<CancellationToken, Task<string>> tokenProvider, Action tokenInvalidate)
        {
            _tokenProvider = tokenProvider;
            _tokenInvalidate = tokenInvalidate;
        }

        /// <inheritdoc/>
        public async Task SignAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await _tokenProvider(cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <inheritdoc/>
        public void OnUnauthorized(HttpResponseMessage response) => _tokenInvalidate();
    }
}

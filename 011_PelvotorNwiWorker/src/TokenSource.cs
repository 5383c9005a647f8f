/*
 * Stamps every outgoing request with a Bearer token read from an AsyncLocal, so each async flow
 * that sets Token sends its own value.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Worker
{
    public class TokenSource : DelegatingHandler
    {
        private readonly AsyncLocal<string> _token;

        public TokenSource(AsyncLocal<string> token) { _token = token; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);

            return base.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Setting Token changes the value only for the current flow and the flows it starts
        /// afterwards.
        /// </summary>
        public string Token { get => _token.Value; set => _token.Value = value; }
    }
}

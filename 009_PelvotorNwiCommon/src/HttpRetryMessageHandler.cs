using Polly;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Common
{
    /// <summary>
    /// A message handler that provides retry functionality.
    /// </summary>
    public class HttpRetryMessageHandler : DelegatingHandler
    {
        public HttpRetryMessageHandler(HttpClientHandler handler) : base(handler) { }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Retries up to 3 times after the first try, waiting 2, 4 and then 6 seconds. Network
            // errors, cancellations including timeouts, and any non-success status all trigger a
            // retry. The same request object is sent again on each attempt; a failed response is
            // disposed before the next, so its connection is freed.
            return Policy.Handle<HttpRequestException>()
                .Or<TaskCanceledException>()
                .OrResult<HttpResponseMessage>(x => !x.IsSuccessStatusCode)
                .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(retryAttempt * 2), (outcome, delay) => outcome.Result?.Dispose())
                .ExecuteAsync(() => base.SendAsync(request, cancellationToken));
        }
    }
}

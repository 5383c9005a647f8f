/*
 * Checks that RetryingHandler retries a 503 until it gets a success, passes a 400 back after a
 * single call, and waits out a 429's Retry-After before retrying. Each test gives the handler a
 * ScriptedHandler as its inner handler. That handler serves its queued responses in order and
 * counts the sends, so the count shows how many attempts actually went through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions.Http.ForgeRetry;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Nwi.Tests.ForgeRetry
{
    public class RetryingHandlerTests
    {
        /// <summary>
        /// Inner handler that answers each send with the next queued factory's response. Sending
        /// past the end of the queue makes Dequeue throw, so queuing two responses also caps a test
        /// at two attempts.
        /// </summary>
        sealed class ScriptedHandler : HttpMessageHandler
        {
            readonly Queue<Func<HttpResponseMessage>> _responses;
            public int Calls;

            public ScriptedHandler(params Func<HttpResponseMessage>[] responses)
            {
                _responses = new Queue<Func<HttpResponseMessage>>(responses);
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Calls++;
                var response = _responses.Dequeue()();
                // Links each response to the request that produced it, as a real transport's
                // response would be.
                response.RequestMessage = request;
                return Task.FromResult(response);
            }
        }

        static HttpClient Client(ScriptedHandler inner)
        {
            // The 5 ms median waits keep the retry in the first test quick. The third test checks
            // that its 1 s Retry-After still sets the wait.
            var config = new RetryPolicyConfig
            {
                MedianFirstWait = TimeSpan.FromMilliseconds(5),
                MedianRetryAfterWait = TimeSpan.FromMilliseconds(5),
            };
            // Each call builds a new handler and client, so no handler is shared between tests.
            var handler = new RetryingHandler(config, NullLogger<RetryingHandler>.Instance) { InnerHandler = inner };
            return new HttpClient(handler);
        }

        [Fact]
        public async Task ServiceUnavailableIsRetriedUntilSuccess()
        {
            var inner = new ScriptedHandler(
                () => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable),
                () => new HttpResponseMessage(HttpStatusCode.OK));

            var response = await Client(inner).GetAsync("http://127.0.0.1/x");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Two calls: the 503, then the OK behind it.
            Assert.Equal(2, inner.Calls);
        }

        [Fact]
        public async Task BadRequestIsNotRetried()
        {
            var inner = new ScriptedHandler(
                () => new HttpResponseMessage(HttpStatusCode.BadRequest),
                () => new HttpResponseMessage(HttpStatusCode.OK));

            var response = await Client(inner).GetAsync("http://127.0.0.1/x");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // One call only, so the queued OK is never reached.
            Assert.Equal(1, inner.Calls);
        }

        [Fact]
        public async Task RetryAfterIsWaitedBeforeTheRetry()
        {
            var inner = new ScriptedHandler(
                () =>
                {
                    var r = new HttpResponseMessage((HttpStatusCode)429);
                    r.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromSeconds(1));
                    return r;
                },
                () => new HttpResponseMessage(HttpStatusCode.OK));

            var watch = Stopwatch.StartNew();
            var response = await Client(inner).GetAsync("http://127.0.0.1/x");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(2, inner.Calls);
            // At least 1 s elapsed shows that the header's value, not the 5 ms median, decided the
            // wait.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1), watch.Elapsed.ToString());
        }
    }
}

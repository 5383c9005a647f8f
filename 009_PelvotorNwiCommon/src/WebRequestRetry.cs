/*
 * Sends one web request with a 30-second timeout per attempt, and retries timeouts and some HTTP
 * error statuses. It completes a Task<bool> that is true once the response handler has run and
 * false otherwise. The public MakeRequest resets the retry count and starts the first attempt.
 * Each attempt builds a fresh request, races it against the timeout and hands whichever finishes
 * first to ProcessResponse. That step returns either a finished result or the task of a delayed
 * retry, and at most three retries share one counter across every failure kind.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Common
{
    public class WebRequestRetry
    {
        private string m_requestName;
        /// <summary>
        /// Holds the attempt now running, which ProcessResponse and DoRetry read to abort it or log
        /// its URI, so an instance runs one request sequence at a time.
        /// </summary>
        private WebRequest m_current_request;
        private ILogger m_logger;
        private Func<WebRequest> m_requestBuilder;
        private Action<WebResponse> m_responseHandler;
        /// <summary>
        /// Counts the retries used so far in this run; ConsiderRetry raises it before checking, and
        /// DoRetry derives the default wait from it.
        /// </summary>
        private int m_retry;
        private const int maxRetries = 3;

        public WebRequestRetry(string requestName, ILogger logger, Func<WebRequest> requestBuilder, Action<WebResponse> responseHandler)
        {
            m_requestName = requestName;
            m_logger = logger;
            m_requestBuilder = requestBuilder;
            m_responseHandler = responseHandler;
        }

        public Task<bool> MakeRequest()
        {
            m_retry = 0;
            // The null Task only picks the private overload, whose Task parameter lets DoRetry
            // pass it straight to ContinueWith.
            return MakeRequest(null as Task);
        }

        private Task<bool> MakeRequest(Task t)
        {
            // A new request is built per attempt, since a WebRequest gives one response and cannot
            // be sent again.
            m_current_request = m_requestBuilder();

            Task<WebResponse> getResponseTask = m_current_request.GetResponseAsync();

            // Completes with a null response after 30 seconds, which ProcessResponse treats as the
            // timeout signal.
            Task<WebResponse> timeoutTask = Task.Delay(TimeSpan.FromSeconds(30))
                .ContinueWith((t1) => null as WebResponse);

            // what happens first - we get a response or we hit the timeout?
            Task<Task<bool>> firstCompleteTask =
                Task.Factory.ContinueWhenAny(new[] { getResponseTask, timeoutTask }, ProcessResponse);

            // ProcessResponse yields a Task<bool> that may itself be a pending retry, so the outer
            // task is unwrapped to follow the whole chain.
            return firstCompleteTask.Unwrap();
        }

        private Task<bool> ProcessResponse(Task<WebResponse> respTask)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            try
            {
                // Result rethrows a faulted request as an AggregateException, caught below; the
                // using disposes the response after the handler has run.
                using (WebResponse resp = respTask.Result)
                {
                    if (resp == null)
                    {
                        // timed out.
                        m_current_request.Abort();
                        // The request is aborted before a retry or a false result; a timeout with
                        // no retries left returns false without logging.
                        if (ConsiderRetry())
                        {
                            return DoRetry();
                        }
                        else
                        {
                            tcs.SetResult(false);
                        }
                    }
                    else
                    {
                        // An exception from the handler that is not an AggregateException is not
                        // caught here and faults the returned task.
                        m_responseHandler(resp);
                        tcs.SetResult(true);
                    }
                }
            }
            catch (AggregateException age)
            {
                // Flatten and GetBaseException reach the innermost cause, so a WebException nested
                // in aggregates is still recognised.
                Exception e = age.Flatten().GetBaseException();
                if (e is WebException we)
                {
                    // Get response from the exception - need the response to close the connection cleanly.
                    WebResponse if_we_have_one = we.Response;

                    // We may have a status that should trigger a retry.
                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        // ProtocolError means the server answered with an error status; other
                        // WebException statuses fall through to the log without retrying.
                        var status_code = (we.Response as HttpWebResponse)?.StatusCode;
                        // These four statuses retry after 5 seconds times the retry number: 5,
                        // then 10, then 15 seconds.
                        if (status_code == HttpStatusCode.InternalServerError
                            || status_code == HttpStatusCode.BadGateway
                            || status_code == HttpStatusCode.GatewayTimeout
                            || status_code == HttpStatusCode.RequestTimeout)
                        {
                            if (ConsiderRetry())
                            {
                                if_we_have_one?.Close();
                                return DoRetry();
                            }
                        }
                        else if (status_code == HttpStatusCode.ServiceUnavailable // 503
                            || status_code == (HttpStatusCode)429) // 429
                        {
                            // Respect the Retry-After header
                            string rt = (we.Response as HttpWebResponse).Headers[HttpResponseHeader.RetryAfter];
                            // Only a whole number of seconds below 60 retries; a date-form
                            // Retry-After fails TryParse, and that, a wait of 60 or more, or no
                            // header at all fails the request.
                            if (!string.IsNullOrEmpty(rt) && int.TryParse(rt, out int retry) && retry < 60)
                            {
                                if (ConsiderRetry())
                                {
                                    if_we_have_one?.Close();
                                    // Waits the server's value, so Retry-After: 20 waits 20
                                    // seconds, and the retry still counts toward the limit of
                                    // three.
                                    return DoRetry(retry);
                                }
                            }
                        }
                    }

                    // make sure any socket gets closed.
                    if_we_have_one?.Close();
                }
                // Every caught failure that does not retry ends here and is logged with the
                // request name, the URI and the base exception's message.
                m_logger?.LogLine(m_requestName + " Failed. uri = " + m_current_request.RequestUri.ToString()
                    + ", exception = " + e.Message);

                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        private Task<bool> DoRetry()
        {
            // m_retry has already been raised by ConsiderRetry, so the first retry waits 5
            // seconds, not 0.
            return DoRetry(5 * m_retry);
        }

        private Task<bool> DoRetry(int retryWait)
        {
            m_logger?.LogLine("Retry " + m_retry.ToString() + " (" + retryWait.ToString() + "s) for " + m_requestName
                + ". uri = " + m_current_request.RequestUri.ToString());

            // ContinueWith passes the finished delay task into MakeRequest(Task), and Unwrap
            // yields that new attempt's result.
            return Task.Delay(TimeSpan.FromSeconds(retryWait))
                .ContinueWith(MakeRequest).Unwrap();
        }

        private bool ConsiderRetry()
        {
            // The third call returns true with m_retry at 3; the fourth makes it 4 and returns
            // false, so at most four attempts run.
            ++m_retry;
            return m_retry <= maxRetries;
        }
    }

}

/*
 * Loads a project's member list from the construction admin users endpoint into one shared
 * AssigneeProviderResult so issues can be assigned. Populate first fetches the page that starts
 * after the assignees already held, using the server's default page size. If that page reports a
 * next URL, Populate requests every remaining offset at once and merges all of them in a single
 * continuation. With full set, the caller blocks until the merge is done; otherwise the
 * continuation is kept as the pending task, which IsPending reports and Dispose cancels and waits
 * for.
 */
using Autodesk.Pelvotor.Gui.Interface;
using Pelvotor.Nwi.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Pelvotor.Nwi.Plugins
{
    internal class ProjectUsers : IDisposable
    {
        public string ProjectId { get; }
        public AssigneeProviderResult Result { get; }
        /// <summary>
        /// True only while a non-full Populate's background page merge is running; the continuation
        /// sets the task back to null when it finishes, and a task stored after that has completed.
        /// </summary>
        public bool IsPending
        {
            get
            {
                return m_pending_task?.IsCompleted == false;
            }
        }

        private Task m_pending_task;
        /// <summary>
        /// Shared by every page request, so one Cancel in Dispose aborts all requests still in
        /// flight.
        /// </summary>
        private CancellationTokenSource m_token_source = new CancellationTokenSource();

        public ProjectUsers(string projectId)
        {
            ProjectId = projectId;
            Result = new AssigneeProviderResult();
            Result.Assignees = new List<ApiAssignee>();
        }

        /// <summary>
        /// Keeps the uri's existing query and adds limit only when pageSize is given, then offset,
        /// then filter[name] only when query is not blank. Example: offset 20, pageSize 10, query
        /// "ann" gives limit=10&amp;offset=20&amp;filter[name]=ann, URL-encoded by the parsed
        /// collection.
        /// </summary>
        internal static Uri AppendQueryString(Uri uri, int offset, int? pageSize = null, string query = "")
        {
            var query_params = HttpUtility.ParseQueryString(uri.Query);
            if (pageSize != null)
            {
                query_params.Add("limit", pageSize.Value.ToString());
            }
            query_params.Add("offset", offset.ToString());
            if (string.IsNullOrWhiteSpace(query) == false)
            {
                query_params.Add("filter[name]", query);
            }
            return new UriBuilder(uri) { Query = query_params.ToString() }.Uri;
        }

        private Uri GetAssigneesUri(int offset, int? pageSize = null, string query = "")
        {
            // The host comes from GetApigeeHost applied to the common services host, and ProjectId
            // is placed in the path as given.
            return AppendQueryString(new Uri($"{Common.Utils.GetApigeeHost(TokenSource.GetCommonServicesHost())}/construction/admin/v1/projects/{ProjectId}/users"), offset, pageSize, query);
        }

        /// <summary>
        /// Sends one GET with a bearer token read at request time and the shared cancellation
        /// token. A non-success status yields a fresh AssigneePagedResponse. Malformed JSON or
        /// cancellation throws to the caller. No continuation needs the caller's thread, which a
        /// full Populate blocks.
        /// </summary>
        private async Task<AssigneePagedResponse> GetAssigneesPage(int offset, int? pageSize, string query = "")
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, GetAssigneesUri(offset, pageSize, query));
                request.Headers.Add("authorization", $"Bearer {TokenSource.GetToken()}");

                using (var response = await client.SendAsync(request, m_token_source.Token).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)) is JObject result)
                        {
                            return result.ToObject<AssigneePagedResponse>();
                        }
                    }
                }
            }

            return new AssigneePagedResponse();
        }

        public async Task Populate(bool full, string query)
        {
            try
            {
                // The offset is the number of assignees already held, so the first call starts at
                // 0 and a repeat call carries on after the earlier results.
                int offset = Result.Assignees.Count();
                // A null pageSize sends no limit, so the server picks the page size; that size is
                // read back from Pagination.Limit and reused for the remaining pages.
                var response = await GetAssigneesPage(offset, null, query).ConfigureAwait(false);
                if (response.Results != null && response.Pagination != null)
                {
                    Result.TotalResults = response.Pagination.TotalResults;
                    int pageSize = response.Pagination.Limit;
                    Result.Assignees.AddRange(response.Results.Select(a => a.ToApiAssignee()));
                    // Whether more pages exist is decided by the presence of a next URL, not by
                    // comparing counts.
                    Result.HasMoreResults = string.IsNullOrWhiteSpace(response.Pagination.NextUrl) == false;

                    if (Result.HasMoreResults)
                    {
                        var pending_tasks = new List<Task<AssigneePagedResponse>>();
                        // Example: TotalResults 95 and Limit 20 after the page at offset 0 give
                        // requests at offsets 20, 40, 60 and 80; the loop stops at 100.
                        offset += pageSize;
                        while (Result.TotalResults > offset)
                        {
                            pending_tasks.Add(GetAssigneesPage(offset, pageSize, query));
                            offset += pageSize;
                        }

                        // WhenAll keeps the input order, so pages are appended by ascending
                        // offset. If any request failed, reading Result throws before anything is
                        // added. Either way, the finally block clears HasMoreResults and the
                        // pending task.
                        var task = Task.WhenAll(pending_tasks).ContinueWith(completed_tasks => {
                            try
                            {
                                foreach (var page in completed_tasks.Result)
                                {
                                    Result.Assignees.AddRange(page.Results.Select(a => a.ToApiAssignee()));
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                Result.HasMoreResults = false;
                                m_pending_task = null;
                            }
                        });

                        // A full load blocks the calling thread until the merge has run; otherwise
                        // the task is stored for IsPending and Dispose.
                        if (full)
                        {
                            task.Wait();
                        }
                        else
                        {
                            m_pending_task = task;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable Support

        bool disposedValue = false;

        /// <summary>
        /// Cancels the shared token and waits for any pending merge, so no page request still uses
        /// the source when it is disposed; disposedValue turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (m_pending_task != null)
                    {
                        m_token_source.Cancel();
                        // The continuation may clear the field meanwhile, once the merge is done.
                        m_pending_task?.Wait();
                    }
                    m_token_source.Dispose();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

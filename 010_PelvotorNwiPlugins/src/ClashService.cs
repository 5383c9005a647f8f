/*
 * Fetches clash tests, assigned clash groups and their details, passing each request to
 * Worker.Instance. Detail lookups go through a cache shared by the whole process and keyed by
 * clash test plus group or issue id. Ids found in the cache are returned straight away. The rest
 * are requested from the server in pages of at most 20, which run at the same time, and the
 * results are stored in the cache for later calls.
 */
using Autodesk.Extensions.Collections;
using Pelvotor.Nwi.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Plugins
{
    public static class ClashService
    {
        /// <summary>
        /// Passes the call straight through; ConfigureAwait(false) lets the continuation run
        /// without returning to the caller's synchronization context.
        /// </summary>
        public static async Task<IList<ClashTestSummary>> GetSuccessfulClashTestsAsync(string token, Host ssoHost, Guid containerId, Guid modelSetId)
        {
            return await Worker.Instance.GetSuccessfulClashTestsAsync(token, ssoHost, containerId, modelSetId)
                .ConfigureAwait(false);
        }

        public static async Task<IList<ClashGroupSummary>> GetAssignedClashGroupsAsync(string token, Host ssoHost, Guid containerId, Guid clashTestId)
        {
            return await Worker.Instance.GetAssignedClashGroupsAsync(token, ssoHost, containerId, clashTestId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Results hold the cached entries in the order of ids, followed by the fetched entries in
        /// page order. An empty ids sequence, or one that the cache fully serves, makes no server
        /// request.
        /// </summary>
        public static async Task<IList<ClashGroupDetails>> GetAssignedClashGroupDetailsAsync(string token, Host ssoHost, Guid containerId, Guid clashTestId, bool issues, IEnumerable<Guid> ids)
        {
            List<ClashGroupDetails> results = new List<ClashGroupDetails>();

            // Check cache first for details that have already been requested
            var fetch = new List<Guid>();
            lock (_clashGroupDetailsCache)
            {
                foreach (var id in ids)
                {
                    if (_clashGroupDetailsCache.TryGetValue((clashTestId, id), out var details))
                        results.Add(details);
                    else
                        fetch.Add(id);
                }
            }

            // Fetch the rest from the server
            if (fetch.Count > 0)
            {
                const int maxItemsPerPage = 20; // specified by the API
                // Example: 45 uncached ids give pages of 20, 20 and 5, so three requests are
                // started and then awaited together by Task.WhenAll.
                var tasks = fetch.Chunk(maxItemsPerPage)
                    .Select(page => Worker.Instance.GetAssignedClashGroupDetailsAsync(token, ssoHost, containerId, clashTestId, issues, page).Task);
                var fetchTask = Task.WhenAll(tasks);
                await fetchTask.ConfigureAwait(false);
                if (fetchTask.IsFaulted)
                    Utils.AssertAndLog($"Failed to fetch assigned clash group details: {fetchTask.Exception}");

                var cacheErrorCount = 0;
                Exception lastError = null;
                foreach (var clashGroupDetails in fetchTask.Result.SelectMany(x => x))
                {
                    results.Add(clashGroupDetails);
                    try
                    {
                        lock (_clashGroupDetailsCache)
                        {
                            // When issues is true the entry is keyed by IssueId, otherwise by Id,
                            // matching the kind of id a later call passes in ids. An existing
                            // entry for the same key is overwritten.
                            _clashGroupDetailsCache[(clashTestId, issues ? clashGroupDetails.IssueId : clashGroupDetails.Id)] = clashGroupDetails;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log but don't stop adding other results
                        cacheErrorCount++;
                        lastError = ex;
                    }
                }
                
                // Log batched errors if any occurred
                if (cacheErrorCount > 0 && lastError != null)
                    Utils.AssertAndLog($"Failed to add {cacheErrorCount} clash group details to cache. Last error was:\n{lastError}");
            }

            return results;
        }

        /// <summary>
        /// The cache is shared across all callers and lives for the whole process, so every read
        /// and write takes its lock. Nothing shown here removes entries from it.
        /// </summary>
        private static Dictionary<(Guid, Guid), ClashGroupDetails> _clashGroupDetailsCache = new Dictionary<(Guid, Guid), ClashGroupDetails>();
    }
}

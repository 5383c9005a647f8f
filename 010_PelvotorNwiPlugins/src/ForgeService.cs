/*
 * Static helpers that fetch derivative data from the Worker service after gathering a token, the
 * common services host and, for bubble and derivative calls, ACM scopes. Bubble and SVF1-to-SVF2
 * id lookups are cached per bubble URN in static dictionaries shared by all callers. GetBubble
 * blocks on GetBubbleAsync through Task.Run. DownloadAecModelData writes one derivative to a JSON
 * file under the application cache path and returns that path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelvotor.Nwi.Common;
using Pelvotor.Nwi.Plugins;
using System.IO;
using System.Linq;

namespace Pelvotor.Nwi.Plugins
{
    internal class ForgeService
    {
        /// <summary>
        /// Static caches, each locked on every read and write; only successful responses are
        /// stored, so a failed lookup is retried on the next call.
        /// </summary>
        private static Dictionary<string, ApiResponse<Bubble>> _bubbleCache = new Dictionary<string, ApiResponse<Bubble>>();
        private static Dictionary<string, ApiResponse<IReadOnlyDictionary<uint, uint>>> _svf1ToSvf2ObjectIdsCache = new Dictionary<string, ApiResponse<IReadOnlyDictionary<uint, uint>>>();

        public static ApiResponse<Bubble> GetBubble(string bubbleUrn, string region, DerivativeServiceConfig config, Guid accountId, Guid projectId)
        {
            // Blocks the caller, and failures surface as AggregateException from .Result.
            return Task.Run(async () => await GetBubbleAsync(bubbleUrn, region, config, accountId, projectId).ConfigureAwait(false)).Result;
        }

        public static async Task<ApiResponse<Bubble>> GetBubbleAsync(string bubbleUrn, string region, DerivativeServiceConfig config, Guid accountId, Guid projectId)
        {
            // The lock is released before the network call, so two concurrent misses for the same
            // URN both fetch. The indexer write below lets the later one overwrite without a
            // duplicate-key error.
            lock (_bubbleCache)
            {
                if (_bubbleCache.ContainsKey(bubbleUrn))
                {
                    return _bubbleCache[bubbleUrn];
                }
            }

            var token = TokenSource.GetToken();
            var ssoHost = TokenSource.GetCommonServicesHost();
            // Uses the synchronous ACM scope call, unlike the async one in
            // DesktopConnectorRecordProvider.
            var acmScopes = AdminService.GetAcmScopes(accountId, projectId);
            var response = await Worker.Instance.GetBubbleAsync(token, ssoHost, region, config, bubbleUrn, acmScopes).ConfigureAwait(false);

            if (response.Status == ResponseStatus.Success)
            {
                lock (_bubbleCache)
                {
                    _bubbleCache[bubbleUrn] = response;
                }
            }
            else
            {
                Utils.AssertAndLog($"GetBubble failed for region {region} and bubbleUrn {bubbleUrn}: {response.Exception}");
            }

            return response;
        }

        /// <summary>
        /// Returns the written file path, or null after logging any failure, including directory,
        /// network or write errors.
        /// </summary>
        public static string DownloadAecModelData(string region, DerivativeServiceConfig config, Guid accountId, Guid projectId, string modelDataUrn, string displayName)
        {
            try
            {
                string parent = Path.Combine(BrowserApplication.Instance.CachePath, "AecModelDataCache");
                // Invalid filename characters become "_" and any extension is replaced, so "a/b:c"
                // becomes "a_b_c.json" and "Model.nwd" becomes "Model.json". Equal display names
                // map to the same file.
                string fileName = Path.ChangeExtension(string.Join("_", displayName.Split(Path.GetInvalidFileNameChars())), ".json");
                string filePath = Path.Combine(parent, fileName);
                if (!Directory.Exists(parent))
                {
                    Directory.CreateDirectory(parent);
                }

                var ssoHost = TokenSource.GetCommonServicesHost();
                var acmScopes = AdminService.GetAcmScopes(accountId, projectId);

                string data = Task.Run(async () => await Worker.Instance.GetDerivativeAsync(TokenSource.GetToken(), ssoHost, region, config, modelDataUrn, acmScopes).ConfigureAwait(false)).Result;

                // WriteAllText overwrites any earlier download with the same file name.
                File.WriteAllText(filePath, data);
                return filePath;
            }
            catch (Exception ex)
            {
                Utils.AssertAndLog($"Failed to load grid and levels: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Follows the same cache pattern as GetBubbleAsync, but takes no ACM scopes or service
        /// config.
        /// </summary>
        public static async Task<ApiResponse<IReadOnlyDictionary<uint, uint>>> GetSvf1ToSvf2ObjectIdsAsync(string region, Guid accountId, Guid projectId, string bubbleUrn)
        {
            lock (_svf1ToSvf2ObjectIdsCache)
            {
                if (_svf1ToSvf2ObjectIdsCache.ContainsKey(bubbleUrn))
                {
                    return _svf1ToSvf2ObjectIdsCache[bubbleUrn];
                }
            }

            var token = TokenSource.GetToken();
            var ssoHost = TokenSource.GetCommonServicesHost();
            var response = await Worker.Instance.GetSvf1ToSvf2ObjectIdsAsync(token, ssoHost, region, bubbleUrn).ConfigureAwait(false);

            if (response.Status == ResponseStatus.Success)
            {
                lock (_svf1ToSvf2ObjectIdsCache)
                {
                    _svf1ToSvf2ObjectIdsCache[bubbleUrn] = response;
                }
            }
            else
            {
                Utils.AssertAndLog($"Failed to get Svf1 to Svf2 object ids: {response.Exception}");
            }

            return response;
        }
    }
}

/*
 * Fetches SVF2 manifests for a bubble URN and turns them into a mapping between SVF1 and SVF2
 * object ids. GetSvf1ToSvf2ObjectIdsAsyncImpl sets the caller's token and takes the manifest from
 * a per-instance cache or the service. It then asks the client for the id map and turns any
 * exception into an error response. Only manifests whose conversion succeeded enter the cache, so
 * a pending or failed one is fetched again on the next call.
 */
using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Otg.Client;
using Autodesk.Otg.Client.Entities.Manifest;
using Microsoft.Extensions.DependencyInjection;
using Pelvotor.Nwi.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Worker
{
    public class Svf2Client : Client<IOtgClient>
    {
        public Svf2Client(string httpEndpoint)
        {
            _httpEndpoint = httpEndpoint;
        }

        private async Task<OtgManifest> GetManifestAsync(string bubbleUrn)
        {
            // Entries are never removed, so a key found here is still present for the read on the
            // next line.
            if (_manifestCache.ContainsKey(bubbleUrn))
            {
                return _manifestCache[bubbleUrn];
            }

            var manifest = await _client.GetManifest(bubbleUrn, CancellationToken.None);
            // Null or unsuccessful manifests are still returned to this caller but are not cached.
            AddToCache(bubbleUrn, manifest);
            return manifest;
        }

        internal static bool TryParseSvf2Manifest(string dsManifest, out OtgManifest manifest)
        {
            // Malformed JSON or a failed conversion lands in the catch, giving false and a null
            // manifest instead of an exception.
            try
            {
                using var svf2Manifest = JsonDocument.Parse(dsManifest);
                manifest = svf2Manifest.GetOtgManifest();
                return true;
            }
            catch (System.Exception)
            {
                manifest = null;
                return false;
            }
        }

        internal void AddToCache(string bubbleUrn, OtgManifest manifest)
        {
            if (manifest is not null && manifest.Status == OtgConversionStatus.Success)
            {
                // Assignment overwrites, so if two fetches of one URN run at once, both store
                // their result and the later one wins.
                _manifestCache[bubbleUrn] = manifest;
            }
        }

        internal async Task<ApiResponse<IReadOnlyDictionary<uint, uint>>> GetSvf1ToSvf2ObjectIdsAsyncImpl(string token, Host ssoHost, string bubbleUrn)
        {
            try
            {
                // Set before the manifest fetch, since that is the first request this flow sends.
                SetToken(token, ssoHost);
                var manifest = await GetManifestAsync(bubbleUrn).ConfigureAwait(false);
                var idsMap = await _client.GetLmvIdToOtgIdMapping(manifest, bubbleUrn, CancellationToken.None);
                return new ApiResponse<IReadOnlyDictionary<uint, uint>>(idsMap);
            }
            catch(Exception ex)
            {
                // Callers get an error response, never a throw, and the message carries the full
                // exception text, stack trace included.
                return new ApiResponse<IReadOnlyDictionary<uint, uint>>(new InvalidOperationException($"Exception in GetSvf1ToSvf2ObjectIdsAsyncImpl >> {ex}"));
            }
        }

        /// <summary>
        /// The token handler is registered as a message handler factory returning a handler over
        /// _token, so the calling flow's SetToken is seen by this client's requests.
        /// </summary>
        protected override void BuildClient(Host ssoHost)
        {
            var services = new ServiceCollection();
            services
                .AddHttpClient<IOtgClient, OtgClient>(options =>
                {
                    options.BaseAddress = new Uri(_httpEndpoint);
                })
                .AddHttpMessageHandler(() => _token)
                .AddForgeRetryHandler();
            services.AddForgeRetryHandlerServices();

            var provider = services.BuildServiceProvider();
            _client = provider.GetRequiredService<IOtgClient>();
        }

        private string _httpEndpoint;
        /// <summary>
        /// Concurrent calls on one instance share this dictionary, so it is a concurrent one.
        /// </summary>
        private ConcurrentDictionary<string, OtgManifest> _manifestCache = new ();
    }
}

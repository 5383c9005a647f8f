/*
 * Implements IWorker as a thin layer in which each interface method wraps one service-client call
 * in the base class's RunAsync and returns the resulting TaskMarshaler. Aggregate, scopes, clash
 * and coordination calls go to single client instances created with the worker and shared by all
 * calls. Derivative and SVF2 clients are created lazily per region and kept in lock-guarded
 * dictionaries. The bubble call also passes the region's SVF2 client into GetBubbleAsyncImpl.
 * Because both caches are keyed only by region, the host and config of the first call for a region
 * fix the client that all later calls for it get.
 */
using Pelvotor.Nwi.Common;
using Pelvotor.Nwi.Common.AppDomainIsolation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Principal;

namespace Pelvotor.Nwi.Worker
{
    public class Worker : Common.AppDomainIsolation.Worker, IWorker
    {
        /// <summary>
        /// The derivatives client and the SVF2 client come from separate region caches, so one may
        /// already exist before the other is first built.
        /// </summary>
        TaskMarshaler<ApiResponse<Bubble>> IWorker.GetBubbleAsync(string token, Host ssoHost, string region, DerivativeServiceConfig config, string bubbleUrn, string acmScopes) => RunAsync(async (_) =>
        {
            return await GetDerivativesClient(region, config).GetBubbleAsyncImpl(token, ssoHost, bubbleUrn, acmScopes, GetSvf2Client(ssoHost, region)).ConfigureAwait(false);
        });

        /// <summary>
        /// Unlike GetBubbleAsync, this call resolves no SVF2 client, so it never builds an SVF2
        /// endpoint.
        /// </summary>
        TaskMarshaler<string> IWorker.GetDerivativeAsync(
            string token,
            Host ssoHost,
            string region,
            DerivativeServiceConfig config,
            string derivativeUrn,
            string acmScopes) => RunAsync(async (_) =>
        {
            return await GetDerivativesClient(region, config).GetDerivativeAsyncImpl(token, ssoHost, derivativeUrn, acmScopes).ConfigureAwait(false);
        });

        /// <summary>
        /// ssoHost is used twice: it picks the CDN host when the region's client is first built,
        /// and it goes again with the token for this request.
        /// </summary>
        TaskMarshaler<ApiResponse<IReadOnlyDictionary<uint, uint>>> IWorker.GetSvf1ToSvf2ObjectIdsAsync(string token, Host ssoHost, string region, string bubbleUrn) => RunAsync(async (_) => 
        {
            return await GetSvf2Client(ssoHost, region).GetSvf1ToSvf2ObjectIdsAsyncImpl(token, ssoHost, bubbleUrn).ConfigureAwait(false);
        });

        /// <summary>
        /// clientUtils goes only to the base class, and this class keeps no reference to it.
        /// </summary>
        public Worker(ClientUtils clientUtils) : base(clientUtils) { }

        TaskMarshaler<ModelSetData> IWorker.GetModelSet(
            string token,
            Host host,
            Guid containerId,
            Guid modelSetId)
        {
            // These lambdas take one argument, discard it and await the client, while the
            // aggregate-creation and NWF methods further down pass lambdas that take none.
            return RunAsync(async (_) =>
            {
                return await _scopesClient.GetModelSetImpl(token, host, containerId, modelSetId);
            });
        }

        TaskMarshaler<ModelSetVersionData> IWorker.GetLatestModelSetVersion(
            string token,
            Host host,
            Guid containerId,
            Guid modelSetId,
            bool includeSkippedModels)
        {
            return RunAsync(async (_) =>
            {
                return await _scopesClient.GetLatestModelSetVersionImpl(token, host, containerId, modelSetId, includeSkippedModels);
            });
        }

        TaskMarshaler<TipModelsPage> IWorker.GetTipModelsFirstPage(
            string token,
            Host host,
            Guid projectId,
            Guid modelSetId,
            bool showAllFiles)
        {
            return RunAsync(async (_) =>
            {
                return await _coordinationAppClient.GetTipModelsFirstPageImpl(token, host, projectId, modelSetId, showAllFiles).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// The URL is handed on as given, and no host is chosen at this layer.
        /// </summary>
        TaskMarshaler<TipModelsPage> IWorker.GetTipModelsNextPage(
            string token,
            Uri url)
        {
            return RunAsync(async (_) =>
            {
                return await _coordinationAppClient.GetTipModelsNextPageImpl(token, url).ConfigureAwait(false);
            });
        }

        TaskMarshaler<List<ModelVersionData>> IWorker.GetLatestProcessedVersions(
            string token,
            Host ssoHost,
            Guid projectId,
            List<string> lineageUrns)
        {
            return RunAsync(async (_) =>
            {
                return await _coordinationAppClient.GetLatestProcessedVersionsImpl(token, ssoHost, projectId, lineageUrns).ConfigureAwait(false);
            });
        }

        TaskMarshaler<ModelSetViewData> IWorker.GetModelSetView(
            string token,
            Host host,
            Guid containerId,
            Guid modelSetId,
            Guid viewId)
        {
            return RunAsync(async (_) =>
            {
                return await _scopesClient.GetModelSetViewImpl(token, host, containerId, modelSetId, viewId);
            });
        }

        TaskMarshaler<IList<ClashTestSummary>> IWorker.GetSuccessfulClashTestsAsync(
            string token,
            Host host,
            Guid containerId,
            Guid modelSetId)
        {
            return RunAsync(async (_) =>
            {
                return await _clashClient.GetSuccessfulClashTestsAsyncImpl(token, host, containerId, modelSetId).ConfigureAwait(false);
            });
        }

        TaskMarshaler<IList<ClashGroupSummary>> IWorker.GetAssignedClashGroupsAsync(
            string token,
            Host host,
            Guid containerId,
            Guid clashTestId)
        {
            return RunAsync(async (_) =>
            {
                return await _clashClient.GetAssignedClashGroupsAsyncImpl(token, host, containerId, clashTestId).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// ids is passed on unchanged, so any lazy query behind it runs wherever the clash client
        /// enumerates it, not here.
        /// </summary>
        TaskMarshaler<IList<ClashGroupDetails>> IWorker.GetAssignedClashGroupDetailsAsync(
            string token,
            Host host,
            Guid containerId,
            Guid clashTestId,
            bool issues,
            IEnumerable<Guid> ids)
        {
            return RunAsync(async (_) =>
            {
                return await _clashClient.GetAssignedClashGroupDetailsAsyncImpl(token, host, containerId, clashTestId, issues, ids).ConfigureAwait(false);
            });
        }

        TaskMarshaler<ApiResponse<AggregateVersion>> IWorker.GetAggregateVersion(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid aggregateId,
            int version)
        {
            return RunAsync(async (_) =>
            {
                return await _aggregateClient.GetAggregateVersionImpl(token, host, projectId, folderUrn, aggregateId, version);
            });
        }

        TaskMarshaler<ApiResponse<AggregateVersion>> IWorker.GetLatestAggregateVersion(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid aggregateId)
        {
            return RunAsync(async (_) =>
            {
                return await _aggregateClient.GetLatestAggregateVersionImpl(token, host, projectId, folderUrn, aggregateId);
            });
        }

        TaskMarshaler<ApiResponse<Guid>> IWorker.CreateAggregate(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid modelSetId,
            string name,
            string description,
            bool is_private)
        {
            // This lambda takes no argument and returns the client's task directly, without
            // awaiting it here.
            return RunAsync(() =>
            {
                return _aggregateClient.CreateAggregateImpl(token, host, projectId, folderUrn, modelSetId, name, description, is_private);
            });
        }

        TaskMarshaler<ApiResponse<bool>> IWorker.CreateAggregateVersion(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid aggregateId,
            AggregateVersion data)
        {
            return RunAsync(() =>
            {
                return _aggregateClient.CreateAggregateVersionImpl(token, host, projectId, folderUrn, aggregateId, data);
            });
        }

        TaskMarshaler<ApiResponse<CloudNwfVersion>> IWorker.GetLatestPrivateNwfVersion(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid aggregateId)
        {
            return RunAsync(() =>
            {
                return _coordinationAppClient.GetLatestPrivateNwfVersionImpl(token, host, projectId, folderUrn, aggregateId);
            });
        }

        /// <summary>
        /// The file name and both version numbers go to the client unchanged, and this layer adds
        /// no check.
        /// </summary>
        TaskMarshaler<ApiResponse<bool>> IWorker.UploadPrivateNwf(
            string token,
            Host host,
            Guid projectId,
            string folderUrn,
            Guid aggregateId,
            string tempNwfFile,
            int expectedNwfVersion,
            int fileFormatVersion)
        {
            return RunAsync(() =>
            {
                return _coordinationAppClient.UploadPrivateNwfImpl(token, host, projectId, folderUrn, aggregateId, tempNwfFile, expectedNwfVersion, fileFormatVersion);
            });
        }

        /// <summary>
        /// Only a URL is passed, with no token or host, unlike every other method in this class.
        /// </summary>
        TaskMarshaler<ApiResponse<string>> IWorker.DownloadPrivateNwf(
            string download_url)
        {
            return RunAsync(() =>
            {
                return _coordinationAppClient.DownloadPrivateNwfImpl(download_url);
            });
        }

        /// <summary>
        /// Returns the cached client for the region and creates one with this call's config only
        /// when the region is new, so config on later calls for that region is not used.
        /// </summary>
        private DerivativesClient GetDerivativesClient(string region, DerivativeServiceConfig config)
        {
            DerivativesClient derivativesClient;
            // The dictionary is not synchronized, so the lock keeps two first calls for one region
            // at the same time from both reaching Add, which throws on a duplicate key.
            lock (_derivativesClients)
            {
                if (_derivativesClients.TryGetValue(region, out derivativesClient))
                {
                    return derivativesClient;
                }

                derivativesClient = new DerivativesClient(config);
                _derivativesClients.Add(region, derivativesClient);
                return derivativesClient;
            }
        }

        /// <summary>
        /// Maps a region to its CDN base URL. A non-Prod host adds "-stg". US and EMEA share one
        /// host and differ by path, while APAC has its own host. Any other region is lowercased
        /// into the host name, for example "XY" on Prod gives cdn.derivative.xy.autodesk.com.
        /// NWI_API_HOST, when set, replaces the CDN host (scheme included); the region path stays.
        /// </summary>
        private string GetSvf2HttpEndpoint(Host host, string region)
        {
            // Read on every call, but this method runs only when a region's SVF2 client is first
            // built, so a later change to the setting does not reach existing clients.
            string apiHost = Utils.ApiHostSetting;
            switch (region)
            {
                case "US":
                    return $@"{apiHost ?? $"https://cdn{(host == Host.Production ? "" : "-stg")}.derivative.autodesk.com"}/regions/us/";
                case "EMEA":
                    return $@"{apiHost ?? $"https://cdn{(host == Host.Production ? "" : "-stg")}.derivative.autodesk.com"}/regions/eu/";
                case "APAC":
                    return $@"{apiHost ?? $"https://cdn-apac{(host == Host.Production ? "" : "-stg")}.derivative.autodesk.com"}/";
                default:
                    // A null region throws here because ToLower is called on it (unless NWI_API_HOST is set).
                    return $@"{apiHost ?? $"https://cdn{(host == Host.Production ? "" : "-stg")}.derivative.{region.ToLower()}.autodesk.com"}/";
            }
        }

        /// <summary>
        /// The endpoint is computed from this call's host only when the region has no client yet,
        /// and later calls with another host reuse the first endpoint.
        /// </summary>
        private Svf2Client GetSvf2Client(Host host, string region)
        {
            Svf2Client svf2Client;
            // Same check-then-Add under a lock as the derivatives cache, so concurrent first use of
            // a region gets one client.
            lock (_svf2Clients)
            {
                if (_svf2Clients.TryGetValue(region, out svf2Client))
                {
                    return svf2Client;
                }

                // The constructor only stores the endpoint string, so a malformed URI surfaces
                // later, when BuildClient parses it.
                svf2Client = new Svf2Client(GetSvf2HttpEndpoint(host, region));
                _svf2Clients.Add(region, svf2Client);
                return svf2Client;
            }
        }

        /// <summary>
        /// Created with the worker and shared by every call that uses them, across threads.
        /// </summary>
        private AggregateClient _aggregateClient = new AggregateClient();
        private ScopesClient _scopesClient = new ScopesClient();
        private ClashClient _clashClient = new ClashClient();
        private CoordinationAppClient _coordinationAppClient = new CoordinationAppClient();
        /// <summary>
        /// Plain dictionaries, touched only inside lock blocks on themselves, and entries are never
        /// removed.
        /// </summary>
        private Dictionary<string, DerivativesClient> _derivativesClients = new();
        private Dictionary<string, Svf2Client> _svf2Clients = new();
    }
}

/*
 * Fetches model sets and their latest versions from Worker.Instance and keeps each result in a
 * static dictionary keyed by model set id. GetLatestModelSetVersion first calls GetModelSet, which
 * may be answered from its own cache, and then picks a path from the model set's IsDisabled flag.
 * The async Worker calls run on the thread pool and the caller blocks on .Result. Failures are
 * logged and returned as an ApiResponse holding the exception or status, and they are not cached,
 * so the next call tries again. Cached entries stay until ClearCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Extensions.Collections;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    internal class ModelSetService
    {
        public static void ClearCache()
        {
            _modelSetCache.Clear();
            _modelSetVersionCache.Clear();
        }

        public static ApiResponse<ModelSetData> GetModelSet(Guid projectId, Guid modelSetId)
        {
            // A cache hit returns at once, without needing a token.
            if (_modelSetCache.TryGetValue(modelSetId, out var modelSetData))
            {
                return new ApiResponse<ModelSetData>(modelSetData);
            }

            try
            {
                var token = TokenSource.GetToken();

                if (string.IsNullOrEmpty(token))
                {
                    throw new InvalidOperationException(
                        "No OAuth token available. User is probably not signed in.");
                }

                // Task.Run with ConfigureAwait(false) keeps the awaited continuation off the
                // caller's synchronization context, so blocking on .Result does not wait on the
                // calling thread. A failure surfaces from .Result as an AggregateException and
                // reaches the catch below.
                modelSetData = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await Worker.Instance.GetModelSet(
                        token,
                        TokenSource.GetCommonServicesHost(),
                        projectId,
                        modelSetId).ConfigureAwait(continueOnCapturedContext: false);
                }).Result;
            }
            catch (Exception e)
            {
                Utils.AssertAndLog($"Failed to GetModelSet with projectId {projectId} and modelSetId {modelSetId}: {e}");

                return new ApiResponse<ModelSetData>(e);
            }

            // This point is reached only after a successful fetch.
            _modelSetCache[modelSetId] = modelSetData;

            return new ApiResponse<ModelSetData>(modelSetData);
        }

        public static ApiResponse<ModelSetVersionData> GetLatestModelSetVersion(Guid projectId, Guid modelSetId)
        {
            if (_modelSetVersionCache.TryGetValue(modelSetId, out var modelSetVersionData))
            {
                return new ApiResponse<ModelSetVersionData>(modelSetVersionData);
            }

            var modelSetResponse = GetModelSet(projectId, modelSetId);

            // A failed model set lookup passes its status through without trying a version fetch.
            if (modelSetResponse.Status != ResponseStatus.Success)
            {
                return new ApiResponse<ModelSetVersionData>(modelSetResponse.Status);
            }

            try
            {
                // A disabled model set gets a version built from its tip files. Any other model
                // set gets the latest clash model set version.
                if (modelSetResponse.Data.IsDisabled)
                {
                    modelSetVersionData = GetLatestTipModelSetVersion(projectId, modelSetId);
                }
                else
                {
                    modelSetVersionData = GetLatestClashModelSetVersion(projectId, modelSetId);
                }
            }
            catch (Exception e)
            {
                Utils.AssertAndLog(
                    $"Failed to GetLatestModelSetVersion with projectId {projectId} and modelSetId {modelSetId}: {e}");

                return new ApiResponse<ModelSetVersionData>(e);
            }

            _modelSetVersionCache[modelSetId] = modelSetVersionData;

            return new ApiResponse<ModelSetVersionData>(modelSetVersionData);
        }

        private static ModelSetVersionData GetLatestClashModelSetVersion(Guid projectId, Guid modelSetId)
        {
            // The flag is read on the calling thread before the work moves to the thread pool.
            var includeSkippedModels = BrowserApplication.Instance.SkippedModelsEnabled;

            return System.Threading.Tasks.Task.Run(async () =>
            {
                return await Worker.Instance.GetLatestModelSetVersion(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    modelSetId,
                    includeSkippedModels).ConfigureAwait(continueOnCapturedContext: false);
            }).Result;
        }

        private static ModelSetVersionData GetLatestTipModelSetVersion(Guid projectId, Guid modelSetId)
        {
            // ShowAllFiles is read on the calling thread and used for the first page request.
            var showAllFiles = Options.Instance.ShowAllFiles;

            var tipModelsPage = System.Threading.Tasks.Task.Run(async () =>
            {
                return await Worker.Instance.GetTipModelsFirstPage(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    modelSetId,
                    showAllFiles).ConfigureAwait(continueOnCapturedContext: false);
            }).Result;

            var modelVersions = new List<ModelVersionData>();
            modelVersions.AddRange(tipModelsPage.Models);

            // Follows NextUrl until it is null. For example, a first page of 50 models with a next
            // link and a second page of 20 with none gives 70 versions.
            var nextUrl = tipModelsPage.NextUrl;

            while (nextUrl != null)
            {
                tipModelsPage = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await Worker.Instance.GetTipModelsNextPage(
                        TokenSource.GetToken(),
                        nextUrl).ConfigureAwait(continueOnCapturedContext: false);
                }).Result;

                modelVersions.AddRange(tipModelsPage.Models);

                nextUrl = tipModelsPage.NextUrl;
            }

            // Only versions whose status is Successful are kept directly. The others are replaced
            // below by their latest processed version, if it succeeded.
            var successfulTipModelVersions = new List<ModelVersionData>();
            var unsuccessfulTipModelVersions = new List<ModelVersionData>();

            foreach (var tipModelVersion in modelVersions)
            {
                if (IsSuccessful(tipModelVersion.Status))
                {
                    successfulTipModelVersions.Add(tipModelVersion);
                }
                else
                {
                    unsuccessfulTipModelVersions.Add(tipModelVersion);
                }
            }

            // Several failed versions of one lineage collapse to a single URN, so each lineage is
            // asked about once.
            var lineageUrns = unsuccessfulTipModelVersions
                .Select(modelVersion => modelVersion.ModelIdentifier.LineageUrn)
                .Distinct()
                .ToList();

            foreach (var modelVersion in GetLatestProcessedVersions(projectId, lineageUrns))
            {
                if (IsSuccessful(modelVersion.Status))
                {
                    successfulTipModelVersions.Add(modelVersion);
                }
            }

            // Version stays null because this set is assembled from tip files, not read as a
            // stored model set version.
            return new ModelSetVersionData
            {
                ModelSetId = modelSetId,
                Version = null,
                Models = successfulTipModelVersions
            };
        }

        /// <summary>
        /// A missing status counts as not successful.
        /// </summary>
        private static bool IsSuccessful(ModelVersionStatus? status)
        {
            return status.HasValue && status.Value == ModelVersionStatus.Successful;
        }

        private static List<ModelVersionData> GetLatestProcessedVersions(Guid projectId, List<string> lineageUrns)
        {
            var modelVersionList = new List<ModelVersionData>();

            // With no URNs, no request is made and an empty list is returned.
            if (lineageUrns is null || lineageUrns.Count < 1)
            {
                return modelVersionList;
            }

            // Requests are sent in batches of at most 10 URNs: 23 URNs give three calls of 10, 10
            // and 3. Results are appended in batch order.
            const int BatchSize = 10;

            foreach (var lineageUrnsPage in lineageUrns.Chunk(BatchSize))
            {
                var latestProcessedVersions = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await Worker.Instance.GetLatestProcessedVersions(
                        TokenSource.GetToken(),
                        TokenSource.GetCommonServicesHost(),
                        projectId,
                        lineageUrnsPage.ToList()).ConfigureAwait(continueOnCapturedContext: false);
                }).Result;

                modelVersionList.AddRange(latestProcessedVersions);
            }

            return modelVersionList;
        }

        public static string FindViewableDisplayName(ModelVersionData model)
        {
            if (model is null)
            {
                // A null model yields the localized "ModelNotFound" text instead of a name.
                return BrowserApplication.Instance.StringProvider.GetString("ModelNotFound");
            }
            
            return model.DisplayName;
        }

        public static string FindViewableDisplayName(ModelSetVersionData modelSetVersion, ModelIdentifier modelId)
        {
            // The lookup matches the model by lineage URN and viewable name. Both arguments must
            // be non-null.
            return FindViewableDisplayName(SvfFileProtocolPluginHelper.FindModelVersion(
                modelSetVersion.Models,
                modelId.LineageUrn,
                modelId.ViewableName));
        }

        /// <summary>
        /// Shared by all callers in the process and keyed only by model set id, not project id.
        /// </summary>
        static IDictionary<Guid, ModelSetData> _modelSetCache = new Dictionary<Guid, ModelSetData>();
        static IDictionary<Guid, ModelSetVersionData> _modelSetVersionCache = new Dictionary<Guid, ModelSetVersionData>();
    }
}

/*
 * Builds a ModelRecord from a model coordination URL. It parses the path, fetches the latest model
 * set version, finds the matching model version, and adds the account's region. Found model
 * version data is kept in a cache keyed by the parsed URL with a one-minute expiry, so repeated
 * calls for the same URL can skip the search.
 */
using System;
using System.IO;
using Autodesk.BIM360.DesktopIssues.DTO;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelCoordinationRecordProvider : IModelRecordProvider
    {
        private static readonly TimeSpan _modelDataCacheExpiry = TimeSpan.FromMinutes(1.0d);
        private readonly GenericCache<ModelUrl, ModelVersionData> _modelDataCache =
            new GenericCache<ModelUrl, ModelVersionData>("modelData", _modelDataCacheExpiry);

        public ApiResponse<ModelRecord> CreateModelRecord(string modelId, string filePath)
        {
            // Paths that don't parse as a model URL yield null rather than an error response.
            if (ModelUrl.TryFromUrl(filePath, out var modelUrl))
            {
                var modelSetVersionResponse = ModelSetService.GetLatestModelSetVersion(modelUrl.Project, modelUrl.ModelSet);
                // The model set version is fetched on every call, even when the cache holds the
                // model data, so a failing status ends the call here with no record.
                if (modelSetVersionResponse.Status != ResponseStatus.Success)
                {
                    return new ApiResponse<ModelRecord>(modelSetVersionResponse.Status);
                }

                var modelData = _modelDataCache.GetCacheItem(modelUrl);
                if (modelData == null)
                {
                    // On a cache miss, the model is searched for by lineage URN and viewable name
                    // in the latest version's model list.
                    modelData = SvfFileProtocolPluginHelper.FindModelVersion(modelSetVersionResponse.Data.Models, modelUrl.LineageUrn, modelUrl.ViewableName);
                }

                if (modelData != null)
                {
                    // Runs on cache hits as well as misses, so the entry is written again each
                    // time.
                    _modelDataCache.Add(modelUrl, modelData);

                    var model = new Model
                    {
                        Id = modelId,
                        DisplayName = modelData.DisplayName,
                        VersionUrn = modelData.VersionUrn,
                        BubbleUrn = modelData.BubbleUrn,
                        VersionNumber = modelData.VersionNumber,
                        FolderUrn = modelData.FolderUrn,
                        LineageUrn = modelData.ModelIdentifier.LineageUrn,
                        ViewableName = modelData.ModelIdentifier.ViewableName,
                        ViewableGuid = modelData.ViewableGuid,
                        ViewableId = modelData.ViewableId,
                        ModelSource = "ModelCoordination",
                        FileName = Path.GetFileName(filePath)
                    };

                    var region = AdminService.GetRegion(modelUrl.Account);
                    return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.ModelCoordination, model, modelUrl.Account, modelUrl.Project, region,  modelUrl.ModelSet,  modelSetVersionResponse.Data.Version, modelUrl.ViewId, modelUrl.IsExplicit));
                }

                // When no matching model is found, the response carries a record flagged
                // UnsupportedModelType, whose Valid is false.
                return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.ModelCoordination, ModelError.UnsupportedModelType));
            }

            return null;
        }
    }
}

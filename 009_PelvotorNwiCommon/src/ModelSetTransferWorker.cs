/*
 * Declares the shared vocabulary for the worker: a host choice, region name constants, status,
 * unit and response enums, and the IWorker contract. Every IWorker method returns a TaskMarshaler.
 * That is the awaitable which the isolation layer creates in the calling domain and completes from
 * the worker's domain. The caller awaits it, or reads its Task, which lets the marshaler be
 * disconnected once the result has also been set. The enums marked Serializable can be serialized
 * when remoting copies them across that boundary.
 */
using System;
using System.Collections.Generic;
using Pelvotor.Nwi.Common.AppDomainIsolation;

namespace Pelvotor.Nwi.Common
{
    /// <summary>
    /// Selects the deployment a call targets; IWorker names this parameter ssoHost in some methods
    /// and host in others.
    /// </summary>
    public enum Host
    {
        Production,
        Staging
    }

    /// <summary>
    /// Each constant's value equals its name; IWorker methods take the region as a plain string, so
    /// any string fits the signature.
    /// </summary>
    public static class Region
    {
        public const string US = "US";
        public const string EMEA = "EMEA";
        public const string APAC = "APAC";
        public const string AUS = "AUS";
    }

    /// <summary>
    /// Serializable lets the values be serialized when remoting copies them across domains; the two
    /// enums below carry the same attribute.
    /// </summary>
    [Serializable]
    public enum ModelVersionStatus
    {
        Processing,
        Failed,
        Successful
    }

    [Serializable]
    public enum DistanceUnit
    {
        Meters, Centimeters, Millimeters, Feet, Inches, Yards, Kilometers, Miles
    }

    [Serializable]
    public enum ResponseStatus
    {
        Success,
        Failed,
        Cancelled,
        NoPermission,
        DoesNotExist,
        Conflict
    }

    /// <summary>
    /// Each call returns at once with a marshaler, and the result, a fault or a cancellation
    /// arrives later through it.
    /// </summary>
    public interface IWorker
    {
        TaskMarshaler<ApiResponse<Bubble>> GetBubbleAsync(string token, Host ssoHost, string region, DerivativeServiceConfig config, string bubbleUrn, string acmScopes);
        TaskMarshaler<string> GetDerivativeAsync(string token, Host ssoHost, string region, DerivativeServiceConfig config, string derivativeUrn, string acmScopes);
        TaskMarshaler<ApiResponse<IReadOnlyDictionary<uint, uint>>> GetSvf1ToSvf2ObjectIdsAsync(string token, Host ssoHost, string region, string bubbleUrn);

        // WebAPI methods

        TaskMarshaler<ModelSetData> GetModelSet(string token, Host host, Guid projectId, Guid modelSetId);
        TaskMarshaler<ModelSetVersionData> GetLatestModelSetVersion(string token, Host host, Guid projectId, Guid modelSetId, bool includeSkippedModels);
        TaskMarshaler<TipModelsPage> GetTipModelsFirstPage(string token, Host host, Guid projectId, Guid modelSetId, bool showAllFiles);
        /// <summary>
        /// Unlike the first-page call, this takes no project or model-set ids, only a token and a
        /// Uri.
        /// </summary>
        TaskMarshaler<TipModelsPage> GetTipModelsNextPage(string token, Uri url);
        TaskMarshaler<List<ModelVersionData>> GetLatestProcessedVersions(string token, Host ssoHost, Guid projectId, List<string> lineageUrns);
        TaskMarshaler<ModelSetViewData> GetModelSetView(string token, Host host, Guid containerId, Guid modelSetId, Guid viewId);

        // Interference reports
        TaskMarshaler<System.Collections.Generic.IList<ClashTestSummary>> GetSuccessfulClashTestsAsync(string token, Host ssoHost, Guid containerId, Guid modelSetId);
        TaskMarshaler<System.Collections.Generic.IList<ClashGroupSummary>> GetAssignedClashGroupsAsync(string token, Host host, Guid containerId, Guid clashTestId);
        TaskMarshaler<System.Collections.Generic.IList<ClashGroupDetails>> GetAssignedClashGroupDetailsAsync(string token, Host host, Guid containerId, Guid clashTestId, bool issues, System.Collections.Generic.IEnumerable<Guid> ids);

        // NWF (nwd/nwc/nwfx) file upload
        TaskMarshaler<ApiResponse<AggregateVersion>> GetAggregateVersion(string token, Host host, Guid projectId, string folderUrn, Guid aggregateId, int version);
        /// <summary>
        /// Same parameters as GetAggregateVersion, minus the int version number.
        /// </summary>
        TaskMarshaler<ApiResponse<AggregateVersion>> GetLatestAggregateVersion(string token, Host host, Guid projectId, string folderUrn, Guid aggregateId);
        TaskMarshaler<ApiResponse<Guid>> CreateAggregate(string token, Host host, Guid projectId, string folderUrn, Guid modelSetId, string name, string description, bool is_private);
        TaskMarshaler<ApiResponse<bool>> CreateAggregateVersion(string token, Host host, Guid projectId, string folderUrn, Guid aggregateId, AggregateVersion data);

        // private nwf uploads
        TaskMarshaler<ApiResponse<CloudNwfVersion>> GetLatestPrivateNwfVersion(string token, Host host, Guid projectId, string folderUrn, Guid aggregateId);
        TaskMarshaler<ApiResponse<bool>> UploadPrivateNwf(string token, Host host, Guid projectId, string folderUrn, Guid aggregateId, string tempNwfFile, int expectedNwfVersion, int fileFormatVersion);
        /// <summary>
        /// The only method in this interface that takes no token.
        /// </summary>
        TaskMarshaler<ApiResponse<string>> DownloadPrivateNwf(string download_url);
    }
}

/*
 * Exposes the model-set service interface over a caller-supplied HttpClient, serving three read
 * operations: fetching a model set, its latest version and a single view. Every operation comes as
 * a pair of overloads. For the served operations, the overload without a token forwards with
 * CancellationToken.None to the one that takes a token, and that overload builds a relative URL
 * and calls SendAsync. SendAsync issues a GET with no body, throws HttpRequestException on a
 * non-success status and deserializes the text into the requested entity type. Query and
 * ConvertToString turn optional arguments, including enum sequences, into an escaped query string.
 */
namespace Autodesk.Nucleus.Scopes.Client.V3
{
    /// <summary>
    /// Model set client over HttpClient. Only the operations this project calls are implemented;
    /// the others throw NotSupportedException.
    /// </summary>
    public partial class ScopesClientV3 : IScopesClientV3
    {
        /// <summary>
        /// This class never disposes the client, so its lifetime and default headers remain with
        /// the caller.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// Shared by all instances. Since no request here carries a body, these settings are used
        /// only to read responses, where StringEnumConverter lets enum-typed properties arrive as
        /// strings.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings _settings = new Newtonsoft.Json.JsonSerializerSettings { Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() } };

        /// <summary>Request paths are relative: the client's base address must end with a slash.</summary>
        public ScopesClientV3(System.Net.Http.HttpClient httpClient)
        {
            // Stored as given, with no check. A null argument only shows up at the first SendAsync
            // call.
            _httpClient = httpClient;
        }

        /// <summary>
        /// None of these overload pairs is async, so both overloads throw NotSupportedException as
        /// soon as they are called, before any Task exists. The exception therefore escapes at the
        /// call site, not at an await. The same holds for every other pair that throws in this
        /// class.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> CreateContainerAsync(Autodesk.Nucleus.Scopes.Entities.V3.NewContainer body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> CreateContainerAsync(Autodesk.Nucleus.Scopes.Entities.V3.NewContainer body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.Container> GetContainerAsync(System.Guid containerId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.Container> GetContainerAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> DeleteContainerAsync(System.Guid containerId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> DeleteContainerAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> RefreshModelSetPermissionsAsync(System.Guid containerId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> RefreshModelSetPermissionsAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetAsync(System.Guid containerId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSet body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetAsync(System.Guid containerId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSet body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Throws before any argument is read, so passing all filters as null gives the same result
        /// as passing values.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetSummaryCollection> GetModelSetsAsync(System.Guid containerId, int? pageLimit, string continuationToken, string name, string folderUrn, bool? includeDisabled, bool? includeDeleted)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetSummaryCollection> GetModelSetsAsync(System.Guid containerId, int? pageLimit, string continuationToken, string name, string folderUrn, bool? includeDisabled, bool? includeDeleted, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersResponse> SearchModelSetsByFolderUrnsAsync(System.Guid containerId, bool? includeDisabled, bool? includeDeleted, Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersRequest body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersResponse> SearchModelSetsByFolderUrnsAsync(System.Guid containerId, bool? includeDisabled, bool? includeDeleted, Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersRequest body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> GetContainerJobByContainerAsync(System.Guid containerId, System.Guid jobId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> GetContainerJobByContainerAsync(System.Guid containerId, System.Guid jobId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The overload without a token cannot be cancelled, because it forwards
        /// CancellationToken.None. Changes to the request belong in the overload below, which both
        /// paths share.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> GetModelSetAsync(System.Guid containerId, System.Guid modelSetId, bool? showIncludedFolders)
        {
            return GetModelSetAsync(containerId, modelSetId, showIncludedFolders, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// If showIncludedFolders is null, Query returns "" and the URL is exactly
        /// "v3/containers/{containerId}/modelsets/{modelSetId}". If it is true, the URL gains
        /// "?showIncludedFolders=true", in lower case through ConvertToString.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> GetModelSetAsync(System.Guid containerId, System.Guid modelSetId, bool? showIncludedFolders, System.Threading.CancellationToken cancellationToken)
        {
            // Guids interpolate in hyphenated lowercase form. The text is deserialized into the
            // entities ModelSet type with the shared settings, so a failed status or a missing
            // required field surfaces as an exception from SendAsync.
            return SendAsync<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet>($"v3/containers/{containerId}/modelsets/{modelSetId}" + Query(("showIncludedFolders", showIncludedFolders)), cancellationToken);
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> PatchModelSetNameDescriptionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetName body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> PatchModelSetNameDescriptionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetName body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> PostModelSetDefinitionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetDefinition body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> PostModelSetDefinitionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetDefinition body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, bool? force)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, bool? force, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Takes the same status sequence as GetModelSetVersionLatestAsync but throws, so paging
        /// through versions is not served by this class.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionSummaryCollection> GetModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, int? pageLimit, string continuationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionSummaryCollection> GetModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, int? pageLimit, string continuationToken, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Forwards CancellationToken.None, so this request cannot be cancelled. The status
        /// sequence passes through unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionLatestAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status)
        {
            return GetModelSetVersionLatestAsync(containerId, modelSetId, status, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Of the calls shown, this is the only one that sends a sequence to Query, so Query's
        /// branch for lists runs here.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionLatestAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, System.Threading.CancellationToken cancellationToken)
        {
            // For example, a status sequence of two values whose query strings are a and b gives
            // ".../versions/latest?status=a&status=b". A null or empty sequence adds nothing. The
            // sequence is enumerated once inside Query, so a lazy query is evaluated at that
            // moment. "latest" is a literal path segment.
            return SendAsync<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion>($"v3/containers/{containerId}/modelsets/{modelSetId}/versions/latest" + Query(("status", status)), cancellationToken);
        }

        /// <summary>
        /// Looking up a version by number throws, so only the latest-version route is served.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, int version)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> EnableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> EnableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> DisableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> DisableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetPermissionCollection> GetModelSetPermissionsAsync(System.Guid containerId, System.Guid modelSetId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetPermissionCollection> GetModelSetPermissionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> AddModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssue> body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> AddModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssue> body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> LinkModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssueToLink> body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> LinkModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssueToLink> body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Both overloads take an id list as the body. The GET-only SendAsync in this class has no
        /// way to send one.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetIssueViewContext>> GetModelSetIssueViewContextAsync(System.Guid containerId, System.Collections.Generic.IEnumerable<System.Guid> body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetIssueViewContext>> GetModelSetIssueViewContextAsync(System.Guid containerId, System.Collections.Generic.IEnumerable<System.Guid> body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> GetModelSetJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid jobId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> GetModelSetJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid jobId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> CreateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetView body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> CreateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetView body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> GetModelSetViewsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit, string continuationToken, string createdBy, string modifiedBy, System.DateTimeOffset? after, System.DateTimeOffset? before, bool? isPrivate, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ViewSortFields> sortBy, Autodesk.Nucleus.Scopes.Entities.V3.SortDirection? sortDirection)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> GetModelSetViewsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit, string continuationToken, string createdBy, string modifiedBy, System.DateTimeOffset? after, System.DateTimeOffset? before, bool? isPrivate, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ViewSortFields> sortBy, Autodesk.Nucleus.Scopes.Entities.V3.SortDirection? sortDirection, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> SearchModelSetViewLineagesAsync(System.Guid containerId, System.Guid modelSetId, bool? exact, int? pageLimit, string continuationToken, System.Collections.Generic.IEnumerable<string> body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> SearchModelSetViewLineagesAsync(System.Guid containerId, System.Guid modelSetId, bool? exact, int? pageLimit, string continuationToken, System.Collections.Generic.IEnumerable<string> body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The overload without a token forwards CancellationToken.None, so the view request in
        /// this form cannot be cancelled.
        /// </summary>
        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetView> GetModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId)
        {
            return GetModelSetViewAsync(containerId, modelSetId, viewId, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetView> GetModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Threading.CancellationToken cancellationToken)
        {
            // Has no query parameters. The view is addressed only by its three Guids, so the URL
            // is fully set by the route.
            return SendAsync<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetView>($"v3/containers/{containerId}/modelsets/{modelSetId}/views/{viewId}", cancellationToken);
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> UpdateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetView body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> UpdateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetView body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> DeleteModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> DeleteModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersionCollection> GetModelSetViewVersionsAsync(System.Guid containerId, System.Guid modelSetId, int version, int? pageLimit, string continuationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersionCollection> GetModelSetViewVersionsAsync(System.Guid containerId, System.Guid modelSetId, int version, int? pageLimit, string continuationToken, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersion> GetModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Guid viewId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersion> GetModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Guid viewId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.PublishExplicitModelSetView body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.PublishExplicitModelSetView body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, Autodesk.Nucleus.Scopes.Entities.V3.PublishModelSetView body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, Autodesk.Nucleus.Scopes.Entities.V3.PublishModelSetView body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> GetModelSetViewJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Guid jobId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> GetModelSetViewJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Guid jobId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Returns this namespace's own FileResponse type, not the clash client's type of the same
        /// name.
        /// </summary>
        public System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.Channel>> GetChannelsAsync(System.Guid containerId)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.Channel>> GetChannelsAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<string> GetModelSetsHealthAsync()
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<string> GetModelSetsHealthAsync(System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Sends the request, throws on a non-2xx status and reads the JSON answer.</summary>
        private async System.Threading.Tasks.Task<T> SendAsync<T>(string url, System.Threading.CancellationToken cancellationToken)
        {
            // The method is fixed to GET and has no body parameter. Any operation that posts or
            // patches data, such as CreateModelSetViewAsync, cannot use this helper as it stands.
            // The clash client's SendAsync shows the variant that takes a method and an optional
            // body.
            using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url))
            {
                // The Accept header is set on each request, so the shared HttpClient's default
                // headers stay as they are.
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // The relative URL resolves against the client's BaseAddress.
                // ConfigureAwait(false) continues without the caller's synchronization context,
                // and the response is disposed after its text is read.
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so the server's error text is
                    // available for the exception.
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Any status outside the 2xx range is treated as failure, including a redirect
                    // that HttpClient has not followed.
                    if (!response.IsSuccessStatusCode)
                    {
                        // The message has the form "GET <absolute uri> returned 404 NotFound:
                        // <body>". The URI is absolute here because HttpClient has already
                        // combined it with its base address.
                        throw new System.Net.Http.HttpRequestException($"{request.Method} {request.RequestUri} returned {(int)response.StatusCode} {response.StatusCode}: {text}");
                    }
                    // Deserialization uses the shared settings, so enum values in the response are
                    // read from strings. A required property missing from the JSON makes
                    // Newtonsoft throw, and that exception is not wrapped.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text, _settings);
                }
            }
        }

        private static string Query(params (string Name, object Value)[] parameters)
        {
            // Holds one escaped "name=value" fragment per non-null value, in argument order and
            // then in the sequence's own order.
            var parts = new System.Collections.Generic.List<string>();
            foreach (var parameter in parameters)
            {
                // A string is IEnumerable of char, so it is excluded and kept whole. A
                // ModelSetVersionStatus sequence expands into one fragment per element under the
                // same name. A single value, null included, is wrapped in a one-element array so
                // that the same loop handles both cases.
                var values = parameter.Value is System.Collections.IEnumerable list && !(parameter.Value is string) ? list : new[] { parameter.Value };
                // An empty sequence yields no iterations, so it drops out of the URL just as null
                // does.
                foreach (var value in values)
                {
                    // A nullable bool or int with no value boxes to null and is skipped. A null
                    // element inside a sequence is skipped too.
                    if (value != null)
                    {
                        // Each value is escaped on its own, after conversion. For example, a value
                        // "x y&z" becomes "x%20y%26z", so it cannot split into a new parameter.
                        parts.Add(parameter.Name + "=" + System.Uri.EscapeDataString(ConvertToString(value)));
                    }
                }
            }
            // No fragments gives "", which lets callers append the result to the path without
            // checking.
            return parts.Count == 0 ? "" : "?" + string.Join("&", parts);
        }

        /// <summary>Enum values go as their EnumMember strings, booleans in lower case.</summary>
        private static string ConvertToString(object value)
        {
            // A nullable enum with a value boxes to the plain enum, so it also takes this branch.
            if (value is System.Enum)
            {
                // For a defined value, ToString gives the member name, and GetField finds the
                // field that carries the attribute. For an undefined number or a flag combination,
                // ToString gives "5" or "A, B", GetField returns null, and the name text is used
                // as is.
                var field = value.GetType().GetField(value.ToString());
                var member = field == null ? null : (System.Runtime.Serialization.EnumMemberAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.Runtime.Serialization.EnumMemberAttribute));
                // Uses the EnumMember Value when it is present and not null, and otherwise the
                // member name. This matches the way StringEnumConverter writes the same enum in
                // JSON.
                return member?.Value ?? value.ToString();
            }
            if (value is bool boolValue)
            {
                // Written out by hand because bool.ToString gives "True" and "False". For example,
                // showIncludedFolders true becomes "true".
                return boolValue ? "true" : "false";
            }
            // The invariant culture keeps number formatting independent of the thread culture. For
            // example, pageLimit 50 is "50", and 1.5 would stay "1.5" rather than "1,5".
            return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

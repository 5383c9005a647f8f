namespace Autodesk.Nucleus.Scopes.Client.V3
{
    /// <summary>
    /// Each operation comes in two overloads: one without a token and one taking a
    /// CancellationToken, so callers can abort the HTTP request. In the shown declarations the
    /// token is always the last parameter. If one overload of a pair gets a new parameter, the
    /// other must get it too, or the pair will no longer line up.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NSwag", "13.6.1.0 (NJsonSchema v10.1.21.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IScopesClientV3
    {
        /// <summary>
        ///     Create a Container
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> CreateContainerAsync(Autodesk.Nucleus.Scopes.Entities.V3.NewContainer body);

        /// <summary>
        ///     Create a Container
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> CreateContainerAsync(Autodesk.Nucleus.Scopes.Entities.V3.NewContainer body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get Container details
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.Container> GetContainerAsync(System.Guid containerId);

        /// <summary>
        ///     Get Container details
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.Container> GetContainerAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Delete Container
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> DeleteContainerAsync(System.Guid containerId);

        /// <summary>
        ///     Delete Container
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> DeleteContainerAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Refresh ModelSet Permissions
        /// </summary>
        /// <returns>Not Found</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> RefreshModelSetPermissionsAsync(System.Guid containerId);

        /// <summary>
        ///     Refresh ModelSet Permissions
        /// </summary>
        /// <returns>Not Found</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> RefreshModelSetPermissionsAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Create a ModelSet
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetAsync(System.Guid containerId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSet body);

        /// <summary>
        ///     Create a ModelSet
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetAsync(System.Guid containerId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSet body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the ModelSets in a Container
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetSummaryCollection> GetModelSetsAsync(System.Guid containerId, int? pageLimit, string continuationToken, string name, string folderUrn, bool? includeDisabled, bool? includeDeleted);

        /// <summary>
        ///     Get the ModelSets in a Container
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetSummaryCollection> GetModelSetsAsync(System.Guid containerId, int? pageLimit, string continuationToken, string name, string folderUrn, bool? includeDisabled, bool? includeDeleted, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Search for modelsets associated with specified folder IDs
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersResponse> SearchModelSetsByFolderUrnsAsync(System.Guid containerId, bool? includeDisabled, bool? includeDeleted, Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersRequest body);

        /// <summary>
        ///     Search for modelsets associated with specified folder IDs
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersResponse> SearchModelSetsByFolderUrnsAsync(System.Guid containerId, bool? includeDisabled, bool? includeDeleted, Autodesk.Nucleus.Scopes.Entities.V3.SearchModelSetsByFoldersRequest body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> GetContainerJobByContainerAsync(System.Guid containerId, System.Guid jobId);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ContainerJob> GetContainerJobByContainerAsync(System.Guid containerId, System.Guid jobId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> GetModelSetAsync(System.Guid containerId, System.Guid modelSetId, bool? showIncludedFolders);

        /// <summary>
        ///     Get ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> GetModelSetAsync(System.Guid containerId, System.Guid modelSetId, bool? showIncludedFolders, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Patch metadata of a ModelSet
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> PatchModelSetNameDescriptionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetName body);

        /// <summary>
        ///     Patch metadata of a ModelSet
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> PatchModelSetNameDescriptionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetName body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Update the definition of a ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> PostModelSetDefinitionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetDefinition body);

        /// <summary>
        ///     Update the definition of a ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSet> PostModelSetDefinitionAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetDefinition body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Create a version of a ModelSet
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, bool? force);

        /// <summary>
        ///     Create a version of a ModelSet
        /// </summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> CreateModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, bool? force, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the ModelSet versions that were generated for a particular ModelSet.
        /// </summary>
        /// <returns>Collection of ModelSet versions</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionSummaryCollection> GetModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, int? pageLimit, string continuationToken);

        /// <summary>
        ///     Get the ModelSet versions that were generated for a particular ModelSet.
        /// </summary>
        /// <returns>Collection of ModelSet versions</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionSummaryCollection> GetModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, int? pageLimit, string continuationToken, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the latest ModelSet version that's status is READY. Bypassing any Version that is not READY needs to be determined.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionLatestAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status);

        /// <summary>
        ///     Get the latest ModelSet version that's status is READY. Bypassing any Version that is not READY needs to be determined.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionLatestAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersionStatus> status, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get ModelSet version
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, int version);

        /// <summary>
        ///     Get ModelSet version
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetVersion> GetModelSetVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Enable versioning
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> EnableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId);

        /// <summary>
        ///     Enable versioning
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> EnableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Disable versioning
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> DisableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId);

        /// <summary>
        ///     Disable versioning
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> DisableModelSetVersionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get ModelSet Permissions
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetPermissionCollection> GetModelSetPermissionsAsync(System.Guid containerId, System.Guid modelSetId);

        /// <summary>
        ///     Get ModelSet Permissions
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetPermissionCollection> GetModelSetPermissionsAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Add issues to an existing ModelSet
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> AddModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssue> body);

        /// <summary>
        ///     Add issues to an existing ModelSet
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> AddModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssue> body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Link issues on the ModelSet to existing version
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> LinkModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssueToLink> body);

        /// <summary>
        ///     Link issues on the ModelSet to existing version
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> LinkModelSetIssueAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetIssueToLink> body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Retrieve view context for ModelSet issue
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetIssueViewContext>> GetModelSetIssueViewContextAsync(System.Guid containerId, System.Collections.Generic.IEnumerable<System.Guid> body);

        /// <summary>
        ///     Retrieve view context for ModelSet issue
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetIssueViewContext>> GetModelSetIssueViewContextAsync(System.Guid containerId, System.Collections.Generic.IEnumerable<System.Guid> body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> GetModelSetJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid jobId);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetJob> GetModelSetJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid jobId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Create a ModelSet View
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> CreateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetView body);

        /// <summary>
        ///     Create a ModelSet View
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> CreateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.NewModelSetView body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the details for all relevant and visible ModelSet Views by reference
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> GetModelSetViewsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit, string continuationToken, string createdBy, string modifiedBy, System.DateTimeOffset? after, System.DateTimeOffset? before, bool? isPrivate, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ViewSortFields> sortBy, Autodesk.Nucleus.Scopes.Entities.V3.SortDirection? sortDirection);

        /// <summary>
        ///     Get the details for all relevant and visible ModelSet Views by reference
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> GetModelSetViewsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit, string continuationToken, string createdBy, string modifiedBy, System.DateTimeOffset? after, System.DateTimeOffset? before, bool? isPrivate, System.Collections.Generic.IEnumerable<Autodesk.Nucleus.Scopes.Entities.V3.ViewSortFields> sortBy, Autodesk.Nucleus.Scopes.Entities.V3.SortDirection? sortDirection, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Search ModelSet View LineageIds
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> SearchModelSetViewLineagesAsync(System.Guid containerId, System.Guid modelSetId, bool? exact, int? pageLimit, string continuationToken, System.Collections.Generic.IEnumerable<string> body);

        /// <summary>
        ///     Search ModelSet View LineageIds
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewCollection> SearchModelSetViewLineagesAsync(System.Guid containerId, System.Guid modelSetId, bool? exact, int? pageLimit, string continuationToken, System.Collections.Generic.IEnumerable<string> body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get ModelSet View
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetView> GetModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId);

        /// <summary>
        ///     Get ModelSet View
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetView> GetModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Update ModelSetView
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> UpdateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetView body);

        /// <summary>
        ///     Update ModelSetView
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> UpdateModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, Autodesk.Nucleus.Scopes.Entities.V3.UpdateModelSetView body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Delete a ModelSetView by LineageId
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> DeleteModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId);

        /// <summary>
        ///     Delete a ModelSetView by LineageId
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> DeleteModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     List all views for a specific version of a modelSet.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersionCollection> GetModelSetViewVersionsAsync(System.Guid containerId, System.Guid modelSetId, int version, int? pageLimit, string continuationToken);

        /// <summary>
        ///     List all views for a specific version of a modelSet.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersionCollection> GetModelSetViewVersionsAsync(System.Guid containerId, System.Guid modelSetId, int version, int? pageLimit, string continuationToken, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get a specific view for a particular version of a ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersion> GetModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Guid viewId);

        /// <summary>
        ///     Get a specific view for a particular version of a ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewVersion> GetModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, System.Guid viewId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Publish a ModelSet version explicitly
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.PublishExplicitModelSetView body);

        /// <summary>
        ///     Publish a ModelSet version explicitly
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewAsync(System.Guid containerId, System.Guid modelSetId, Autodesk.Nucleus.Scopes.Entities.V3.PublishExplicitModelSetView body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Publish a ModelSet version Implicitly.
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, Autodesk.Nucleus.Scopes.Entities.V3.PublishModelSetView body);

        /// <summary>
        ///     Publish a ModelSet version Implicitly.
        /// </summary>
        /// <returns>Accepted</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> PublishModelSetViewVersionAsync(System.Guid containerId, System.Guid modelSetId, int version, Autodesk.Nucleus.Scopes.Entities.V3.PublishModelSetView body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> GetModelSetViewJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Guid jobId);

        /// <summary>
        ///     Get the status of a previously requested job
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ModelSetViewJob> GetModelSetViewJobAsync(System.Guid containerId, System.Guid modelSetId, System.Guid viewId, System.Guid jobId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Add image to ModelSet/view
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body);

        /// <summary>
        ///     Add image to ModelSet/view
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Autodesk.Nucleus.Scopes.Entities.V3.ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get image associated with ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId);

        /// <summary>
        ///     Get image associated with ModelSet
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Get the details for all visible Channel bindings to a Container by reference
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.Channel>> GetChannelsAsync(System.Guid containerId);

        /// <summary>
        ///     Get the details for all visible Channel bindings to a Container by reference
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Autodesk.Nucleus.Scopes.Entities.V3.Channel>> GetChannelsAsync(System.Guid containerId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Returns the health status of the ModelSet services.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> GetModelSetsHealthAsync();

        /// <summary>
        ///     Returns the health status of the ModelSet services.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> GetModelSetsHealthAsync(System.Threading.CancellationToken cancellationToken);
    }
}

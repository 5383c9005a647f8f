namespace Autodesk.Nucleus.Clash.Client.V3
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.13.2.0 (NJsonSchema v10.5.2.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IClashClientV3
    {
        System.Threading.Tasks.Task<ClashTestSummaryCollection> GetModelSetClashTestsAsync(System.Guid containerId, System.Guid modelSetId, ClashTestStatus? status = default, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task RunClashTestAsync(System.Guid containerId, System.Guid modelSetId, int? x_ads_force_clash_engine_version = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashTestRulesWithChecksum> GetModelSetClashTestRulesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<UpdatedClashTestRules> SetModelSetClashTestRulesAsync(System.Guid containerId, System.Guid modelSetId, bool? omitClashTestRun = default, ClashTestRulesWithChecksum body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashTestSummaryCollection> GetModelSetVersionClashTestsAsync(System.Guid containerId, System.Guid modelSetId, int version, ClashTestStatus? status = default, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashTest> GetClashTestAsync(System.Guid containerId, System.Guid testId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashTestResourceCollection> GetClashTestResourcesAsync(System.Guid containerId, System.Guid testId, bool? useHeaders = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupJob> AddClosedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewClosedClashGroup> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupClashIntersectionCollection> GetClashTestClosedClashGroupIntersectionAsync(System.Guid containerId, System.Guid testId, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<System.Collections.Generic.List<ClosedClashGroupClashData>> GetClosedClashGroupDataBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupJob> ReopenClosedClashGroupBatchAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClosedClashGroupCollection> SearchContainerModelSetClosedClashGroupsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, System.Guid? clashTestId = default, string? reason = default, string? createdBy = default, System.DateTimeOffset? after = default, System.DateTimeOffset? before = default, SortDirection? sort = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupJob> AddAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewAssignedClashGroup> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupJob> AddAndLinkAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewAssignedClashGroupToLink> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<AssignedPelvotorClashTestResults> PelvotorClashesGetBatchAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, PelvotorClashTestIdentitySearch body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<AssignedPelvotorClashTestResults> PelvotorClashesCreateAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<NewAssignedPelvotorClashTestResult> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<PelvotorClashResultIssues> PelvotorClashesGetIssuesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<System.Collections.Generic.List<AssignedClashGroupViewContext>> GetAssignedClashGroupViewContextAsync(System.Guid containerId, System.Guid? intersectClashTestId = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<System.Collections.Generic.List<IssueViewContext>> GetUnifiedIssueViewContextAsync(System.Guid containerId, System.Guid? intersectClashTestId = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupClashIntersectionCollection> GetClashTestAssignedClashGroupIntersectionAsync(System.Guid containerId, System.Guid testId, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<System.Collections.Generic.List<AssignedClashGroupClashData>> GetAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, bool? issues = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<AssignedClashGroupCollection> SearchContainerIssueClashGroupsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, System.Guid? clashTestId = default, System.Guid? issueId = default, string? createdBy = default, System.DateTimeOffset? after = default, System.DateTimeOffset? before = default, SortDirection? sort = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<System.Collections.Generic.List<System.Guid>> GetModelSetAssignedClashIssuesAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashGroupJob> GetClashGroupJobAsync(System.Guid containerId, System.Guid jobId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<GroupedClashesCollection> GetGroupedClashesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<ClashTestResource> GetClashesForObjectsAsync(System.Guid containerId, System.Guid testId, bool? useHeaders = default, ObjectsFilter body = default, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task<string> GetHealthAsync(System.Threading.CancellationToken cancellationToken = default);

    }

}

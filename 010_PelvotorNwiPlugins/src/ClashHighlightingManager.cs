/*
 * Fetches clash results for a model set from the clash service and caches them by clash test and
 * issue. When an issue is opened, it uses that cache to isolate and colour the issue's clashing
 * elements. RefreshClashData must finish first: it records which clash test belongs to each model
 * set and fills two nested maps keyed first by clash test and then by issue ID.
 * BeginClashHighlighting reads those maps and turns each clash document into the index of a loaded
 * Pelvotor model. It then sorts the items on both sides of every clash instance into a primary
 * group and a secondary group and hands both to the isolate tool. One shared timestamp limits
 * refreshes to one per minute across all model sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.DocumentParts;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.BIM360.DesktopIssues.DTO;
using Pelvotor.Nwi.Common;
using ClashDocument = Pelvotor.Nwi.Common.ClashDocument;
using ClashInstance = Pelvotor.Nwi.Common.ClashInstance;
using Model = Autodesk.Pelvotor.Api.Model;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Responsible for highlighting clash instances
    /// </summary>
    public class ClashHighlightingManager
    {
        #region Singleton instance
        
        /// <summary>
        /// Created on first access to Instance, so every caller shares one cache and one refresh
        /// timestamp.
        /// </summary>
        private static ClashHighlightingManager _instance;
        public static ClashHighlightingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClashHighlightingManager();
                }
                return _instance;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Refreshes the clash data if the user hasn't done so in a certain amount of time.
        /// </summary>
        /// <param name="projectIdStr">The project ID</param>
        /// <param name="modelSetIdStr">The model set ID</param>
        /// <param name="modelSetVersion">The version of the model set</param>
        /// <param name="issueIds">The list of issue IDs, if known.</param>
        public async Task RefreshClashData(string projectIdStr, string modelSetIdStr, int modelSetVersion, List<Guid> issueIds)
        {
            // A malformed ID is logged through AssertAndLog and the call returns before the Guid
            // overload runs, so the refresh timestamp is not touched.
            if (!Guid.TryParse(projectIdStr, out var projectId))
            {
                Utils.AssertAndLog($"Project ID is not a GUID: {projectIdStr}");
                return;
            }
            
            if (!Guid.TryParse(modelSetIdStr, out var modelSetId))
            {
                Utils.AssertAndLog($"Model Set ID is not a GUID: {modelSetIdStr}");
                return;
            }

            await RefreshClashData(projectId, modelSetId, modelSetVersion, issueIds).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Refreshes the clash data if the user hasn't done so in a certain amount of time.
        /// </summary>
        public async Task RefreshClashData(Guid projectId, Guid modelSetId, int modelSetVersion, List<Guid> issueIds)
        {
            try
            {
                // Throttle check. If the last refresh was at 10:00:00, a call at 10:00:40 sees
                // 10:01:00 > 10:00:40 and returns, while a call at 10:01:05 goes ahead. The
                // timestamp is shared, so a refresh for a different model set inside that minute
                // is also skipped.
                if (!Options.Instance.ClashHighlightingEnabled || _lastRefresh + _refreshExpiry > DateTime.UtcNow)
                {
                    return;
                }

                // The stamp is set before any await, so a fetch that fails still blocks retries
                // for a minute. Calls that arrive while the fetch is in progress also return at
                // the throttle check.
                _lastRefresh = DateTime.UtcNow;

                var host = TokenSource.GetCommonServicesHost();
                var clashTestSummaries = await ClashService.GetSuccessfulClashTestsAsync(TokenSource.GetToken(), host, projectId, modelSetId).ConfigureAwait(false);
                // When no successful clash test exists, the earlier cached data for this model set
                // stays as it was.
                if (clashTestSummaries.Any())
                {
                    // Get the latest clash test on or before the specified model set version.
                    var latestClashTestSummary = GetLatestClashTest(clashTestSummaries, modelSetVersion);
                    // No test ran on or before this version: as with no test at all, the cached data stays.
                    if (latestClashTestSummary == null)
                    {
                        return;
                    }
                    var clashTestId = latestClashTestSummary.Id;
                    
                    // Resetting both maps for this clash test before filling them drops issues
                    // that are no longer assigned. Entries for a clash test that this model set
                    // used before stay cached under that test's ID.
                    _clashTests[modelSetId] = clashTestId;
                    _clashInstances[clashTestId] = new ConcurrentDictionary<Guid, List<ClashInstance>>();
                    _clashDocuments[clashTestId] = new ConcurrentDictionary<Guid, List<ClashDocument>>();

                    // A null list triggers the fallback lookup of assigned clash groups. Any
                    // non-null list, even an empty one, is sent as issue IDs.
                    var haveIssueIds = issueIds != null;
                    var assignedClashGroupIds = new List<Guid>();
                    if (!haveIssueIds)
                    {
                        // If we don't have issue IDs, fall back on fetching a list of all clash groups with at least one issue.
                        var assignedClashGroupSummaries =
                            await ClashService.GetAssignedClashGroupsAsync(TokenSource.GetToken(), host, projectId, clashTestId).ConfigureAwait(false);
                        assignedClashGroupIds = assignedClashGroupSummaries.Select(cg => cg.Id).ToList();
                    }

                    // The issues flag tells the service whether the ID list holds issue IDs or
                    // clash group IDs.
                    var assignedClashGroupDetails = await ClashService.GetAssignedClashGroupDetailsAsync(TokenSource.GetToken(), host, projectId, clashTestId,
                        issues: haveIssueIds, ids: haveIssueIds ? issueIds : assignedClashGroupIds).ConfigureAwait(false);

                    foreach (var clashGroup in assignedClashGroupDetails)
                    {
                        // Groups are stored by their issue ID, so if two groups carry the same
                        // issue, the later one replaces the earlier.
                        var issueId = clashGroup.IssueId;
                        _clashInstances[clashTestId][issueId] = clashGroup.Instances;
                        _clashDocuments[clashTestId][issueId] = clashGroup.Documents;
                    }
                }
            }
            catch (Exception ex)
            {
                // Just log any exceptions.
                BrowserApplication.Instance.Application.LogLine($"Failed to fetch clash data: {ex}");
            }
        }

        /// <summary>
        /// Highlights the clash instance, if any associated with the specified Issue.
        /// </summary>
        /// <param name="pushPin">The push pin from the Issue</param>
        public void BeginClashHighlighting(PushPinData pushPin)
        {
            // All failures are caught and logged, and the isolation from any earlier call is left
            // in place.
            try
            {
                if (!Options.Instance.ClashHighlightingEnabled)
                {
                    return;
                }

                var modelRecord = BrowserApplication.Instance.GetModelRecord(pushPin.ModelId);
                // Only models loaded from model coordination carry the model set data needed to
                // find a clash test.
                if (modelRecord.ModelSource != ModelSource.ModelCoordination)
                {
                    // Ignore push pins that don't reference models in hubs.
                    return;
                }

                var modelSetVersion = modelRecord.ModelSetVersion;
                if (modelSetVersion == null)
                {
                    // Ignore if model isn't part of a model set
                    return;
                }

                // A model that has a model set version is taken to also have a model set ID.
                var modelSetId = modelRecord.ModelSetId.Value;
                // A model set has no entry here until RefreshClashData has cached a clash test for
                // it.
                if (!_clashTests.TryGetValue(modelSetId, out var clashTestId))
                {
                    Utils.AssertAndLog($"Failed to highlight clash. Cannot find a clash test for model set ID: {modelSetId}");
                    return;
                }

                // The push pin identifier is the issue ID. Guid.Parse throws on other text, and
                // the catch below handles that.
                var issueId = Guid.Parse(pushPin.Identifier);
                // If there is no data for the issue, the current isolation is cleared so the
                // previous issue's highlight does not stay on screen. Instances are only looked up
                // once documents exist and the list is not empty.
                if (!TryGetClashDocuments(clashTestId, issueId, out var clashDocuments) || !clashDocuments.Any() ||
                    !TryGetClashInstances(clashTestId, issueId, out var clashInstances) || !clashInstances.Any())
                {
                    EndClashHighlighting();
                    return;
                }

                // Maps each clash document ID to the index of a loaded model, or -1 when no loaded
                // model matches its exact version URN and viewable name.
                var renumbering = new Dictionary<int, int>();
                var models = Autodesk.Pelvotor.Api.Application.MainDocument.Models;
                string errMsg = null;
                foreach (var document in clashDocuments)
                {
                    var modelIndex = CalculateModelIndex(models, document);
                    renumbering[document.Id] = modelIndex;
                    // A document that only matches once the version is ignored means the loaded
                    // model has a different version from the one that was clash-tested. The
                    // warning is raised once after the loop, however many documents match this
                    // way.
                    if (modelIndex < 0 && CalculateModelIndex(models, document, allowDifferentVersions:true) >= 0)
                    {
                        errMsg = BrowserApplication.Instance.StringProvider.GetString("ClashUpdatedModel");
                    }
                }

                if (!string.IsNullOrWhiteSpace(errMsg))
                {
                    BrowserApplication.Instance.Application.Notify("warning", errMsg);
                }

                // The clash document for the push pin's own model receives the primary colour and
                // all other documents the secondary colour. When none matches, the ID is null and
                // every item goes to the secondary group.
                var leftClashDocumentId = clashDocuments.FirstOrDefault(x => x.Urn == modelRecord.Model.VersionUrn && x.ViewableName == modelRecord.Model.ViewableName)?.Id;

                // Isolate two separate groups so that we can use a custom highlighting colour
                var mainItems = new ModelItemCollection();
                var secondaryItems = new ModelItemCollection();
                foreach (var instance in clashInstances)
                {
                    // Each side of an instance is resolved through renumbering to a model index.
                    // The SVF object ID is then looked up in that model.
                    var leftModelIndex = renumbering[instance.LeftDocumentId];
                    var leftItems = Autodesk.Pelvotor.Api.Application.MainDocument.Models.FindModelItemsById(leftModelIndex, (ulong)instance.LeftSvfObjectId);
                    (instance.LeftDocumentId == leftClashDocumentId ? mainItems : secondaryItems).AddRange(leftItems);

                    var rightModelIndex = renumbering[instance.RightDocumentId];
                    var rightItems =
                        Autodesk.Pelvotor.Api.Application.MainDocument.Models.FindModelItemsById(rightModelIndex, (ulong)instance.RightSvfObjectId);
                    (instance.RightDocumentId == leftClashDocumentId ? mainItems : secondaryItems).AddRange(rightItems);
                }

                // We use isolate instead of selection because 
                //  1) isolate instances are shown without section planes in the way
                //  2) it places the instance in view in most situations
                //  3) it draws a bounding box around the instance
                var allIfNotSelected = true;
                var showErrorOnFailure = false;
                var setColor = false;
                var doEvenIfHiddenAsLine = false;
                var showOnlySelected = true;
                var zoomToSelection = true;
                // The isolate tool comes from the interop kernel. ClearSelections runs first so
                // that the groups from a previous issue are replaced rather than added to.
                var isolateTool = ((LcOpKernelEx)Autodesk.Pelvotor.Api.Application.MainDocument.State).GetIsolateTool();
                isolateTool.ClearSelections();
                isolateTool.SetDefaultAppearance(setColor, new Color(0.5, 0.5, 0.5), 0.85, allIfNotSelected);
                // The primary and secondary groups are added as separate selections so each can
                // take its own configured colour.
                isolateTool.AddSelection(mainItems, Options.Instance.ClashHighlightingPrimaryColor);
                isolateTool.AddSelection(secondaryItems, Options.Instance.ClashHighlightingSecondaryColor);
                var activeView = Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView;
                isolateTool.BeginIsolate((LcOpKernelViewer)activeView.Viewer, showErrorOnFailure, doEvenIfHiddenAsLine, showOnlySelected, zoomToSelection);
            }
            catch (Exception ex)
            {
                Utils.AssertAndLog($"Failed to highlight clash: {ex}");
            }
        }

        /// <summary>
        /// Removes any highlighting of clash instances
        /// </summary>
        public void EndClashHighlighting()
        {
            // Ends the isolation that BeginIsolate started, whichever issue it was showing.
            var isolateTool = ((LcOpKernelEx)Autodesk.Pelvotor.Api.Application.MainDocument.State).GetIsolateTool();
            isolateTool.EndIsolate();
        }

        #endregion

        #region Private Instance methods

        /// <summary>
        /// Keeps tests run on or before the requested version and picks the one completed last. For
        /// example, with tests at versions 3 (completed Monday), 5 (Tuesday) and 7 (Wednesday) and
        /// modelSetVersion 6, version 7 is filtered out and version 5 wins.
        /// </summary>
        private ClashTestSummary GetLatestClashTest(IList<ClashTestSummary> clashTests, int modelSetVersion)
        {
            return clashTests
                .Where(test => test.ModelSetVersion <= modelSetVersion)
                .OrderByDescending(ct => ct.CompletedOn)
                .FirstOrDefault();
        }

        /// <summary>
        /// Two-level lookup that returns false when either the clash test or the issue is missing
        /// from the cache.
        /// </summary>
        private bool TryGetClashInstances(Guid clashTestId, Guid issueId, out List<ClashInstance> instances)
        {
            if (_clashInstances.TryGetValue(clashTestId, out var testClashInstances))
            {
                return testClashInstances.TryGetValue(issueId, out instances);
            }

            instances = null;
            return false;
        }

        /// <summary>
        /// Same two-level lookup as TryGetClashInstances, but for the documents cached against a
        /// clash test and issue.
        /// </summary>
        private bool TryGetClashDocuments(Guid clashTestId, Guid issueId, out List<ClashDocument> documents)
        {
            if (_clashDocuments.TryGetValue(clashTestId, out var testClashDocuments))
            {
                return testClashDocuments.TryGetValue(issueId, out documents);
            }

            documents = null;
            return false;
        }

        private string stripVersion(string versionUrn)
        {
            // Removes everything from "?version=" onward, so "urn:x?version=4" becomes "urn:x". A
            // URN without that marker is returned unchanged.
            var versionIndex = versionUrn.IndexOf("?version=");
            return versionIndex >= 0 ? versionUrn.Substring(0, versionIndex) : versionUrn;
        }

        /// <summary>
        /// Walks the loaded models in order and returns the first valid one whose URN matches
        /// (exactly, or ignoring the version when allowDifferentVersions is set) and whose viewable
        /// name also matches. The index comes from the path ID of the model's root item.
        /// </summary>
        private int CalculateModelIndex(DocumentModels models, ClashDocument document, bool allowDifferentVersions = false)
        {
            foreach (Model model in models)
            {
                var modelRecord = BrowserApplication.Instance.GetModelRecord(model);

                // Check if we can reuse the document!
                if (modelRecord != null && modelRecord.Valid)
                {
                    if (modelRecord.Model.VersionUrn == document.Urn 
                        || (allowDifferentVersions && stripVersion(modelRecord.Model.VersionUrn) == stripVersion(document.Urn)))
                    {
                        // The model may already have been opened
                        if (modelRecord.Model.ViewableName == document.ViewableName)
                        {
                            // Found it!
                            var pathId = models.CreatePathId(model.RootItem);
                            return pathId.ModelIndex;
                        }
                    }
                }
            }

            return -1;
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Starting at MinValue means the first refresh is never throttled.
        /// </summary>
        private DateTime _lastRefresh = DateTime.MinValue;
        private readonly TimeSpan _refreshExpiry = TimeSpan.FromMinutes(1);

        // Clash data
        private ConcurrentDictionary<Guid, Guid> _clashTests = new ConcurrentDictionary<Guid, Guid>();
        /// <summary>
        /// Maps clash test ID to issue ID to that issue's clash instances. The map above links each
        /// model set ID to its current clash test ID.
        /// </summary>
        private ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, List<ClashInstance>>> _clashInstances = new ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, List<ClashInstance>>>();
        /// <summary>
        /// Same keys as the instances map, holding the documents whose IDs the instances refer to.
        /// </summary>
        private ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, List<ClashDocument>>> _clashDocuments = new ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, List<ClashDocument>>>();
        #endregion
    }
}

/*
 * Keeps one shared index that links clash results to issues and pushes each issue's state onto its
 * clash result in the open document. AddClashIssues rebuilds the index from a full list of issues.
 * When status syncing is on and a status map is given, it first moves each result's status to the
 * status mapped from its issue. It then writes an external link to every result, holding the
 * issue's label and colour plus an alert tag when the two statuses disagree. UpdateClashIssue does
 * the same for one issue and also refreshes the linked parent or child groups. Selection and
 * lookups only read the maps these two calls fill, so one of them must run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;

namespace Pelvotor.Nwi.Plugins
{
    #region ClashIssueManager

    public class ClashIssueManager
    {
        #region Singleton

        /// <summary>
        /// Created on the first read of Instance and then reused; there is no lock around the null
        /// check.
        /// </summary>
        private static ClashIssueManager _instance;

        public static ClashIssueManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClashIssueManager();
                }
                return _instance;
            }
        }

        private ClashIssueManager()
        {
            // The clash document is read once, here; every public method checks it for null before
            // touching clash data.
            _clashDoc = Application.MainDocument.GetClash();
            _issueIds = new Dictionary<Guid, string>();
            _clashIssues = new Dictionary<string, ClashIssue>();
        }

        #endregion Singleton

        #region Members

        private DocumentClash _clashDoc;
        /// <summary>
        /// Maps a clash result guid to an issue id; TryGetClashIssue(Guid) goes through this map
        /// and then through _clashIssues, so both must hold an entry.
        /// </summary>
        private Dictionary<Guid, string> _issueIds;
        /// <summary>
        /// Maps an issue id to its ClashIssue; entries are only added or replaced by SetClashIssue
        /// and only removed by the Clear in AddClashIssues.
        /// </summary>
        private Dictionary<string, ClashIssue> _clashIssues;

        #endregion Members

        #region Methods

        /// <summary>
        /// The direct children of the tests root are the clash tests; with no clash document an
        /// empty array is returned.
        /// </summary>
        public IEnumerable<Guid> GetClashTestIds()
        {
            if (_clashDoc != null)
            {
                return _clashDoc.TestsData.Value.TestsRoot.Children.Select(x => x.Guid);
            }
            return new Guid[0];
        }

        /// <summary>
        /// Flattens depth-first, each group before its contents, and leaves out the group passed
        /// in. Example: a test holding group G (with R1 and R2) and then R3 gives G, R1, R2, R3.
        /// </summary>
        public IList<SavedItem> GetAllChildren(GroupItem group)
        {
            var items = new List<SavedItem>();
            foreach (var child in group.Children)
            {
                items.Add(child);
                if (child is GroupItem)
                {
                    items.AddRange(GetAllChildren(child as GroupItem));
                }
            }
            return items;
        }

        /// <summary>
        /// Groups keep the order in which each test first appears, and issues keep their order
        /// inside a group; an empty input gives an empty outer list.
        /// </summary>
        private List<List<ClashIssue>> GroupByClashTest(IList<ClashIssue> clashIssues)
        {
            return clashIssues.GroupBy(x => x.AssignedClash.ClashTestId).Select(x => x.ToList()).ToList();
        }

        /// <summary>
        /// The return value holds only the issues whose clash status was actually changed, one
        /// inner list per test. With no clash document, or with syncing off, it is empty.
        /// </summary>
        public List<List<ClashIssue>> AddClashIssues(IList<ClashIssue> clashIssues, Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap)
        {
            var updatedClashIssues = new List<ClashIssue>();
            if (_clashDoc != null)
            {
                // Clearing first means issues missing from the new list no longer resolve. A later
                // duplicate result id or issue id overwrites the earlier one.
                _issueIds.Clear();
                _clashIssues.Clear();
                foreach (var clashIssue in clashIssues)
                {
                    SetClashIssue(clashIssue);
                }
                try
                {
                    // The watcher stays off while results are edited here; the finally block turns
                    // it back on even if a step throws.
                    UpdateClashIssuesWatcher.Instance.Disabled = true;
                    // Update clash statuses

                    var errorCount = 0;
                    Exception lastException = null;
                    if (Options.Instance.StatusSyncingEnabled && statusMap != null)
                    {
                        // Only tests named by some issue are walked. The flattened list includes
                        // groups as well as nested results, so either can match, and it is built
                        // in full before any status is edited.
                        foreach (var clashTest in _clashDoc.TestsData.Value.TestsRoot.Children.Where(clashTest => clashIssues.Any(clashIssue => clashTest.Guid == clashIssue.AssignedClash.ClashTestId)))
                        {
                            foreach (var clashResult in GetAllChildren(clashTest as GroupItem).Where(clashResult => clashIssues.Any(clashIssue => clashResult.Guid == clashIssue.AssignedClash.ClashResultId)).ToList())
                            {
                                try
                                {
                                    // When several issues share the same test and result, only the
                                    // first is used.
                                    var clashIssue = clashIssues.FirstOrDefault(x => x.AssignedClash.ClashTestId == clashTest.Guid && x.AssignedClash.ClashResultId == clashResult.Guid);
                                    if (clashIssue != null)
                                    {
                                        if (UpdateClashResult(statusMap, clashIssue, clashResult as IClashResult))
                                        {
                                            // Display names are filled in only for issues whose
                                            // status changed, which are the ones returned.
                                            clashIssue.Clash = new Clash
                                            {
                                                ClashTestDisplayName = clashTest.DisplayName,
                                                ClashResultDisplayName = clashResult.DisplayName
                                            };
                                            updatedClashIssues.Add(clashIssue);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure skips only this result; failures are counted and
                                    // only the last exception is logged, once, after the loop.
                                    errorCount++;
                                    lastException = ex;
                                }
                            }
                        }
                        if (errorCount > 0 && lastException != null)
                        {
                            Utils.AssertAndLog($"Failed to update {errorCount} clash results or groups. Last error was:\n{lastException}");
                        }
                    }
                    // Add clash information

                    errorCount = 0;
                    lastException = null;
                    // This pass runs for every issue, even when syncing is off. It comes after the
                    // status pass so the alert check compares against the new status. A guid that
                    // does not resolve to a clash result gives null, which UpdateRelatedInfo
                    // skips.
                    foreach (var clashIssue in clashIssues)
                    {
                        try
                        {
                            var clashResult = _clashDoc.TestsData.ResolveGuid(clashIssue.AssignedClash.ClashResultId) as IClashResult;
                            UpdateRelatedInfo(statusMap, clashIssue, clashResult);
                        }
                        catch (Exception ex)
                        {
                            errorCount++;
                            lastException = ex;
                        }
                    }
                    if (errorCount > 0 && lastException != null)
                    {
                        Utils.AssertAndLog($"Failed to add related info to {errorCount} clash results or groups. Last error was:\n{lastException}");
                    }
                }
                finally
                {
                    UpdateClashIssuesWatcher.Instance.Disabled = false;
                }
            }
            return GroupByClashTest(updatedClashIssues);
        }

        /// <summary>
        /// Registers or replaces one issue without clearing the maps. The result holds at most one
        /// issue in one group.
        /// </summary>
        public List<List<ClashIssue>> UpdateClashIssue(ClashIssue clashIssue, Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap)
        {
            var updatedClashIssues = new List<ClashIssue>();
            if (_clashDoc != null)
            {
                SetClashIssue(clashIssue);
                try
                {
                    UpdateClashIssuesWatcher.Instance.Disabled = true;
                    // Update clash statuses

                    var clashResultId = clashIssue.AssignedClash.ClashResultId;
                    var clashResultItem = _clashDoc.TestsData.ResolveGuid(clashResultId);
                    var clashResult = clashResultItem as IClashResult;
                    if (Options.Instance.StatusSyncingEnabled && statusMap != null)
                    {
                        try
                        {
                            // Failures are logged and swallowed so the external link below is
                            // still written.
                            if (UpdateClashResult(statusMap, clashIssue, clashResult))
                            {
                                var clashTestId = clashIssue.AssignedClash.ClashTestId;
                                var clashTestItem = _clashDoc.TestsData.ResolveGuid(clashTestId);
                                clashIssue.Clash = new Clash
                                {
                                    ClashTestDisplayName = clashTestItem.DisplayName,
                                    ClashResultDisplayName = clashResult.DisplayName
                                };
                                updatedClashIssues.Add(clashIssue);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.AssertAndLog($"Failed to update clash result:\n{ex}");
                        }
                    }
                    // Add clash information

                    try
                    {
                        UpdateRelatedInfo(statusMap, clashIssue, clashResult);
                    }
                    catch (Exception ex)
                    {
                        Utils.AssertAndLog($"Failed to update related info:\n{ex}");
                    }
                    // A group and its results show each other's issue state. For a group, each
                    // child with a registered issue is refreshed; for a result inside a group, the
                    // group's own issue is refreshed. Only issues already in _clashIssues are
                    // found.
                    if (clashResultItem is ClashResultGroup)
                    {
                        foreach (var child in (clashResultItem as ClashResultGroup).Children)
                        {
                            ClashIssue childClashIssue;
                            if (TryGetClashIssue(child.Guid, out childClashIssue))
                            {
                                UpdateRelatedInfo(statusMap, childClashIssue, child as IClashResult);
                            }
                        }
                    }
                    else if (clashResultItem?.Parent is ClashResultGroup)
                    {
                        ClashIssue parentClashIssue;
                        if (TryGetClashIssue(clashResultItem.Parent.Guid, out parentClashIssue))
                        {
                            UpdateRelatedInfo(statusMap, parentClashIssue, clashResultItem.Parent as IClashResult);
                        }
                    }
                }
                finally
                {
                    UpdateClashIssuesWatcher.Instance.Disabled = false;
                }
            }
            return GroupByClashTest(updatedClashIssues);
        }

        /// <summary>
        /// If a result is moved to a different issue, the old issue id stays in _clashIssues and
        /// still resolves by id.
        /// </summary>
        private void SetClashIssue(ClashIssue clashIssue)
        {
            var issueId = clashIssue.AssignedClash.IssueId;
            var clashResultId = clashIssue.AssignedClash.ClashResultId;
            _issueIds[clashResultId] = issueId;
            _clashIssues[issueId] = clashIssue;
        }

        /// <summary>
        /// The status is edited only when the result exists, it is not an empty group, the issue is
        /// loaded, the map yields a clash status, and that status differs. Example: an issue mapped
        /// to Approved on an Active result edits it and returns true; an already Approved result is
        /// left alone and returns false.
        /// </summary>
        private bool UpdateClashResult(Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap, ClashIssue clashIssue, IClashResult clashResult)
        {
            var updated = false;
            if (clashResult != null && !IsEmptyGroup(clashResult) && clashIssue.Issue != null && StatusMap.Instance.TryGetClashStatus(statusMap, clashIssue.Issue.Status.Status, out ClashResultStatus clashResultStatus) && clashResult.Status != clashResultStatus)
            {
                _clashDoc.TestsData.TestsEditResultStatus(clashResult, clashResultStatus, new Assignee());
                updated = true;
            }
            return updated;
        }

        /// <summary>
        /// Returns true only when the alert tag is added. A result with no loaded issue still gets
        /// a link, labelled from the string resource and coloured black.
        /// </summary>
        private bool UpdateRelatedInfo(Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap, ClashIssue clashIssue, IClashResult clashResult)
        {
            var updated = false;
            if (clashResult != null && !IsEmptyGroup(clashResult))
            {
                var externalLink = new ExternalLink();
                if (clashIssue.Issue != null)
                {
                    externalLink.Label = clashIssue.Issue.Status.Label;
                    // The colour string is parsed as an HTML colour. For example, "#FF8000" gives
                    // R=255, G=128, B=0, and alpha is dropped.
                    var color = ColorTranslator.FromHtml(clashIssue.Issue.Status.Color);
                    externalLink.Color = Autodesk.Pelvotor.Api.Color.FromByteRGB(color.R, color.G, color.B);
                    var clashResultStatus = clashResult.Status;
                    var issueStatus = clashIssue.Issue.Status.Status;
                    // Maps the result's current status back to an issue status. If this differs
                    // from the issue's status, the link is tagged as an alert.
                    if (Options.Instance.StatusSyncingEnabled && statusMap != null && StatusMap.Instance.GetIssueStatus(statusMap, clashResultStatus) != issueStatus)
                    {
                        externalLink.AddTag("nw::ui::alert");
                        updated = true;
                    }
                }
                else
                {
                    externalLink.Label = BrowserApplication.Instance.StringProvider.GetString("UnavailableIssue");
                    externalLink.Color = Autodesk.Pelvotor.Api.Color.Black;
                }
                _clashDoc.TestsData.TestsEditResultExternalLink(clashResult, externalLink);
            }
            return updated;
        }

        /// <summary>
        /// Only a group with no children counts as empty; a single result never does.
        /// </summary>
        private bool IsEmptyGroup(IClashResult clashResult)
        {
            return clashResult is ClashResultGroup ? (clashResult as ClashResultGroup).Children.Count == 0 : false;
        }

        /// <summary>
        /// A blank id does nothing. An id with no registered issue clears the current issue. The
        /// test is set as current before the result.
        /// </summary>
        public void SelectClashIssue(string issueId)
        {
            if (_clashDoc != null && !string.IsNullOrWhiteSpace(issueId))
            {
                if (TryGetClashIssue(issueId, out ClashIssue clashIssue))
                {
                    var clashTestId = clashIssue.AssignedClash.ClashTestId;
                    var clashTestItem = _clashDoc.TestsData.ResolveGuid(clashTestId);
                    var clashTest = clashTestItem as ClashTest;
                    if (clashTest != null)
                    {
                        ClashCurrentIssue.CurrentTest = clashTest;
                    }
                    var clashResultId = clashIssue.AssignedClash.ClashResultId;
                    var clashResultItem = _clashDoc.TestsData.ResolveGuid(clashResultId);
                    var clashResult = clashResultItem as IClashResult;
                    if (clashResult != null)
                    {
                        ClashCurrentIssue.SetCurrentIssue(clashResult, true);
                    }
                }
                else
                {
                    ClashCurrentIssue.ClearCurrentIssue();
                }
            }
        }

        /// <summary>
        /// A blank id returns false with a null issue, without a lookup.
        /// </summary>
        private bool TryGetClashIssue(string issueId, out ClashIssue clashIssue)
        {
            if (!string.IsNullOrWhiteSpace(issueId))
            {
                return _clashIssues.TryGetValue(issueId, out clashIssue);
            }
            else
            {
                clashIssue = null;
                return false;
            }
        }

        /// <summary>
        /// Guid.Empty is rejected before any lookup. A result id whose issue id no longer maps to
        /// an issue also returns false.
        /// </summary>
        public bool TryGetClashIssue(Guid clashResultId, out ClashIssue clashIssue)
        {
            if (clashResultId != Guid.Empty && _issueIds.TryGetValue(clashResultId, out string issueId))
            {
                return _clashIssues.TryGetValue(issueId, out clashIssue);
            }
            else
            {
                clashIssue = null;
                return false;
            }
        }

        #endregion Methods
    }

    #endregion ClashIssueManager
}

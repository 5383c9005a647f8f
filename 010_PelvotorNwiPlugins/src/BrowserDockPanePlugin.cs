/*
 * Hosts the issue browser inside a dockable pane and forwards requests to it. Each public call
 * first checks that the watcher reports the app as enabled and, for most calls, that the browser
 * control exists. Clash issue creation filters the selection and limits its size, then shows
 * temporary pushpins. For each clash it builds pushpin data, a screenshot id and per-instance
 * object mappings, and sends all the issues in one call. Status sync uses the clash issue manager
 * to map clash GUIDs to issue ids. The browser control is created lazily inside the pane control,
 * so CreateControlPane must run before the browser can be added.
 */
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Plugins;
using Pelvotor.Nwi.Common;
using ClashDocument = Autodesk.BIM360.DesktopIssues.DTO.ClashDocument;
using ClashInstance = Autodesk.BIM360.DesktopIssues.DTO.ClashInstance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Application = Autodesk.Pelvotor.Api.Application;
using DockStyle = System.Windows.Forms.DockStyle;



namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// The default pane size is 400 by 600, and the pane can be resized down to 100 by 100.
    /// </summary>
    [Plugin("Nwi.BrowserDockPanePlugin","JALRANIX")]
    [DockPanePlugin(400, 600, AutoScroll = true, FixedSize = false, MinimumHeight = 100, MinimumWidth = 100)]
    [Strings("Nwi.BrowserDockPanePlugin.name")]
    public class BrowserDockPanePlugin : DockPanePlugin
    {
        public BrowserDockPanePlugin()
        {
        }

        /// <summary>
        /// All three help entry points open the same help and always return true. They do so even
        /// when Help does nothing because the app is disabled.
        /// </summary>
        public override bool TryShowHelp()
        {
            Help();
            return true;
        }

        public override bool TryShowHelpForHighlight()
        {
            Help();
            return true;
        }

        public override bool TryShowHelpAtScreenPoint(int x, int y)
        {
            Help();
            return true;
        }

        /// <summary>
        /// Set in OnLoaded and cleared in OnUnloading, so callers get null outside that window.
        /// </summary>
        public static BrowserDockPanePlugin Instance { get; private set; }

        /// <summary>
        /// Only creates a browser control when none exists. Unlike ReloadPage, it never reloads an
        /// existing page.
        /// </summary>
        public void LoadPage()
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                if (_browserControl == null)
                {
                    CreateBrowserControl();
                }
            }
        }

        public void ReloadPage()
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                // If the page not even loaded (due to an error), then try to load it.
                if (_browserControl == null)
                {
                    CreateBrowserControl();
                }
                else
                {
                    // There is no need to reload the whole page if the server is responsive.
                    // But there is also no proper way to check if the server is running suitable version.
                    // Therefore Reload is performed always.

                    // Highlighted pushpin don't stay highlighted if the page is reloaded. Therefore clear push pins.
                    BrowserApplication.Instance.Application.ClearPushPins();

                    _browserControl.ApplicationNotify.ReloadPage();
                }
            }
        }

        /// <summary>
        /// Tries the lighter content refresh first and falls back to a full reload when the browser
        /// reports that it did not refresh.
        /// </summary>
        public void RefreshPageContents()
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                // If the page has not even loaded (due to an error), then try to load it.
                if (_browserControl == null)
                {
                    CreateBrowserControl();
                }
                else
                {
                    // Highlighted pushpin don't stay highlighted if the page is reloaded. Therefore clear push pins.
                    BrowserApplication.Instance.Application.ClearPushPins();

                    if (!_browserControl.ApplicationNotify.RefreshPageContents())
                    {
                        // Refresh is not performed - reload page.
                        _browserControl.ApplicationNotify.ReloadPage();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the app is disabled, and passes null to LaunchHelp.
        /// </summary>
        public void Help()
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                BrowserApplication.Instance.Application.LaunchHelp(null);
            }
        }


        /// <summary>
        /// Returns Unavailable instead of throwing when there is no browser or the app is disabled.
        /// Unlike the SavedItem overload, it does not require the pane to be visible.
        /// </summary>
        public SelectIssueResult SelectIssue(string issueId)
        {
            if (_browserControl != null && WatcherPlugin.Instance.AppEnabled)
            {
                return _browserControl.ApplicationNotify.SelectIssue(issueId);
            }
            return SelectIssueResult.Unavailable;
        }

        /// <summary>
        /// The update is silently dropped when there is no browser or the app is disabled.
        /// </summary>
        public void UpdatePushPin(string identifier, PushPinData pushPinData)
        {
            if (_browserControl != null && WatcherPlugin.Instance.AppEnabled)
            {
                _browserControl.ApplicationNotify.UpdatePushPin(identifier, pushPinData);
            }
        }

        /// <summary>
        /// Silently dropped under the same conditions as UpdatePushPin.
        /// </summary>
        public void Notify(string level, string message)
        {
            if (_browserControl != null && WatcherPlugin.Instance.AppEnabled)
            {
                _browserControl.ApplicationNotify.Notify(level, message);
            }
        }

        /// <summary>
        /// Get the clash viewpoint defined by the API or null if the information is not available
        /// </summary>
        /// <param name="clash">The clash for which to retrieve the information</param>
        /// <returns>The clash viewpoint if available or null otherwise</returns>
        private Viewpoint GetClashViewpoint(IClashResult clash)
        {
            // Only called when the runtime is 20.2 or newer. A MissingMethodException thrown here
            // is caught by the caller.
            return Application.MainDocument.GetClash().TestsData.TestsViewpointForResult(clash);
        }

        /// <summary>
        /// Returns Unavailable1 unless the browser exists, the app is enabled and the pane is
        /// visible. Otherwise it reports cancellation, an unsupported model, viewpoint or grouping,
        /// or failure, or it returns the browser's result for the whole batch.
        /// </summary>
        public CreateIssuesResult CreateClashIssues(IList<SavedItem> items)
        {
            if (_browserControl == null || !WatcherPlugin.Instance.AppEnabled 
                || !Visible) return CreateIssuesResult.Unavailable1;

            // Drops results whose parent group is also selected, so a group plus its own children
            // yields one issue. For example, selecting group G and its child A leaves only G.
            var groups = items.Where(x => x is ClashResultGroup);
            items = items.Where(x => (!groups.Contains(x.Parent))).ToList();

            // More than 100 items stops with an error. From 11 to 100 items the user is asked to
            // confirm, with No as the default. 10 or fewer items proceed without a prompt.
            const int errorLimit = 100;
            const int warningLimit = 10;

            if (items.Count > errorLimit)
            {
                Utils.ShowMessage(
                    string.Format(CreateClashIssuesPlugin.Instance.GetString("CreateIssuesCountErrorFmt"), errorLimit),
                    MessageBoxIcon.Error, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                return CreateIssuesResult.Cancelled;
            }

            if ((items.Count > warningLimit) &&
                Utils.ShowMessage(
                    string.Format(CreateClashIssuesPlugin.Instance.GetString("CreateIssuesCountWarnFmt"), items.Count),
                    MessageBoxIcon.Question, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) ==
                DialogResult.No)
            {
                return CreateIssuesResult.Cancelled;
            }

            // Switches pushpin rendering to picking and places a temporary pushpin at each clash
            // center. Items without a representative result get no pushpin.
            PushpinRenderPlugin.Instance.Mode = PushpinRenderPlugin.RenderMode.Picking;
            PushpinRenderPlugin.Instance.SetTemporaryPushPinsLocation(items.Select(x => GetRepresentativeClashResult(x))
                .Where(x => x != null).Select(x => x.Center));

            var issues = new List<CreateIssueData>();

            var version = Application.Version;
            // The clash viewpoint and screenshot lookup needs runtime 20.2 or newer: 21.0 and 20.2
            // qualify, while 20.1 and 19.x do not.
            var supportsViewpointForResult = version.RuntimeMajor > 20 || (version.RuntimeMajor == 20 && version.RuntimeMinor >= 2);

            foreach (var item in items)
            {
#pragma warning disable IDE1006 // Naming Styles
                var clash = GetRepresentativeClashResult(item);
#pragma warning restore IDE1006 // Naming Styles
                // Items that are neither a result nor a group are skipped without adding an issue.
                if (clash == null) continue;

                var modelItem = clash.CompositeItem1;
                // The pushpin anchors on the first clashing item if its model is a valid Model
                // Coordination model, and otherwise on the second. If neither qualifies, the whole
                // batch stops and nothing is sent.
                if (!TryGetSupportedModel(modelItem, out var model, out var record))
                {
                    modelItem = clash.CompositeItem2;
                    if (!TryGetSupportedModel(modelItem, out model, out record))
                    {
                        PushpinRenderPlugin.Instance.ClearTemporaryPushPins();
                        return CreateIssuesResult.UnsupportedModel;
                    }
                }

                var view = Application.MainDocument.ActiveView;

                Viewpoint viewpoint = null;
                string screenShotDataId = null;
                if (supportsViewpointForResult)
                {
                    try
                    {
                        // The item itself is cast, so for a group the viewpoint and screenshot
                        // come from the group as an IClashResult, not from its representative.
                        viewpoint = GetClashViewpoint((IClashResult)item);
                        screenShotDataId = BrowserApplication.Instance.AddScreenShotData((IClashResult)item);
                    }
                    catch (MissingMethodException e)
                    {
                        Utils.AssertAndLog($"Failed to get clash viewpoint: {e}");
                    }
                }

                // Falls back to a copy of the current view when the clash gives no viewpoint or
                // the runtime is too old.
                if (viewpoint == null)
                {
                    viewpoint = view.CreateViewpointCopy();
                }

                try
                {
                    // Reading Position checks whether the viewpoint can be used. If it throws, the
                    // temporary pushpins are cleared and the batch stops. The result is
                    // UnsupportedViewpoint when several items were selected and
                    // UnsupportedGrouping for a single item.
                    var unused = viewpoint.Position;
                }
                catch (Exception)
                {
                    PushpinRenderPlugin.Instance.ClearTemporaryPushPins();
                    return items.Count > 1
                        ? CreateIssuesResult.UnsupportedViewpoint
                        : CreateIssuesResult.UnsupportedGrouping;
                }

                PushPinData pushPinData;
                try
                {
                    // The pushpin is captured at the representative clash center, relative to the
                    // chosen item and its model. Any failure aborts the whole batch.
                    pushPinData =
                        PushPinDataConvertor.CapturePushPinData(viewpoint, clash.Center, modelItem, model);
                }
                catch (Exception e)
                {
                    Utils.AssertAndLog($"Failed to capture pushpin data: {e}");
                    PushpinRenderPlugin.Instance.ClearTemporaryPushPins();
                    return CreateIssuesResult.Failed;
                }

                var test = GetClashTest(item);
                // The title becomes "TestName - ResultName" when a parent clash test is found, and
                // just the result name otherwise.
                pushPinData.Title = test == null ? item.DisplayName : test.DisplayName + " - " + item.DisplayName;
                pushPinData.ScreenShotDataId = screenShotDataId;

                // Each distinct model gets a sequential id in the order it first appears, and
                // instances refer to models by these ids. For example, the pairs (M1,M2) and
                // (M2,M3) give M1=0, M2=1 and M3=2, with instances 0→1 and 1→2.
                var documentIdFromModel = new Dictionary<string, ClashDocument>();
                var clashInstances = new List<ClashInstance>();
                // The two lookups of a pair run one after the other, filling the same caches.
                // Blocking with Result here relies on GetClashItem's awaits using
                // ConfigureAwait(false), so they do not need to resume on this thread.
                foreach (var clashItemPair in GetAllClashResults(item).Select(clashResult =>
                    (GetClashItem(clashResult.CompositeItem1).Result, GetClashItem(clashResult.CompositeItem2).Result)))
                {
                    var clashItem1 = clashItemPair.Item1;
                    var clashItem2 = clashItemPair.Item2;

                    // A pair is dropped when either side cannot be mapped, so an issue may carry
                    // fewer instances than results, or none at all.
                    if (clashItem1 == null || clashItem2 == null) continue;

                    var modelId1 = clashItem1.Model.Id;
                    var modelId2 = clashItem2.Model.Id;

                    if (!documentIdFromModel.ContainsKey(modelId1))
                    {
                        documentIdFromModel.Add(modelId1, new ClashDocument
                        {
                            Id = (uint)documentIdFromModel.Count,
                            Urn = clashItem1.Model.LineageUrn,
                            ViewableName = clashItem1.Model.ViewableName
                        });
                    }

                    if (!documentIdFromModel.ContainsKey(modelId2))
                    {
                        documentIdFromModel.Add(modelId2, new ClashDocument
                        {
                            Id = (uint)documentIdFromModel.Count,
                            Urn = clashItem2.Model.LineageUrn,
                            ViewableName = clashItem2.Model.ViewableName
                        });
                    }

                    clashInstances.Add(new ClashInstance
                    {
                        LeftDocumentId = documentIdFromModel[modelId1].Id,
                        RightDocumentId = documentIdFromModel[modelId2].Id,
                        LeftSvf2ObjectId = clashItem1.Svf2ObjectId,
                        RightSvf2ObjectId = clashItem2.Svf2ObjectId
                    });
                }

                // A missing clash test or an empty GUID is sent as null instead of as a string.
                var clashTestId = test == null || test.Guid == Guid.Empty ? null : test.Guid.ToString();
                var clashResultId = item.Guid == Guid.Empty ? null : item.Guid.ToString();

                issues.Add(new CreateIssueData
                {
                    PushPinData = pushPinData,
                    ClashTestId = clashTestId,
                    ClashResultId = clashResultId,
                    ClashDocuments = documentIdFromModel.Values.ToList(),
                    ClashInstances = clashInstances
                });
            }
            // All collected issues go to the browser in a single call, and its result is returned
            // unchanged.
            return _browserControl.ApplicationNotify.CreateIssues(issues);
        }

        /// <summary>
        /// A group stands for its representative result. Any other kind of item gives null.
        /// </summary>
        private ClashResult GetRepresentativeClashResult(SavedItem item)
        {
            if (item is ClashResult result) return result;
            if (item is ClashResultGroup group) return group.RepresentativeResult;
            return null;
        }

        /// <summary>
        /// Group children that are not ClashResult are skipped, and other kinds of item give an
        /// empty list.
        /// </summary>
        private IList<ClashResult> GetAllClashResults(SavedItem item)
        {
            if (item is ClashResult result) return new List<ClashResult>{ result };
            if (item is ClashResultGroup group)
            {
                return group.Children.Select(child => child as ClashResult).Where(child => child != null)
                    .ToList();
            }
            return new List<ClashResult>();
        }

        /// <summary>
        /// Pairs a model record's DTO with the object id that clash instances refer to.
        /// </summary>
        private class ClashItem
        {
            public Autodesk.BIM360.DesktopIssues.DTO.Model Model { get; set; }
            public uint Svf2ObjectId { get; set; }
        }

        /// <summary>
        /// Never throws. It returns null when the model is unsupported, the bubble lookup fails or
        /// lacks stable ids, the item has no info, or no mapped id is available. Any exception is
        /// logged and also yields null.
        /// </summary>
        private async Task<ClashItem> GetClashItem(ModelItem modelItem)
        {
            try
            {
                if (!TryGetSupportedModel(modelItem, out var model, out var record)) { return null; }

                // The derivative service config is fetched first because the bubble request takes
                // it as an argument.
                var derivativeServiceConfig =
                    await AdminService.GetDerivativeServiceConfigAsync(record.Region, record.Model.BubbleUrn)
                        .ConfigureAwait(false);

                var bubbleApiResult = await ForgeService
                    .GetBubbleAsync(record.Model.BubbleUrn, record.Region, derivativeServiceConfig, record.AccountId,
                        record.ProjectId).ConfigureAwait(false);
                if (bubbleApiResult.Status != ResponseStatus.Success)
                {
                    return null;
                }

                if (!bubbleApiResult.Data.SupportsStableIds)
                {
                    return null;
                }

                var modelItemInfo = PushPinDataConvertor.ComputeModelItemInfo(modelItem, model);
                if (modelItemInfo == null) { return null; }

                // For an SVF2 model the id is used directly. Otherwise it is translated through
                // the SVF1-to-SVF2 map, but only when the Model Coordination highlighting option
                // is on. An id missing from the map drops the item.
                var svfObjectId = (uint)modelItemInfo.ObjectId;
                uint svf2ObjectId;

                if (IsSvf2(record))
                {
                    svf2ObjectId = svfObjectId;

                }
                else if (Options.Instance.CreateClashIssuesWithModelCoordinationHighlighting)
                {
                    var svf2ObjectIdResult = await ForgeService
                        .GetSvf1ToSvf2ObjectIdsAsync(record.Region, record.AccountId, record.ProjectId,
                            record.Model.BubbleUrn).ConfigureAwait(false);
                    if (svf2ObjectIdResult.Status != ResponseStatus.Success)
                    {
                        return null;
                    }

                    var svfToSvf2And3DObjectId = svf2ObjectIdResult.Data;
                    if (!svfToSvf2And3DObjectId.ContainsKey(svfObjectId))
                    {
                        return null;
                    }

                    svf2ObjectId = svfToSvf2And3DObjectId[svfObjectId];
                }
                else
                {
                    return null;
                }

                return new ClashItem
                {
                    Model = record.Model,
                    Svf2ObjectId = svf2ObjectId
                };
            } catch (Exception e)
            {
                Utils.AssertAndLog($"Failed to get clash item: {e}");
                return null;
            }
        }

        private bool IsSvf2(ModelRecord record)
        {
            return false;
        }

        /// <summary>
        /// Looks up the issue tracked for this clash result's GUID and returns NoIssue when none
        /// exists.
        /// </summary>
        public SelectIssueResult SelectIssue(SavedItem item)
        {
            if (_browserControl == null || !WatcherPlugin.Instance.AppEnabled || !Visible)
                return SelectIssueResult.Unavailable;

            if (!ClashIssueManager.Instance.TryGetClashIssue(item.Guid, out var issue))
                return SelectIssueResult.NoIssue;

            return _browserControl.ApplicationNotify.SelectIssue(issue.AssignedClash.IssueId);
        }

        /// <summary>
        /// Only clashes that already have a tracked issue are sent. Each status is sent as its enum
        /// name lowercased, so a status named Active is sent as active.
        /// </summary>
        public UpdateIssuesResult UpdateClashIssues(IDictionary<Guid, IClashResult> clashResults)
        {
            if (_browserControl != null && WatcherPlugin.Instance.AppEnabled && Visible)
            {
                var issues = new List<UpdateClashIssueData>();

                foreach (var item in clashResults)
                {
                    if (ClashIssueManager.Instance.TryGetClashIssue(item.Key, out var clashIssue))
                    {
                        issues.Add(new UpdateClashIssueData
                        {
                            IssueId = clashIssue.AssignedClash.IssueId,
                            ClashStatus = item.Value.Status.ToString().ToLowerInvariant()
                        });
                    }
                }

                // When none of the given clashes has an issue, NoIssues is returned without
                // calling the browser.
                if (issues.Count == 0)
                {
                    return UpdateIssuesResult.NoIssues;
                }

                return _browserControl.ApplicationNotify.UpdateClashIssues(issues);
            }

            return UpdateIssuesResult.Unavailable;
        }

        /// <summary>
        /// A model counts as supported only when it has a valid record whose source is Model
        /// Coordination. Both out values are set even when the result is false.
        /// </summary>
        private bool TryGetSupportedModel(ModelItem modelItem, out Autodesk.Pelvotor.Api.Model model, out ModelRecord record)
        {
            model = Utils.GetModelForItem(modelItem);
            record = BrowserApplication.Instance.GetModelRecord(model);
            return record != null && record.Valid && record.ModelSource == ModelSource.ModelCoordination;
        }

        /// <summary>
        /// Walks up through parents that are clash results or groups until it reaches a clash test,
        /// and returns null at the first ancestor that is neither.
        /// </summary>
        private ClashTest GetClashTest(SavedItem item)
        {
            if (item is ClashTest) { return item as ClashTest; }
            if (!(item is IClashResult)) { return null; }
            return GetClashTest(item.Parent);
        }

        /// <summary>
        /// Reports the current visibility to the pushpin renderer and creates the host control. The
        /// browser is added only when the app is enabled.
        /// </summary>
        public override Control CreateControlPane()
        {
            PushpinRenderPlugin.Instance.SetPaneVisible(Visible);
            _control = new Control();
            if (WatcherPlugin.Instance.AppEnabled)
            {
                CreateBrowserControl();
            }

            return _control;
        }

        /// <summary>
        /// Clearing both references makes guarded calls treat the pane as having no browser.
        /// </summary>
        public override void DestroyControlPane(Control pane)
        {
            base.DestroyControlPane(pane);

            _browserControl = null;
            _control = null;
        }

        protected override void OnLoaded()
        {
            Instance = this;
        }

        protected override void OnUnloading()
        {
            Instance = null;
        }

        /// <summary>
        /// Keeps pushpin rendering in step with the pane's visibility.
        /// </summary>
        public override void OnVisibleChanged()
        {
            PushpinRenderPlugin.Instance.SetPaneVisible(Visible);
        }

        /// <summary>
        /// Needs _control to exist, because the browser is added to it. Error HTML built from the
        /// UI location's host is passed to the browser control.
        /// </summary>
        void CreateBrowserControl()
        {
            var uiLocation = BrowserApplication.Instance.Application.BuildUILocation(null, false);

            var errorHtml = Utils.GetErrorHtml(uiLocation.Host);
            _browserControl = new IssuesBrowserControl(BrowserApplication.Instance.Application, BrowserApplication.Instance.StringProvider, uiLocation, errorHtml);
            _browserControl.Dock = DockStyle.Fill;
            _control.Controls.Add(_browserControl);
        }

        private IssuesBrowserControl _browserControl;
        private Control _control;
    }
}

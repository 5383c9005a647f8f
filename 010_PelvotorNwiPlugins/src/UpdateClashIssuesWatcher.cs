/*
 * Queues clash results whose status changed and later sends them, in batches, to the browser
 * pane's clash issue update. Start hooks the main document's clash test data change event and the
 * application idle event, and Stop removes both. The change handler records the affected results
 * in a dictionary keyed by Guid. The idle handler empties that dictionary and passes a copy on,
 * and failures, including exceptions, end in a single message box.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    class UpdateClashIssuesWatcher
    {
        /// <summary>
        /// Lazily creates one shared watcher on first access.
        /// </summary>
        public static UpdateClashIssuesWatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UpdateClashIssuesWatcher();
                }
                return _instance;
            }
        }

        public void Start()
        {
            // The handlers are attached only when the main document has clash data.
            var clash = Autodesk.Pelvotor.Api.Application.MainDocument.GetClash();
            if (clash != null)
            {
                clash.TestsData.Changed += OnClashTestsDataChanged;
                Autodesk.Pelvotor.Api.Application.Idle += OnApplicationIdle;
            }
        }

        public void Stop()
        {
            var clash = Autodesk.Pelvotor.Api.Application.MainDocument.GetClash();
            if (clash != null)
            {
                clash.TestsData.Changed -= OnClashTestsDataChanged;
                Autodesk.Pelvotor.Api.Application.Idle -= OnApplicationIdle;
            }
        }

        public bool Disabled { get; set; }

        public void OnClashTestsDataChanged(object sender, SavedItemChangedEventArgs e)
        {
            // Changes raised while disabled, while syncing is off, or while the pane is hidden are
            // dropped rather than deferred.
            if (this.Disabled || !Options.Instance.StatusSyncingEnabled)
            {
                return;
            }

            var dockPanePlugin = BrowserDockPanePlugin.Instance;
            if (dockPanePlugin == null || !dockPanePlugin.Visible)
            {
                return;
            }

            // A change to a whole test is compared child by child.
            if (e.OldItem is ClashTest && e.NewItem is ClashTest)
            {
                var clashTestOld = e.OldItem as ClashTest;
                var clashTestNew = e.NewItem as ClashTest;

                var oldChildren = ClashIssueManager.Instance.GetAllChildren(clashTestOld);
                var newChildren = ClashIssueManager.Instance.GetAllChildren(clashTestNew);

                foreach (var oldItem in oldChildren)
                {
                    // Children are matched by Guid. An old child with no new counterpart gives
                    // null here and fails the type check below, so it is skipped.
                    var newItem = newChildren.FirstOrDefault(x => x.Guid == oldItem.Guid);
                    if (oldItem is IClashResult && newItem is IClashResult)
                    {
                        var oldResult = oldItem as IClashResult;
                        var newResult = newItem as IClashResult;
                        // Guid keys mean repeated edits to one result before the next idle
                        // overwrite each other, so only the latest state is sent.
                        if (oldResult.Status != newResult.Status)
                        {
                            // Status was changed
                            _clashResults[newItem.Guid] = newResult;
                        }
                    }
                }
            }
            else if (e.OldItem is ClashResult && e.NewItem is ClashResult)
            {
                var editedParts = e.EditedParts;
                // Edits to other parts of a single result are ignored.
                if (editedParts.HasFlag(ClashResultParts.Status))
                {
                    var clashResult = e.NewItem as ClashResult;

                    // Status was changed
                    _clashResults[clashResult.Guid] = clashResult;

                    // The enclosing group is queued as well. A status change on a result inside a
                    // group therefore adds two entries: the result and its group.
                    if (e.OldParent is ClashResultGroup && e.NewParent is ClashResultGroup)
                    {
                        var clashResultGroup = e.NewParent as ClashResultGroup;

                        _clashResults[clashResultGroup.Guid] = clashResultGroup;
                    }
                }
            }
        }

        public void OnApplicationIdle(object sender, EventArgs e)
        {
            // The handler runs on every idle event, so an empty queue must return quickly.
            if (_clashResults.Count > 0)
            {
                // Update list as soon as possible incase things change while the issues are being updated
                var results = new Dictionary<Guid, IClashResult>(_clashResults);
                // Changes raised during the update land in the cleared dictionary and are sent on
                // a later idle.
                _clashResults.Clear();

                UpdateIssues(results);
            }
        }

        private void UpdateIssues(IDictionary<Guid, IClashResult> clashResults)
        {
            // Starts as Failed so that an exception leaves this value and still reaches
            // HandleResult.
            UpdateIssuesResult result = UpdateIssuesResult.Failed;
            try
            {
                var dockPanePlugin = BrowserDockPanePlugin.Instance;
                if (dockPanePlugin == null || !dockPanePlugin.Visible)
                {
                    result = UpdateIssuesResult.Unavailable;
                }
                else
                {
                    result = dockPanePlugin.UpdateClashIssues(clashResults);
                }
            }
            catch (Exception exn)
            {
                Utils.AssertAndLog(string.Format("Failed to update clash issues: {0}", exn));
            }

            // The count is the number of queued entries, which includes groups, not a count of
            // issues reported as failed.
            HandleResult(result, clashResults.Count);
        }

        private void HandleResult(UpdateIssuesResult result, int failedIssuesCount)
        {
            string message = null;
            MessageBoxIcon icon = MessageBoxIcon.None;

            switch (result)
            {
                case UpdateIssuesResult.Failed:
                    // One entry uses the singular text. Three entries format the plural string
                    // with 3.
                    message = failedIssuesCount == 1 ?
                    BrowserApplication.Instance.StringProvider.GetString("UpdateIssueFailed") :
                    string.Format(BrowserApplication.Instance.StringProvider.GetString("UpdateIssuesFailedFmt"), failedIssuesCount);
                    icon = MessageBoxIcon.Hand;
                    break;
                // We don't need to show a messages for these
                case UpdateIssuesResult.Unavailable:
                case UpdateIssuesResult.NoIssues:
                case UpdateIssuesResult.Success:
                    break;
            }

            if (message != null)
            {
                Utils.ShowMessage(message, icon, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
        }

        public UpdateClashIssuesWatcher() { }

        private static UpdateClashIssuesWatcher _instance;
        /// <summary>
        /// Shared between the change handler, which fills it, and the idle handler, which copies
        /// and empties it.
        /// </summary>
        private IDictionary<Guid, IClashResult> _clashResults = new Dictionary<Guid, IClashResult>();
    }
}

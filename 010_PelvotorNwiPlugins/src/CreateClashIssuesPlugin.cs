/*
 * Turns selected clash results into issues in the issues panel. Items collected by ExecuteAction
 * between BeginExecute and EndExecute are passed in one batch to
 * BrowserDockPanePlugin.Instance.CreateClashIssues. This happens either at once or, when the panel
 * doesn't exist yet, once it reports Ready through IssuesPanelStatusChanged. The batch is cleared
 * after every attempt, whatever the outcome, and the result is shown to the user as a message box.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.CreateClashIssuesPlugin", "ADSK")]
    [Strings("Nwi.CreateClashIssuesPlugin.name")]
    internal class CreateClashIssuesPlugin : ClashResultActionPlugin
    {
        public CreateClashIssuesPlugin()
        {
            // This handler covers the case where EndExecute opened the panel before it existed.
            // Items gathered in that run stay pending until the panel reports Ready.
            BrowserApplication.Instance.IssuesPanelStatusChanged += IssuesPanelStatusChangedEventHandler;
            // Instance returns the most recently constructed plugin, and each constructor adds its
            // own handler to the application-wide event.
            _instance = this;
            _items = new List<SavedItem>();
        }

        ~CreateClashIssuesPlugin()
        {
            BrowserApplication.Instance.IssuesPanelStatusChanged -= IssuesPanelStatusChangedEventHandler;
        }

        public static CreateClashIssuesPlugin Instance
        {
            get { return _instance; }
        }

        // === ClashResultActionPlugin ===

        public override void BeginExecute()
        {
            // Also drops items left from an earlier run that is still waiting for the panel to
            // become Ready.
            _items.Clear();
        }

        public override bool ExecuteAction(SavedItem item)
        {
            _items.Add(item);
            // Returns true for every item; it is only stored here, and nothing is created until
            // EndExecute.
            return true;
        }

        public override void EndExecute()
        {
            var browser = BrowserDockPanePlugin.Instance;
            if (browser is null)
            {
                // No panel yet, so show it
                BrowserCommandHandlerPlugin.ShowIssues(true);
                // No issues are created now. The collected items stay in _items and are processed
                // by IssuesPanelStatusChangedEventHandler once the panel reports Ready.
                return;
            }
            // Show it if hidden
            if (!browser.Visible)
                browser.Visible = true;

            // Making the pane visible does not wait for it to become Ready; CreateIssues checks
            // the status itself.
            CreateIssues();
        }

        /// <summary>
        /// Runs on every status change. With an empty list it does nothing, so status changes after
        /// a batch has been handled have no effect.
        /// </summary>
        private void IssuesPanelStatusChangedEventHandler(object sender, EventArgs e)
        {
            // Process pending items when the panel becomes ready; other statuses keep them pending
            if (_items.Count > 0 && BrowserApplication.Instance.IssuesPanelStatus == IssuesPanelStatus.Ready)
                CreateIssues();
        }

        private void CreateIssues()
        {
            // Starts as Failed, so an exception thrown by CreateClashIssues also ends with the
            // Failed message.
            var result = CreateIssuesResult.Failed;
            try
            {
                // EndExecute can run while the panel is not Ready. A status that isn't Ready
                // reports Failed.
                if (BrowserApplication.Instance.IssuesPanelStatus == IssuesPanelStatus.Ready)
                {
                    result = BrowserDockPanePlugin.Instance.CreateClashIssues(_items);
                }
                else
                {
                    Utils.AssertAndLog("Cannot create clash issues. Issues panel is not ready.");
                }
            }
            catch (Exception ex)
            {
                Utils.AssertAndLog($"Failed to create clash issues: {ex}");
            }
            finally
            {
                // Because clearing happens in finally, a failed batch is not retried on the next
                // Ready event, and the action has to be run again.
                _items.Clear();
            }

            HandleResult(result);
        }

        /// <summary>
        /// Maps the result to a localized string and an icon. Any value not listed leaves message
        /// null, so no box is shown.
        /// </summary>
        private void HandleResult(CreateIssuesResult result)
        {
            string message = null;
            MessageBoxIcon icon = MessageBoxIcon.None;

            switch (result)
            {
                case CreateIssuesResult.Unavailable0:
                case CreateIssuesResult.Unavailable1:
                case CreateIssuesResult.Unavailable2:
                    // The three Unavailable cases share one text, and the enum's integer value is
                    // appended to tell them apart.
                    message = GetString("CreateIssuesUnavailable") + " (code " + ((int)result) + ")";
                    icon = MessageBoxIcon.Information;
                    break;
                case CreateIssuesResult.UnsupportedModel:
                    message = GetString("CreateIssuesUnsupportedModel");
                    icon = MessageBoxIcon.Error;
                    break;
                case CreateIssuesResult.UnsupportedViewpoint:
                case CreateIssuesResult.UnsupportedGrouping:
                    // The resource key is built from the enum name, giving
                    // CreateIssuesUnsupportedViewpoint or CreateIssuesUnsupportedGrouping.
                    message = GetString("CreateIssues" + result);
                    icon = MessageBoxIcon.Error;
                    break;
                case CreateIssuesResult.Failed:
                    message = GetString("CreateIssuesFailed");
                    icon = MessageBoxIcon.Error;
                    break;
                case CreateIssuesResult.NoCameraSingle:
                    message = GetString("CreateIssuesNoCameraSingle");
                    icon = MessageBoxIcon.Error;
                    break;
                case CreateIssuesResult.NoCameraPlural:
                    message = GetString("CreateIssuesNoCameraPlural");
                    icon = MessageBoxIcon.Error;
                    break;
            }

            if (message != null)
            {
                Utils.ShowMessage(
                    message,
                    icon,
                    MessageBoxButtons.OK,
                    MessageBoxDefaultButton.Button1);
            }
        }

        // === End of ClashResultActionPlugin ===

        // === Members ===

        private static CreateClashIssuesPlugin _instance;

        private IList<SavedItem> _items;
    }
}

/*
 * Adds a clash result action that opens the issues panel and selects the issue tied to the chosen
 * clash item. The host calls BeginExecute, ExecuteAction for the single item, then EndExecute, and
 * the item waits in _item between these calls and the panel status handler. Selection runs at once
 * when the dock pane exists, or on the Ready event after ShowIssues creates it. Each attempt
 * clears the item and reports any non-success result in a message box.
 */
using System;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Plugins;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.SelectClashIssuePlugin", "ADSK")]
    [Strings("Nwi.SelectClashIssuePlugin.name")]
    internal class SelectClashIssuePlugin : ClashResultActionPlugin
    {
        public SelectClashIssuePlugin()
        {
            // Subscribes so that a clash item stored while the issues panel was still loading gets
            // selected once the panel reports Ready.
            BrowserApplication.Instance.IssuesPanelStatusChanged += IssuesPanelStatusChangedEventHandler;

            // Static handle to the most recently constructed instance.
            _instance = this;
        }

        ~SelectClashIssuePlugin()
        {
            BrowserApplication.Instance.IssuesPanelStatusChanged -= IssuesPanelStatusChangedEventHandler;
        }

        public static SelectClashIssuePlugin Instance => _instance;

        public override bool SupportsMultipleItems() => false;

        /// <summary>
        /// Clears any item left pending from an earlier run.
        /// </summary>
        public override void BeginExecute() => _item = null;

        public override bool ExecuteAction(SavedItem item)
        {
            _item = item;

            return true;
        }

        public override void EndExecute()
        {
            // When the dock pane does not exist yet, ShowIssues creates it and selection is
            // deferred until the panel reports Ready; otherwise it is selected right away.
            BrowserDockPanePlugin browserDockPanePlugin = BrowserDockPanePlugin.Instance;

            if (browserDockPanePlugin == null)
            {
                BrowserCommandHandlerPlugin.ShowIssues(true);
            }
            else
            {
                if (!browserDockPanePlugin.Visible)
                {
                    browserDockPanePlugin.Visible = true;
                }

                // If the pane exists but the panel is not Ready, SelectIssue fails right away and
                // clears the item instead of waiting for the event.
                SelectIssue();
            }
        }

        private void IssuesPanelStatusChangedEventHandler(object sender, EventArgs e)
        {
            // Other statuses keep the item pending.
            if (BrowserApplication.Instance.IssuesPanelStatus == IssuesPanelStatus.Ready)
                SelectIssue();
        }

        private void SelectIssue()
        {
            // A null item means nothing is pending, so Ready events outside an action do nothing.
            if (_item != null)
            {
                // Starts as Failed so an exception or an unready panel both lead to the failure
                // message.
                SelectIssueResult result = SelectIssueResult.Failed;

                try
                {
                    if (BrowserApplication.Instance.IssuesPanelStatus == IssuesPanelStatus.Ready)
                    {
                        result = BrowserDockPanePlugin.Instance.SelectIssue(_item);
                    }
                    else
                    {
                        Utils.AssertAndLog($"Cannot select clash issue. Issues panel is not ready.");
                    }
                }
                catch (Exception exception)
                {
                    Utils.AssertAndLog($"Failed to select clash issue:\n{exception.Message}");
                }
                finally
                {
                    // Clearing in finally means each stored item is tried only once, even when
                    // selection throws.
                    _item = null;
                }

                HandleResult(result);
            }
        }

        /// <summary>
        /// Success shows nothing; Unavailable and NoIssue show an information icon and Failed an
        /// error icon.
        /// </summary>
        private void HandleResult(SelectIssueResult result)
        {
            string messageText = null;
            MessageBoxIcon messageIcon = MessageBoxIcon.None;

            switch (result)
            {
                case SelectIssueResult.Unavailable:
                    messageText = GetString("SelectIssueUnavailable");
                    messageIcon = MessageBoxIcon.Asterisk;
                    break;
                case SelectIssueResult.NoIssue:
                    messageText = GetString("SelectIssueNoIssue");
                    messageIcon = MessageBoxIcon.Asterisk;
                    break;
                case SelectIssueResult.Failed:
                    messageText = GetString("SelectIssueFailed");
                    messageIcon = MessageBoxIcon.Hand;
                    break;
                case SelectIssueResult.Success:
                    break;
            }

            if (messageText != null)
            {
                Utils.ShowMessage(messageText, messageIcon, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
        }

        private static SelectClashIssuePlugin _instance;

        private SavedItem _item;
    }
}

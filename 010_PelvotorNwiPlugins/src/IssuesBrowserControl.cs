/*
 * Hosts a web issue tracker in a WebView2 browser inside a docked panel and relays calls both ways
 * between the page and the application. Commands from the application arrive through the
 * IApplicationNotify members, which check IsEnabled and then forward to the IssuesHostObject; when
 * the control is torn down they either do nothing or report Unavailable. Calls from the page
 * arrive at the IIssuesHostObjectCB members, because the host object is created with this control
 * as its callback and is handed to the browser control under the name "HostObject". Those members
 * pass the calls on to IApplication or to singleton managers, with JSON strings going in and out.
 * When the window handle is destroyed, all three references are set to null, and IsEnabled returns
 * false from then on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Pelvotor.Nwi.Common;
using DTO = Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// UserControl that wraps WebView2 browser hosting the BIM 360 Issues WebApp.
    /// Provides IApplicationNotify interface for host-to-browser communication.
    /// </summary>
    public class IssuesBrowserControl : UserControl, IApplicationNotify, IIssuesHostObjectCB
    {
        #region Fields

        /// <summary>
        /// Set to null when the handle is destroyed, so host-to-page commands check it through
        /// IsEnabled before use.
        /// </summary>
        private WebViewBrowserControl _browserControl;
        /// <summary>
        /// Built with this control as its callback target, so page requests come back into the
        /// IIssuesHostObjectCB members below.
        /// </summary>
        private IssuesHostObject _hostObject;
        /// <summary>
        /// Receives the sign-in, model, pushpin, screenshot and status requests that the page
        /// makes. It is cleared together with the other references when the handle is destroyed.
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Designer container; it is created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the IssuesBrowserControl class.
        /// </summary>
        public IssuesBrowserControl(IApplication application, ILocalisedStringProvider stringProvider, Uri target, string offlineHtml)
        {
            // Initialize the control
            InitializeComponent();

            // Store cross-references
            _application = application;
            // The host object must exist before the browser control is built, because it is passed
            // into that control's constructor.
            _hostObject = new IssuesHostObject(this);

            // Create and configure WebView2 browser control
            _browserControl = new WebViewBrowserControl(target, offlineHtml, "HostObject", _hostObject);
            // Fill docking makes the browser take up the whole panel and resize with it.
            _browserControl.Dock = DockStyle.Fill;
            Controls.Add(_browserControl);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Check that all necessary components are ready.
        /// </summary>
        private bool IsEnabled()
        {
            // Any torn-down piece makes every host-to-page command a no-op or an Unavailable
            // result. The null check on _browserControl comes before its IsDisposed check, so
            // short-circuiting keeps a null browser from being dereferenced. The inner browser can
            // be disposed while this control is still alive, so it is checked separately.
            if (IsDisposed ||
                Disposing ||
                _application is null ||
                _browserControl is null ||
                _hostObject is null ||
                _browserControl.IsDisposed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clear references when handle is destroyed.
        /// </summary>
        private void IssuesBrowserControl_HandleDestroyed(object sender, EventArgs e)
        {
            // Wired to HandleDestroyed in InitializeComponent. After this runs, IsEnabled always
            // returns false.
            _browserControl = null;
            _application = null;
            _hostObject = null;
        }

        #endregion

        #region IApplicationNotify Interface Implementation

        /// <summary>
        /// When the control is disabled the call does nothing. Otherwise the host object is reset
        /// first and then the page is reloaded.
        /// </summary>
        void IApplicationNotify.ReloadPage()
        {
            if (IsEnabled())
            {
                ((IIssuesHostObjectCommands)_hostObject).Reset();
                _browserControl.ReloadPage();
            }
        }

        /// <summary>
        /// Returning true means only that the request was passed to the host object; false means
        /// the control was already torn down.
        /// </summary>
        bool IApplicationNotify.RefreshPageContents()
        {
            if (!IsEnabled())
            {
                return false;
            }
            ((IIssuesHostObjectCommands)_hostObject).RefreshPageContents();
            return true;
        }

        /// <summary>
        /// Three outcomes are possible. Unavailable means the control is torn down, and Success or
        /// Failed comes from the host object's boolean answer.
        /// </summary>
        SelectIssueResult IApplicationNotify.SelectIssue(string issueId)
        {
            if (IsEnabled())
            {
                return ((IIssuesHostObjectCommands)_hostObject).SelectIssue(issueId) ? SelectIssueResult.Success : SelectIssueResult.Failed;
            }
            else
            {
                return SelectIssueResult.Unavailable;
            }
        }

        /// <summary>
        /// Both pushpin updates and notifications are dropped without any signal when the control
        /// is disabled.
        /// </summary>
        void IApplicationNotify.UpdatePushPin(string identifier, PushPinData pushPinData)
        {
            if (IsEnabled())
            {
                ((IIssuesHostObjectCommands)_hostObject).UpdatePushPin(identifier, pushPinData);
            }
        }

        void IApplicationNotify.Notify(string level, string message)
        {
            if (IsEnabled())
            {
                ((IIssuesHostObjectCommands)_hostObject).Notify(level, message);
            }
        }

        CreateIssuesResult IApplicationNotify.CreateIssues(IList<CreateIssueData> issuesData)
        {
            if (IsEnabled())
            {
                return ((IIssuesHostObjectCommands)_hostObject).CreateIssues(issuesData) ? CreateIssuesResult.Success : CreateIssuesResult.Failed;
            }
            else
            {
                // The disabled case maps to Unavailable2, while the other two results follow the
                // host object's boolean.
                return CreateIssuesResult.Unavailable2;
            }
        }

        /// <summary>
        /// Follows the same three-way mapping as SelectIssue, applied here to clash-issue updates.
        /// </summary>
        UpdateIssuesResult IApplicationNotify.UpdateClashIssues(IList<UpdateClashIssueData> issuesData)
        {
            if (IsEnabled())
            {
                return ((IIssuesHostObjectCommands)_hostObject).UpdateClashIssues(issuesData) ? UpdateIssuesResult.Success : UpdateIssuesResult.Failed;
            }
            else
            {
                return UpdateIssuesResult.Unavailable;
            }
        }

        #endregion

        #region IIssuesHostObjectCB Interface Implementation

        /// <summary>
        /// The page-to-host callbacks below go straight to _application without an IsEnabled check.
        /// </summary>
        string IIssuesHostObjectCB.GetToken()
        {
            return _application.GetToken();
        }

        bool IIssuesHostObjectCB.IsSignedIn()
        {
            return _application.IsSignedIn();
        }

        string IIssuesHostObjectCB.SignIn()
        {
            return _application.SignIn();
        }

        void IIssuesHostObjectCB.LaunchBrowser(string url, bool sign)
        {
            _application.LaunchBrowser(url, sign);
        }

        void IIssuesHostObjectCB.LaunchHelp(string pageId)
        {
            _application.LaunchHelp(pageId);
        }

        /// <summary>
        /// Serialised so that the page receives the model list as a single JSON string.
        /// </summary>
        string IIssuesHostObjectCB.GetModels()
        {
            return Json.Serialise(_application.GetModels());
        }

        void IIssuesHostObjectCB.AddPushPins(string pushPins)
        {
            // The raw JSON string from the page is passed through unchanged, and the application
            // either adds or updates the pins.
            _application.AddOrUpdatePushPins(pushPins);
        }

        void IIssuesHostObjectCB.RemovePushPin(string pushPinId)
        {
            _application.RemovePushPin(pushPinId);
        }

        void IIssuesHostObjectCB.SelectPushPin(string pushPinId)
        {
            _application.SelectPushPin(pushPinId);
        }

        void IIssuesHostObjectCB.ClearPushPins()
        {
            _application.ClearPushPins();
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the captured context, which is the UI thread in Windows
        /// Forms, before the new pin is serialised for the page.
        /// </summary>
        async Task<string> IIssuesHostObjectCB.CreatePushPin()
        {
            var pushPinData = await _application.CreatePushPin().ConfigureAwait(true);
            return Json.Serialise(pushPinData);
        }

        string IIssuesHostObjectCB.GetScreenShot(string dataId)
        {
            return _application.GetScreenShot(dataId);
        }

        void IIssuesHostObjectCB.CancelPushPin()
        {
            _application.CancelPushPin();
        }

        bool IIssuesHostObjectCB.GetPushPinsEnabled()
        {
            return _application.GetPushPinsEnabled();
        }

        void IIssuesHostObjectCB.SetPushPinsEnabled(bool enabled)
        {
            _application.SetPushPinsEnabled(enabled);
        }

        void IIssuesHostObjectCB.SetStatus(string status)
        {
            _application.SetIssuesPanelStatus(status);
        }

        /// <summary>
        /// The page sends one JSON object, whose project, model set, version and issue id fields
        /// feed the highlighting manager. The returned task completes only when that refresh
        /// finishes.
        /// </summary>
        async Task IIssuesHostObjectCB.RefreshClashHighlighting(string dataJson)
        {
            // Deserialize clash-specific highlighting data
            var data = Json.Deserialise<ClashHighlightingData>(dataJson);
            await ClashHighlightingManager.Instance.RefreshClashData(
                data.ProjectId,
                data.ModelSetId,
                data.ModelSetVersion,
                data.IssueIds
            );
        }

        /// <summary>
        /// Looks up the status map for the given account and project pair and returns it to the
        /// page as JSON.
        /// </summary>
        string IIssuesHostObjectCB.GetStatusMap(string accountId, string projectId)
        {
            var statusMap = StatusMap.Instance.GetStatusMap(accountId, projectId);
            return Json.Serialise(statusMap);
        }

        /// <summary>
        /// Test ids are turned into strings with ToString, so the page receives a plain string
        /// array.
        /// </summary>
        string[] IIssuesHostObjectCB.GetClashTestIds()
        {
            var testIds = ClashIssueManager.Instance.GetClashTestIds();
            return testIds.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Both arguments are JSON text. The clash issue list and status map are deserialised,
        /// handed to the manager, and its result is serialised back to the page.
        /// </summary>
        string IIssuesHostObjectCB.AddClashIssues(string clashIssuesJson, string statusMapJson)
        {
            // Deserialize input
            var clashIssues = Json.Deserialise<List<ClashIssue>>(clashIssuesJson);
            var statusMap = Json.Deserialise<DTO.StatusMap>(statusMapJson);
            
            // Process via ClashIssueManager
            var result = ClashIssueManager.Instance.AddClashIssues(clashIssues, statusMap);
            
            // Return serialized result
            return Json.Serialise(result);
        }

        /// <summary>
        /// Works like AddClashIssues but for a single issue, deserialising one ClashIssue instead
        /// of a list.
        /// </summary>
        string IIssuesHostObjectCB.UpdateClashIssue(string clashIssueJson, string statusMapJson)
        {
            // Deserialize input
            var clashIssue = Json.Deserialise<ClashIssue>(clashIssueJson);
            var statusMap = Json.Deserialise<DTO.StatusMap>(statusMapJson);
                
            // Process via ClashIssueManager
            var result = ClashIssueManager.Instance.UpdateClashIssue(clashIssue, statusMap);
            
            // Return serialized result
            return Json.Serialise(result);
        }

        void IIssuesHostObjectCB.SelectClashIssue(string issueId)
        {
            ClashIssueManager.Instance.SelectClashIssue(issueId);
        }

        /// <summary>
        /// Returns whatever the shared Utils helper reports, so the page can tell whether the post
        /// went through.
        /// </summary>
        bool IIssuesHostObjectCB.PostToMessageCenter(string category, string title, string details)
        {
            return Pelvotor.Nwi.Plugins.Utils.PostToMessageCenter(category, title, details);
        }

        /// <summary>
        /// Unlike the other callbacks, this one checks IsEnabled. It returns false when the control
        /// is torn down, and short-circuiting keeps a null browser from being touched.
        /// </summary>
        bool IIssuesHostObjectCB.PostMessage(DTO.IWebViewMessage message)
        {
            return IsEnabled() && _browserControl.PostMessage(message);
        }

        /// <summary>
        /// Get the IApplicationNotify interface for communicating with the web app.
        /// </summary>
        public IApplicationNotify ApplicationNotify
        {
            // Exposes this control through its IApplicationNotify view, so callers only see the
            // host-to-page commands.
            get
            {
                return this;
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. base.Dispose disposes the child
            // controls, which includes the browser added in the constructor.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            // 
            // IssuesForm
            // 
            Name = "IssuesForm";
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            HandleDestroyed += IssuesBrowserControl_HandleDestroyed;
            ResumeLayout(false);

        }

        #endregion
    }
}

/*
 * Hosts a WebView2 browser in a fill-docked panel and starts loading the target address; the
 * runtime then reports asynchronously whether its core started. On success the completion handler
 * exposes the optional host object to page scripts, restricts browser settings and subscribes to
 * certificate, navigation and new-window events. On failure it hides the browser and shows a
 * message label in the same panel. PostMessage and ReloadPage act only once the core browser
 * exists, and Dispose undoes the subscriptions and script registration before disposing the
 * browser.
 */
using Autodesk.BIM360.DesktopIssues.DTO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    public class WebViewBrowserControl : UserControl
    {
        /// <summary>
        /// Fields are set before InitializeBrowser because assigning the source there starts
        /// initialization, whose handler later reads the host object name and object.
        /// </summary>
        public WebViewBrowserControl(Uri target, string offlineHtml, string hostObjectName, object hostObject)
        {
            InitializeComponent();
            _target = target;
            _offlineHtml = offlineHtml;
            _hostObjectName = hostObjectName;
            _hostObject = hostObject;
            InitializeBrowser();
        }

        /// <summary>
        /// Core-level cleanup is skipped when initialization never succeeded, since CoreWebView2 is
        /// then null. Clearing _webView lets a repeated call skip the whole block.
        /// </summary>
        private void DisposeBrowser(bool disposing)
        {
            if (disposing && _webView != null)
            {
                if (_webView.CoreWebView2 != null)
                {
                    if (_hostObjectName != null && _hostObject != null)
                    {
                        // Guarded by the same condition as the registration, so only a name that
                        // was added is removed.
                        _webView.CoreWebView2.RemoveHostObjectFromScript(_hostObjectName);
                    }
                    _webView.CoreWebView2.ServerCertificateErrorDetected -= ServerCertificateErrorDetectedEventHandler;
                    _webView.CoreWebView2.NavigationCompleted -= NavigationCompletedEventHandler;
                    _webView.CoreWebView2.NewWindowRequested -= NewWindowRequestedEventHandler;
                }
                _webView.CoreWebView2InitializationCompleted -= CoreWebView2InitializationCompletedEventHandler;
                _webView.Dispose();
                _webView = null;
            }
        }

        private void InitializeBrowser()
        {
            _webView = new WebView2();
            ((ISupportInitialize)_webView).BeginInit();
            _webView.CoreWebView2InitializationCompleted += CoreWebView2InitializationCompletedEventHandler;

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var releaseNumber = Options.Instance.PelvotorReleaseNumber;

            // The user data folder sits under local application data in a folder formatted with
            // the release number, so each release keeps its own profile and cache.
            _webView.CreationProperties = new CoreWebView2CreationProperties
            {
                UserDataFolder = Path.Combine(localAppData, "Autodesk", string.Format("Pelvotor {0}", releaseNumber), "WebViewCache")
            };

            ((ISupportInitialize)_webView).EndInit();

            // Layout is suspended while panel and browser are nested so they are laid out once.
            SuspendLayout();

            _panel = new Panel();
            _panel.Dock = DockStyle.Fill;
            _webView.Dock = DockStyle.Fill;
            _panel.Controls.Add(_webView);
            Controls.Add(_panel);

            ResumeLayout(false);

            // Assigning Source starts asynchronous core initialization;
            // CoreWebView2InitializationCompletedEventHandler runs later.
            _webView.Source = _target;
        }

        private void CoreWebView2InitializationCompletedEventHandler(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                BrowserApplication.Instance.Application.LogLine(string.Format("WebView initialization failed: {0}", e.InitializationException));

                // A missing runtime gets a message with a download link; any other failure gets a
                // plain message.
                if (e.InitializationException is WebView2RuntimeNotFoundException)
                {
                    SetRuntimeNotFoundError();
                }
                else
                {
                    SetInitializationFailedError();
                }

                return;
            }

            // Both name and object must be present; if either is null nothing is exposed to
            // scripts.
            if (_hostObjectName != null && _hostObject != null)
            {
                _webView.CoreWebView2.AddHostObjectToScript(_hostObjectName, _hostObject);
            }

            var debugging = Options.Instance.DebuggingEnabled;

            // With the built-in error page off, NavigationCompletedEventHandler decides what a
            // failed load shows.
            _webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            _webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // Accelerator keys and developer tools follow the debugging option as read at this
            // moment; later changes do not affect this browser.
            _webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = debugging;
            _webView.CoreWebView2.Settings.AreDevToolsEnabled = debugging;

            // Handlers are attached only after success, matching the guarded removal in
            // DisposeBrowser.
            _webView.CoreWebView2.ServerCertificateErrorDetected += ServerCertificateErrorDetectedEventHandler;
            _webView.CoreWebView2.NavigationCompleted += NavigationCompletedEventHandler;
            _webView.CoreWebView2.NewWindowRequested += NewWindowRequestedEventHandler;
        }

        private void SetRuntimeNotFoundError()
        {
            SuspendLayout();

            _webView.Visible = false;

            var label = new LinkLabel
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            label.Font = new Font(label.Font.FontFamily.Name, 10);

            var fullMessage = BrowserApplication.Instance.StringProvider.GetString("WebView2NotFoundMessage");
            var downloadMessage = BrowserApplication.Instance.StringProvider.GetString("WebView2NotFoundDownload");
            label.Text = fullMessage + "\r\n\r\n" + downloadMessage;
            // The link covers only the trailing download text: a 30-character message plus four
            // line-break characters plus a 10-character download string gives 44 characters, so
            // the link starts at 34 and spans 10.
            var linkStart = label.Text.Length - downloadMessage.Length;
            var linkLength = downloadMessage.Length;
            label.LinkArea = new LinkArea(linkStart, linkLength);

            var url = "https://developer.microsoft.com/en-us/microsoft-edge/webview2/consumer/";
            // Clicking opens the address in an external browser rather than in this control.
            label.LinkClicked += (sender, e) => BrowserApplication.Instance.Application.LaunchBrowser(url, false);

            // The label is added to the panel holding the hidden browser and fills it.
            _panel.Controls.Add(label);
            ResumeLayout(false);
        }

        private void SetInitializationFailedError()
        {
            SuspendLayout();

            _webView.Visible = false;

            var label = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            label.Font = new Font(label.Font.FontFamily.Name, 10);

            label.Text = BrowserApplication.Instance.StringProvider.GetString("WebView2InitializationFailed");
            _panel.Controls.Add(label);

            ResumeLayout(false);
        }

        private void ServerCertificateErrorDetectedEventHandler(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            // Certificate errors are accepted only when the local server is selected; otherwise
            // the action is left unchanged.
            if (Options.Instance.SelectedServer == ServerSelect.Local)
            {
                e.Action = Microsoft.Web.WebView2.Core.CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
            }
        }

        private void NavigationCompletedEventHandler(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                BrowserApplication.Instance.Application.LogLine(string.Format("WebView navigation failed: {0}", e.WebErrorStatus));

                // ConnectionAborted is excluded, so an aborted navigation does not replace the
                // page with the offline HTML.
                if (e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted)
                {
                    _webView.NavigateToString(_offlineHtml);
                }
            }
        }

        private void NewWindowRequestedEventHandler(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled stops the browser opening its own window; the address is
            // sent to the page as a launch-browser message instead.
            e.Handled = true;

            PostMessage(new LaunchBrowserWebViewMessage(e.Uri));
        }

        public bool PostMessage(IWebViewMessage message)
        {
            // Returns false without logging while initialization is pending or after it failed.
            if (_webView.CoreWebView2 == null)
            {
                return false;
            }

            if (!_webView.CoreWebView2.Settings.IsWebMessageEnabled)
            {
                Utils.AssertAndLog("WebView messages disabled");
                return false;
            }

            try
            {
                // Serialising and posting share one try, so a failure in either is logged and
                // reported as false instead of thrown.
                _webView.CoreWebView2.PostWebMessageAsJson(Json.Serialise(message));
                return true;
            }
            catch (Exception e)
            {
                Utils.AssertAndLog(string.Format("Failed to post message: {0}", e));
                return false;
            }
        }

        public void ReloadPage()
        {
            if (_webView.CoreWebView2 == null)
            {
                Utils.AssertAndLog("WebView not initialized");
                return;
            }

            // Navigates to the original target rather than the current page, so a page showing
            // offline content retries the target.
            _webView.CoreWebView2.Navigate(_target.AbsoluteUri);
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed first, then the browser, then the base control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            DisposeBrowser(disposing);
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        /// <summary>
        /// Target address, loaded at start and again by ReloadPage.
        /// </summary>
        private Uri _target;

        /// <summary>
        /// HTML loaded in place of a failed navigation.
        /// </summary>
        private string _offlineHtml;

        private string _hostObjectName;

        private object _hostObject;

        private Panel _panel;

        private WebView2 _webView;

        private IContainer components;
    }
}

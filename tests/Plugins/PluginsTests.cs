// Tests of the plug-ins as the host joins them: the host stand-in's registry loads
// Pelvotor.Nwi.Plugins.dll (beside its en-US/ strings and templates/) into a host with an empty
// document and a GUI; the page's side is the WebView2 stand-in.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using Microsoft.Web.WebView2.Core;
using Xunit;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>The host, started once: empty main document, plug-ins loaded through the registry, GUI created.</summary>
    public sealed class HostFixture
    {
        /// <summary>
        /// Built once for the "host" collection. The log is hooked first so that plug-in load
        /// messages land in it, a document exists before the plug-ins load, and the GUI is created
        /// last.
        /// </summary>
        public HostFixture()
        {
            LcUError.Log = Log;
            Application.OpenDocument(new Document());
            // Loads the assembly that holds WatcherPlugin, which is the assembly of the plug-ins
            // under test.
            Application.Plugins.AddAssembly(typeof(WatcherPlugin).Assembly);
            Application.CreateGui();
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so Log is already set when it
        /// is handed to LcUError.
        /// </summary>
        public StringWriter Log { get; } = new StringWriter();
    }

    /// <summary>
    /// Ties the collection name "host" to HostFixture, which xUnit then passes to each constructor
    /// that asks for it.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    [Collection("host")]
    public class PluginsTests
    {
        const string BrowserCommand = "ID_NWI_RIBBON_BUTTON_BROWSER";
        /// <summary>
        /// Option key for the chosen issues server, stored as an int ServerSelect value.
        /// </summary>
        const string UiServer = "tools.bim360issues.ui_server";
        readonly HostFixture _host;

        public PluginsTests(HostFixture host) { _host = host; }

        static CoreWebView2 ShowPane()
        {
            // The browser command toggles the pane, so it runs only when the pane is not yet
            // shown; running it while checked would hide the pane, as the test below shows. Latest
            // is taken to be the pane's page.
            if (!Application.Plugins.CanExecuteCommand(BrowserCommand).IsChecked) Application.Plugins.ExecuteCommand(BrowserCommand);
            return CoreWebView2.Latest;
        }

        [Fact]
        public void Load_DefinesTheOptions_AndReadsThemBack()
        {
            var primary = Options.Instance.ClashHighlightingPrimaryColor;
            Assert.Equal((1.0, 0.25, 0.25), (primary.R, primary.G, primary.B));
            Assert.True(Options.Instance.StatusSyncingEnabled);
            Assert.Equal(0.0, Options.Instance.CullRadius);
            Assert.NotNull(LcAccInterface.Current);
            // The plug-in's load message must appear in the log that the fixture hooked up.
            Assert.Contains("BIM360Plugin: Loaded Pelvotor Cloud Issues", _host.Log.ToString());

            // Set to QA and restored in finally, so other tests see the default server even if
            // this assertion fails.
            LcUOption.Set(UiServer, (int)ServerSelect.QA);
            try { Assert.Equal(ServerSelect.QA, Options.Instance.SelectedServer); }
            finally { LcUOption.Set(UiServer, (int)ServerSelect.Default); }
        }

        [Fact]
        public void BrowserCommand_ShowsThePaneAtTheUrlBuiltFromTheOptions_AndHidesItAgain()
        {
            // A fresh pane builds its page from the options as they are now.
            Application.Plugins.FindPlugin("Nwi.BrowserDockPanePlugin.JALRANIX").UnloadPlugin();
            // The options are set after the pane plug-in is unloaded, so the pane that the command
            // builds next reads them.
            LcUOption.Set(UiServer, (int)ServerSelect.QA);
            LcUOption.Set("tools.bim360issues.show_all_files", true);
            try
            {
                // ExecuteCommand is expected to return 0 when it shows the pane.
                Assert.Equal(0, Application.Plugins.ExecuteCommand(BrowserCommand));

                var version = FileVersionInfo.GetVersionInfo(typeof(WatcherPlugin).Assembly.Location).FileVersion;
                // QA server, show-all-files from the option just set; the plugin version is read
                // from the assembly's file version so the expected URL follows each build.
                Assert.Equal("https://issues-service-qa.example/?lang=en-US&application-name=pelvotor&application-version=23.0.0"
                    + $"&plugin-version={version}&env=production&show-skipped-models=true&show-all-files=true&status-sync-enabled=true",
                    CoreWebView2.Latest.Source);
                Assert.True(CoreWebView2.Latest.HostObjects.ContainsKey("HostObject"));
                Assert.True(Application.Plugins.CanExecuteCommand(BrowserCommand).IsChecked);

                // A second run of the command hides the pane and unchecks the button; Single also
                // expects exactly one pane in the main window.
                Application.Plugins.ExecuteCommand(BrowserCommand);
                Assert.False(Application.Plugins.CanExecuteCommand(BrowserCommand).IsChecked);
                Assert.False(Application.Gui.MainWindow.Panes.Values.Single().Visible);
            }
            finally
            {
                LcUOption.Set(UiServer, (int)ServerSelect.Default);
                LcUOption.Set("tools.bim360issues.show_all_files", false);
            }
        }

        [Fact]
        public async Task SignOut_ReloadsThePage()
        {
            var page = ShowPane();
            var target = page.Source;
            Application.Gui.SignIn("tester");
            // After a failed navigation the page holds HTML of its own, which the assertion below
            // checks.
            page.RaiseNavigationCompleted(false, CoreWebView2WebErrorStatus.ServerUnreachable);
            Assert.NotNull(page.DocumentHtml);

            // Signing out must drop that HTML, navigate back to the same address and make
            // isSignedIn answer false.
            Application.Gui.SignOut();

            Assert.Null(page.DocumentHtml);
            Assert.Equal(target, page.Source);
            Assert.Equal(false, await page.CallHostObjectMethodAsync("HostObject", "isSignedIn"));
        }

        [Theory]
        [InlineData("file:///etc/passwd")]
        [InlineData("not a url")]
        public async Task LaunchBrowser_RefusesANonWebAddress(string url)
        {
            var page = ShowPane();
            // The URL is wrapped in quotes to make a JSON string; the inline values hold no quote
            // or backslash, so no escaping is needed.
            await page.CallHostObjectMethodAsync("HostObject", "launchBrowser", "\"" + url + "\"", "true");
            // The log line for the refused address ends in "\n".
            Assert.Contains("BIM360Plugin: Cannot open non-web address in browser: " + url + "\n", _host.Log.ToString());
        }
    }
}

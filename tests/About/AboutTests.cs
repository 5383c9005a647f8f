// Tests of About, help, options, the update check and assignees (issue J8), through the plug-ins
// as the host joins them, with the cloud stand-in in-process (NWI_API_HOST pointing at it).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using CloudServices;
using Xunit;
using Application = Autodesk.Pelvotor.Api.Application;
using GuiInterface = Autodesk.Pelvotor.Gui.Interface;
using Timer = System.Windows.Forms.Timer;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// In the xUnit "host" collection, these tests run one at a time with the others in it rather
    /// than in parallel over the one host Application and the shared server.
    /// </summary>
    [Collection("host")]
    public sealed class AboutTests
    {
        /// <summary>
        /// Reaches private and static members as well as public ones; the tests read internals of
        /// the plug-ins and of Mono's WinForms through it.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        const string ArchitectureUrl = "nwbim360://developer.api.autodesk.com/coord/v1/region/US/account/8a1e2f30-1111-4c5d-9e00-00000000a001/project/5b2c3d40-2222-4e6f-8a00-00000000b002/container/5b2c3d40-2222-4e6f-8a00-00000000b002/modelset/7c3d4e50-3333-4a7b-9c00-00000000c003/model/dXJuOmFkc2sud2lwcHJvZDpkbS5saW5lYWdlOmFyY2hBMDAx/name/ezNEfQ.svf?type=.svf";
        readonly CloudServer _server = CloudServer.Shared;
        /// <summary>
        /// The type is looked up by name in the assembly holding WatcherPlugin; if no type has that
        /// name, GetType returns null and every use of it fails.
        /// </summary>
        static readonly Type BrowserApplication = typeof(WatcherPlugin).Assembly.GetType("Pelvotor.Nwi.Plugins.BrowserApplication");
        /// <summary>
        /// Reads the type's public static Instance property on each access, so the tests see
        /// whatever instance is current.
        /// </summary>
        static object App => BrowserApplication.GetProperty("Instance").GetValue(null);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed in as tester.
        /// </summary>
        public AboutTests()
        {
            Application.Gui.SignIn("tester");
        }

        /// <summary>Runs the action while a timer reads the message box it opens and clicks OK; the box's text.</summary>
        static string ReadMessageBox(Action action)
        {
            string text = null;
            // The timer ticks on the UI thread; the message box's modal loop keeps pumping
            // messages, so the tick runs while action is still blocked inside the box.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The box is found by its Mono form type name; until it appears, each tick returns
                // and tries again 50 ms later.
                var box = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                // Stopped before the click so that a later tick cannot act on another box.
                timer.Stop();
                text = (string)box.GetType().GetField("msgbox_text", Any).GetValue(box);
                box.Controls.OfType<Button>().First().PerformClick();
            };
            timer.Start();
            // If action opens no box, text stays null and null is returned.
            action();
            timer.Dispose();
            return text;
        }

        /// <summary>Makes WinForms report Shift as held (Mono's X11 keyboard state).</summary>
        static void HoldShift(bool held)
        {
            // Mono keeps key state in a static Keyboard object of its X11 driver; the high bit
            // 0x80 in the ShiftKey entry is the key-down flag.
            var keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", Any).GetValue(null);
            ((byte[])keyboard.GetType().GetField("key_state_table", Any).GetValue(keyboard))[(int)Keys.ShiftKey] = (byte)(held ? 0x80 : 0);
        }

        [Fact]
        public void About_WithShift_AddsTheLastLoadedCloudDocument()
        {
            // Initialise gives version 3 and SetNwfInformation gives NWF version 2, the last two
            // lines expected in the About text.
            var doc = new LcAccAggregateDocument { Url = "nwacc://adsk/aggregate/Tower.nwf" };
            doc.Initialise("agg-1", 3, "set-1");
            doc.SetNwfInformation(2);
            LcAccAggregateDocument.SetLastLoaded(doc);
            // Shift is released in finally, so a failed assertion cannot leave later tests seeing
            // Shift held down.
            HoldShift(true);
            try
            {
                var text = ReadMessageBox(() => Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_ABOUT"));
                Assert.Equal("Pelvotor Cloud Issues, version 1.0.0.0\nnwacc://adsk/aggregate/Tower.nwf\nVersion: 3\nNWF Version: 2", text);
            }
            finally
            {
                HoldShift(false);
                // Clearing the last loaded document keeps it out of later tests.
                LcAccAggregateDocument.SetLastLoaded(null);
            }
            // Without Shift, only the name-and-version line is shown.
            Assert.Equal("Pelvotor Cloud Issues, version 1.0.0.0", ReadMessageBox(() => Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_ABOUT")));
        }

        [Theory]
        [InlineData("de-DE", "en-US", "DEU")]
        [InlineData("ZH-tw", "en-US", "CHT")]
        [InlineData("nl-NL", "en-US", "ENU")]
        [InlineData("nl-NL", "pt-PT", "PTB")]
        public void HelpLanguage_ComesFromTheHostLanguage_ElseEnglish_OrPortugueseByTheSystem(string host, string system, string expected)
        {
            // Both values are global, so they are saved here and restored in finally.
            var (oldHost, oldSystem) = (Application.Version.RuntimeLanguage, LcUResource.SystemLanguageTag);
            Application.Version.RuntimeLanguage = host;
            LcUResource.SystemLanguageTag = system;
            try
            {
                // Traced cases: de-DE maps to DEU, and ZH-tw to CHT, so letter case is ignored.
                // nl-NL has no help language of its own, so the system language decides: en-US
                // gives ENU and pt-PT gives PTB.
                Assert.Equal(expected, BrowserApplication.GetMethod("GetSupportedHelpLanguage", Any).Invoke(App, null));
            }
            finally
            {
                (Application.Version.RuntimeLanguage, LcUResource.SystemLanguageTag) = (oldHost, oldSystem);
            }
        }

        [Fact]
        public void Options_ReadTheirDefaults_AndASetColour()
        {
            // Nothing in this test sets these three options, so they read as their defaults.
            Assert.False(Options.Instance.DebuggingEnabled);
            Assert.False(Options.Instance.ShowAllFiles);
            Assert.True(Options.Instance.ClashHighlightingEnabled);
            var secondary = "tools.coordination.clash_highlighting.secondary_color";
            // Only blue is set; the red 0.25 and green 1.0 in the assertion come from the stored
            // components.
            LcUOption.Set(secondary + ".blue", 0.75);
            try
            {
                var colour = Options.Instance.ClashHighlightingSecondaryColor;
                Assert.Equal((0.25, 1.0, 0.75), (colour.R, colour.G, colour.B));
            }
            finally { LcUOption.Set(secondary + ".blue", 0.2); }
        }

        /// <summary>
        /// Listed 2.0.0.0 against the plug-in's 1.0.0.0 is offered (the WPF dialog can't load here,
        /// which shows it was reached); the same version is not; an ignore file naming the listed
        /// version stops the offer, one naming another version is deleted.
        /// </summary>
        [Theory]
        [InlineData("2.0.0.0", null, true, null)]
        [InlineData("1.0.0.0", null, false, null)]
        [InlineData("2.0.0.0", "2.0.0.0", false, "2.0.0.0")]
        [InlineData("2.0.0.0", "1.5.0.0", true, null)]
        public async Task UpdateCheck_ComparesTheListedVersion_AndHonoursTheIgnoreFile(string listed, string ignored, bool offered, string ignoreFileAfter)
        {
            using (var client = new HttpClient())
            {
                // The PUT as publisher sets the version the app store lists, before the check
                // reads it.
                var put = new HttpRequestMessage(HttpMethod.Put, _server.BaseUrl + "/api/v1/apps/YOUR_APP_STORE_ID") { Content = new StringContent("{\"app_version\":\"" + listed + "\"}", Encoding.UTF8, "application/json") };
                put.Headers.Add("Authorization", "Bearer publisher");
                (await client.SendAsync(put)).EnsureSuccessStatusCode();
            }
            var cachePath = (string)BrowserApplication.GetProperty("CachePath").GetValue(App);
            var ignoreFile = Path.Combine(cachePath, "IgnoreVersion.txt");
            Directory.CreateDirectory(cachePath);
            // Each case starts either with exactly the given ignore file or with none.
            if (ignored != null) File.WriteAllText(ignoreFile, ignored); else File.Delete(ignoreFile);
            try
            {
                // Invoke returns the method's Task without awaiting it; any failure surfaces when
                // it is awaited below.
                var check = (Task)typeof(WatcherPlugin).GetMethod("ShowAppStoreStatus", Any).Invoke(WatcherPlugin.Instance, null);
                var failure = await Record.ExceptionAsync(() => check);
                Assert.Equal(offered, failure != null);
                if (offered) Assert.Contains("PresentationFramework", failure.Message);
                Assert.Equal(ignoreFileAfter, File.Exists(ignoreFile) ? File.ReadAllText(ignoreFile) : null);
            }
            finally { File.Delete(ignoreFile); }
        }

        [Fact]
        public async Task Assignees_RegisteredByACloudModelsSceneLoad_PageThroughTheProjectsUsers_AndSearch()
        {
            Application.OpenDocument(new Document());
            try
            {
                // Appending the cloud model runs its scene load, which registers the assignee
                // provider for its project.
                Assert.True(Application.MainDocument.TryAppendFiles(new[] { ArchitectureUrl }));
                var provider = GuiInterface.AssigneeProvider.Provider;
                // GetAssignees(true) gathers every page: five users over the three requests
                // checked below.
                var all = await provider.GetAssignees(true);
                Assert.Equal(new[] { "Alice Fernandez", "Bruno Keller", "Chen Wei", "Dana Okafor", "Elif Yilmaz" }, all.Assignees.Select(a => a.DisplayName));
                Assert.Equal((5, false, "adskid:U7K2M9P4Q1AB"), (all.TotalResults, all.HasMoreResults, all.Assignees[1].InternalId));
                var users = "/construction/admin/v1/projects/5b2c3d40-2222-4e6f-8a00-00000000b002/users?";
                // Log lines are compared after their first four characters and sorted by length
                // then text, so the order the pages arrive in does not matter. The first request
                // has no limit; the other two ask for two users each, from offsets 2 and 4.
                Assert.Equal(new[] { users + "offset=0 200", users + "limit=2&offset=2 200", users + "limit=2&offset=4 200" },
                    _server.Log.Where(l => l.Contains("/users?")).Select(l => l.Substring(4)).OrderBy(l => l.Length).ThenBy(l => l));

                // KELL finds Keller, so the search ignores case.
                Assert.Equal(new[] { "Bruno Keller" }, (await provider.SearchAssignees("KELL")).Assignees.Select(a => a.DisplayName));
                // An unmatched search gives an empty list with a zero total.
                var none = await provider.SearchAssignees("zz");
                Assert.Equal((0, 0), (none.Assignees.Count, none.TotalResults));
            }
            finally { Application.MainDocument.Clear(); Application.OpenDocument(new Document()); }
        }
    }
}

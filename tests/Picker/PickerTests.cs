// Tests of the model picker (J4): the ribbon's picker commands show the picker dialog modally and
// the page's side answers it through the dialog's host object from a WinForms timer; the home
// screen shows the same page. The cloud stand-in runs in-process (NWI_API_HOST pointing at it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using CloudServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// Joins the "host" collection, so xUnit runs these tests one at a time against the single
    /// HostFixture and the static Application it sets up, and never in parallel with the other
    /// classes of that collection.
    /// </summary>
    [Collection("host")]
    public class PickerTests
    {
        const string Open = "ID_NWI_RIBBON_BUTTON_PICKER_OPEN";
        const string Append = "ID_NWI_RIBBON_BUTTON_PICKER_APPEND";
        readonly JObject _w = CloudServer.Shared.World;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed in with a fresh,
        /// empty main document.
        /// </summary>
        public PickerTests(HostFixture host)
        {
            Application.Gui.SignIn("tester");
            Application.OpenDocument(new Document());
            // Earlier tests may leave the plug-in's model-set data cached for other URL forms.
            SvfFileProtocolPlugin.Instance.ClearUrlDataCache();
        }

        /// <summary>
        /// Expected URL of world model i, which the assertions compare string for string with each
        /// model's FileName. The viewable name is escaped with Uri.EscapeDataString and the display
        /// name is not, so any change to the plug-in's URL form must be matched here.
        /// </summary>
        string ModelUrl(int i) => $"nwacc://adsk/v1/region/any/account/{_w["accountId"]}/project/{_w["projectId"]}/modelset/{_w["modelSetId"]}"
            + $"/lineage/{_w["models"][i]["lineageUrn"]}/viewable/{Uri.EscapeDataString((string)_w["models"][i]["viewableName"])}/{_w["models"][i]["displayName"]}.svf";

        /// <summary>The page's pick: the world's account, project and model set (or another set), the models of those indexes.</summary>
        string Pick(string selectionType, int[] models, string modelSetId = null, JObject extra = null)
        {
            // The account and project ids get a "b." prefix while the model set id is sent bare;
            // each selected model is named by its lineage URN and viewable name only.
            var data = new JObject
            {
                ["selectedAccountId"] = "b." + _w["accountId"],
                ["selectedProjectId"] = "b." + _w["projectId"],
                ["selectedModelSetId"] = modelSetId ?? (string)_w["modelSetId"],
                ["selectionType"] = selectionType,
                ["selectedModels"] = new JArray(models.Select(i => new JObject { ["lineageUrn"] = _w["models"][i]["lineageUrn"], ["viewableName"] = _w["models"][i]["viewableName"] })),
            };
            // Adds the properties of extra, such as a selected view, on top of the pick.
            if (extra != null) data.Merge(extra);
            // The JSON text is encoded once more as a JSON string literal, because host-object
            // arguments are passed as JSON and the page's method takes the pick as one string.
            return JsonConvert.ToString(data.ToString(Formatting.None));
        }

        /// <summary>Calls the picker page's host object once the picker dialog shows it, as its script would.</summary>
        static void AnswerPicker(string method, params string[] jsonArguments)
        {
            // Snapshot of the pages that exist now, so that only a page created after this call
            // (the dialog's) is answered, never a picker page left over from an earlier test.
            var before = CoreWebView2.Pages.ToList();
            WhenShown(() =>
            {
                // Takes the newest new picker page; while none exists it returns false, and the
                // timer tries again on its next tick.
                var page = CoreWebView2.Pages.Except(before).LastOrDefault(p => p.Source?.Contains("/mcPicker?") == true);
                if (page == null) return false;
                // The call is not awaited: the tick returns at once, and the test checks the
                // result after ExecuteCommand has returned.
                _ = page.CallHostObjectMethodAsync("HostObject", method, jsonArguments);
                return true;
            });
        }

        /// <summary>Runs the check on a timer until it returns true (it answers a modal dialog shown meanwhile).</summary>
        static void WhenShown(Func<bool> check)
        {
            // A WinForms timer ticks on the UI thread's message loop, so it keeps firing while a
            // modal dialog runs its own loop inside ExecuteCommand; it tries every 20 ms.
            var timer = new Timer { Interval = 20 };
            // The timer is stopped and disposed only after a check succeeds, so each check runs
            // until it has done its work once.
            timer.Tick += (s, e) => { if (check()) { timer.Stop(); timer.Dispose(); } };
            timer.Start();
        }

        /// <summary>
        /// File names in document order, so the assertions check order as well as content.
        /// </summary>
        static IEnumerable<string> Models() => Application.MainDocument.Models.Select(m => m.FileName);

        [Fact]
        public void Open_WithTwoModels_FillsTheDocument()
        {
            // The answer is set up before the command because ExecuteCommand blocks until the
            // modal dialog closes.
            AnswerPicker("onOpen", Pick("open", new[] { 0, 1 }));

            Application.Plugins.ExecuteCommand(Open);

            Assert.Equal(new[] { ModelUrl(0), ModelUrl(1) }, Models());
        }

        [Fact]
        public void Append_AddsOnlyTheModelNotYetOpen()
        {
            // Model 0 is already open, so appending 0 and 1 must give [0, 1] and not [0, 0, 1].
            Application.MainDocument.TryAppendFiles(new[] { ModelUrl(0) });
            AnswerPicker("onOpen", Pick("append", new[] { 0, 1 }));

            Application.Plugins.ExecuteCommand(Append);

            Assert.Equal(new[] { ModelUrl(0), ModelUrl(1) }, Models());
        }

        [Fact]
        public void Append_FromAnotherModelSet_IsSkipped()
        {
            Application.MainDocument.TryAppendFiles(new[] { ModelUrl(0) });
            // The pick names a model set other than the world's; the append is expected to add
            // nothing, which leaves only model 0.
            AnswerPicker("onOpen", Pick("append", new[] { 1 }, "7c3d4e50-3333-4a7b-9c00-00000000c013"));

            Application.Plugins.ExecuteCommand(Append);

            Assert.Equal(new[] { ModelUrl(0) }, Models());
        }

        [Fact]
        public void ViewPick_OpensItsAggregateInTheModelSetsRootFolder()
        {
            // No models are picked, only a view; opening it is expected to load the view's
            // aggregate, which holds model 0.
            AnswerPicker("onOpen", Pick("open", new int[0], extra: new JObject { ["selectedViewId"] = _w["viewId"], ["viewDisplayName"] = _w["viewName"] }));

            Application.Plugins.ExecuteCommand(Open);

            // The aggregate's file name is written out in escaped form here, with %20 for the
            // space, and is not built from the world's view name.
            Assert.Equal($"nwacc://adsk/v1/region/any/account/{_w["accountId"]}/project/{_w["projectId"]}/folder/{_w["rootFolderUrn"]}/aggregate/{_w["viewId"]}/Architecture%20only.nwfacc",
                Application.MainDocument.Aggregate.Url);
            Assert.Equal(new[] { ModelUrl(0) }, Models());
        }

        [Fact]
        public void Cancel_LeavesTheDocumentAsItWas()
        {
            Application.MainDocument.TryAppendFiles(new[] { ModelUrl(1) });
            // onCancel comes with a full pick, which must be ignored: model 1 stays and model 0 is
            // not opened.
            AnswerPicker("onCancel", Pick("open", new[] { 0 }));

            Application.Plugins.ExecuteCommand(Open);

            Assert.Equal(new[] { ModelUrl(1) }, Models());
        }

        [Fact]
        public void Open_OfAModifiedDocument_AnsweredNo_LeavesIt()
        {
            Application.MainDocument.TryAppendFiles(new[] { ModelUrl(1) });
            // Marking the document modified makes the open ask a question in a message box, which
            // the second timer answers.
            Application.MainDocument.IsModified = true;
            AnswerPicker("onOpen", Pick("open", new[] { 0 }));
            WhenShown(() =>
            {
                // Finds the box by its form type name. The "&" is removed from button texts
                // because it marks the keyboard mnemonic.
                var box = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
                box?.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "No").PerformClick();
                // Returns true only once the box was found, so one No click is made on the first
                // tick that sees it.
                return box != null;
            });

            Application.Plugins.ExecuteCommand(Open);

            Assert.Equal(new[] { ModelUrl(1) }, Models());
        }

        [Fact]
        public async System.Threading.Tasks.Task HomeScreen_ShowsThePickerPage_WhoseOnOpenOpensModels()
        {
            // The home screen shows the page without a modal loop, so its host object can be
            // called and awaited here without a timer.
            var page = HomeScreen.Show().CoreWebView2;
            try
            {
                Assert.Contains("/mcPicker?", page.Source);
                Assert.Contains("&home-screen=true", page.Source);

                await page.CallHostObjectMethodAsync("HostObject", "onOpen", Pick("open", new[] { 1 }));

                Assert.Equal(new[] { ModelUrl(1) }, Models());
            }
            finally
            {
                // Closed even when an assertion fails, so later tests never find this page.
                HomeScreen.Close();
            }
        }
    }
}

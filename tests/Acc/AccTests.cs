// Tests of cloud documents through the host's ACC interface (J3): the host stand-in's Save As, Save
// and open of an nwacc aggregate URL call the plug-ins' AccInterface, with the cloud stand-in
// in-process (NWI_API_HOST pointing at it); the save view page and message boxes are answered from
// a WinForms timer while they are shown modally.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using CloudServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// In the xUnit "host" collection, these tests run one at a time with the others that share the
    /// host and the cloud server.
    /// </summary>
    [Collection("host")]
    public class AccTests
    {
        readonly CloudServer _cloud;
        /// <summary>
        /// The server's world JSON, which holds the account, project, folder, model set and model
        /// ids the URLs are built from.
        /// </summary>
        readonly JObject _w;

        /// <summary>
        /// host is the collection fixture, injected by xUnit; each test then signs in as tester.
        /// </summary>
        public AccTests(HostFixture host)
        {
            _cloud = CloudServer.Shared;
            _w = CloudServer.Shared.World;
            Application.Gui.SignIn("tester");
        }

        /// <summary>
        /// Builds the nwacc URL of world model i. Only the viewable name is escaped, so a space in
        /// it becomes %20, while the display name goes in as it is.
        /// </summary>
        string ModelUrl(int i) => $"nwacc://adsk/v1/region/any/account/{_w["accountId"]}/project/{_w["projectId"]}/modelset/{_w["modelSetId"]}"
            + $"/lineage/{_w["models"][i]["lineageUrn"]}/viewable/{Uri.EscapeDataString((string)_w["models"][i]["viewableName"])}/{_w["models"][i]["displayName"]}.svf";

        /// <summary>A main document holding the world's two models, saved as a new aggregate through the save view page's onSave.</summary>
        Document SaveAsNew(int fileVersion = 455)
        {
            // The second model gets a 4×4 transform whose last row holds the translation (10, 0,
            // 0); that X of 10 is asserted after opening.
            var doc = Document.FromJson(new JObject
            {
                ["models"] = new JArray(new JObject { ["fileName"] = ModelUrl(0) },
                    new JObject { ["fileName"] = ModelUrl(1), ["transform"] = new JArray(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 10, 0, 0, 1) }),
            }.ToString());
            Application.OpenDocument(doc);
            // fileVersion is sent as the page's FileVersion; Open_NwfOfANewerFormat relies on it.
            var data = new JObject { ["Title"] = "Level 2", ["Description"] = "Both", ["IsPrivate"] = true, ["FileVersion"] = fileVersion };
            // The answer is queued before SaveAsAcc, which shows the page modally and returns only
            // after onSave is called. JsonConvert.ToString wraps the JSON text as one JSON string
            // argument.
            AnswerPage("onSave", JsonConvert.ToString(data.ToString()));
            Assert.Equal(LcAccInterfaceSaveAsDialogResult.kOk, doc.SaveAsAcc(out var saved));
            Assert.Equal(LcAccInterfaceSaveResult.kOk, saved);
            return doc;
        }

        /// <summary>Calls the next page shown (the save view page), as its script would.</summary>
        static void AnswerPage(string method, params string[] jsonArguments)
        {
            // Counting pages first lets the check tell the new page from the ones already shown.
            var pages = CoreWebView2.Pages.Count;
            WhenShown(() =>
            {
                if (CoreWebView2.Pages.Count == pages) return false;
                // The call's task is discarded; the result of the save is read from SaveAsAcc
                // instead.
                _ = CoreWebView2.Latest.CallHostObjectMethodAsync("HostObject", method, jsonArguments);
                return true;
            });
        }

        /// <summary>Runs the check on a timer until it returns true (it answers a modal dialog shown meanwhile).</summary>
        static void WhenShown(Func<bool> check)
        {
            var timer = new Timer { Interval = 50 };
            // The timer disposes itself once the check succeeds; a check that never succeeds
            // leaves it ticking.
            timer.Tick += (s, e) => { if (check()) { timer.Stop(); timer.Dispose(); } };
            timer.Start();
        }

        /// <summary>Clicks the button of the next message box shown; its text is kept in the returned holder.</summary>
        static string[] AnswerMessageBox(string button)
        {
            var text = new string[1];
            WhenShown(() =>
            {
                // LastOrDefault takes the newest box when several are open.
                var box = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return false;
                text[0] = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                // The & is stripped so that "No" matches a button text with a mnemonic marker,
                // such as "&No".
                box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                return true;
            });
            // The timer fills the array later, while the caller's blocking call shows the box, so
            // message[0] is read only after that call returns.
            return text;
        }

        JObject CloudGet(string path)
        {
            using (var http = new WebClient())
            {
                http.Headers[HttpRequestHeader.Authorization] = "Bearer tester";
                return JObject.Parse(http.DownloadString(_cloud.BaseUrl + path));
            }
        }

        [Fact]
        public void SaveAs_ThenOpen_GivesBackTheModelsWithTheirTransforms_TheNwfBytes_AndTheGrids()
        {
            var saved = SaveAsNew();
            var nwf = saved.NwfText();

            var opened = Document.NewFile();
            Assert.Equal(LcAccInterfaceOpenResult.kOk, opened.OpenAccAggregate(saved.Aggregate.Url));

            Assert.Equal(new[] { ModelUrl(0), ModelUrl(1) }, opened.Models.Select(m => m.FileName));
            Assert.Equal(10, opened.Models[1].Transform.Translation.X);
            Assert.Equal(Units.Feet, opened.Models[1].Units);
            // The NWF text comes back from the cloud unchanged.
            Assert.Equal(nwf, File.ReadAllText(opened.NwfFile));
            // Each model's scene load imported its AEC grids through the host's grid model-data plug-in,
            // into the model: feet to this meters document, then the model's transform.
            Assert.Equal(new[] { "Architecture", "Structure" }, opened.Grids.Systems.Select(g => g.DisplayName));
            var a = opened.Grids.Systems[1].Lines.Single(l => l.DisplayName == "A");
            // 18.288 m is 60 ft at 0.3048 m per foot, and 10.0 is the second model's translation
            // along X.
            Assert.Equal((10.0, 18.288), (a.Start.X, Math.Round(a.End.Y, 6)));
            // The one Save As made NWF version 1.
            Assert.Equal(1, LcAccAggregateDocument.LastLoaded().NwfVersion);
        }

        [Fact]
        public void Save_WithNoModelChange_UploadsTheNextNwfVersion_AndMakesNoNewAggregateVersion()
        {
            var doc = SaveAsNew();

            // A second save, with the models unchanged.
            Assert.Equal(LcAccInterfaceSaveResult.kOk, doc.SaveAcc());

            Assert.Equal((1, 2), (doc.Aggregate.AggregateVersion, doc.Aggregate.NwfVersion));
            // Segments keep their trailing '/', which is trimmed here. For
            // /v1/region/any/account/A/project/P/folder/F/aggregate/G/name, indices 7, 9 and 11
            // are P, F and G.
            var s = new Uri(doc.Aggregate.Url).Segments.Select(x => x.TrimEnd('/')).ToArray();
            // The server's latest versions match the document: the aggregate stays at 1 and the
            // NWF moves to 2.
            Assert.Equal(1, (int)CloudGet($"/construction/aggregate/v1/projects/{s[7]}/folders/{s[9]}/aggregates/{s[11]}/versions/latest")["version"]);
            Assert.Equal(2, (int)CloudGet($"/bim360/coordinationapp/v1/projects/{s[7]}/folders/{s[9]}/aggregates/{s[11]}/nwf/versions/latest")["version"]);
        }

        [Theory]
        [InlineData("onLocal", LcAccInterfaceSaveAsDialogResult.kSaveLocally)]
        [InlineData("onCancel", LcAccInterfaceSaveAsDialogResult.kCancelled)]
        public void SaveAs_AnsweredLocallyOrCancelled_SavesNothing(string answer, LcAccInterfaceSaveAsDialogResult expected)
        {
            var doc = Document.FromJson(new JObject { ["models"] = new JArray(new JObject { ["fileName"] = ModelUrl(0) }) }.ToString());
            Application.OpenDocument(doc);
            // onLocal and onCancel each close the page without saving.
            AnswerPage(answer);

            Assert.Equal(expected, doc.SaveAsAcc(out var saved));
            Assert.Equal(LcAccInterfaceSaveResult.kCancelled, saved);
            // No aggregate is attached when nothing was saved.
            Assert.Null(doc.Aggregate);
        }

        [Fact]
        public void Open_DeletedAggregate_IsReported()
        {
            var url = $"nwacc://adsk/v1/region/any/account/{_w["accountId"]}/project/{_w["projectId"]}/folder/{_w["folderUrn"]}/aggregate/a9b8c7d6-8888-4f00-a000-00000000a802/Old%20view.nwfacc";
            // The answer is set up before OpenAccAggregate, which blocks while the box is shown;
            // "No" declines keeping the view locally.
            var message = AnswerMessageBox("No");

            Assert.Equal(LcAccInterfaceOpenResult.kDocumentDeleted, Document.NewFile().OpenAccAggregate(url));
            Assert.Equal("This view has been deleted from the cloud. Keep working on it locally?", message[0]);
        }

        [Fact]
        public void Open_AtAVersion_GivesThatVersionsModels_AndNoNwf()
        {
            var url = $"nwacc://adsk/v1/region/any/account/{_w["accountId"]}/project/{_w["projectId"]}/folder/{_w["folderUrn"]}/aggregate/a9b8c7d6-8888-4f00-a000-00000000a801/My%20coordination%20view.nwfacc";
            var doc = Document.NewFile();

            // Opening at version 1 gives the aggregate as it was then: one model, and NWF version
            // 0 with no NWF file.
            Assert.Equal(LcAccInterfaceOpenResult.kOk, doc.OpenAccAggregate(url, 1));

            Assert.Equal(new[] { ModelUrl(0) }, doc.Models.Select(m => m.FileName));
            Assert.Equal((1, 0), (doc.Aggregate.AggregateVersion, doc.Aggregate.NwfVersion));
            Assert.Null(doc.NwfFile);
        }

        [Fact]
        public void Open_NwfOfANewerFormat_IsRefused()
        {
            var url = SaveAsNew(fileVersion: 455).Aggregate.Url;
            var versions = LcOpDBExtensions.FileVersions;
            // With the first known file version dropped, the saved view's format counts as newer
            // than this host reads.
            LcOpDBExtensions.FileVersions = versions.Skip(1).ToList();
            try
            {
                // The box is answered with OK; the open then fails and loads no models.
                var message = AnswerMessageBox("OK");
                var doc = Document.NewFile();

                Assert.Equal(LcAccInterfaceOpenResult.kFailed, doc.OpenAccAggregate(url));
                Assert.Equal("This view was saved by release 2027 of the host and cannot be opened.", message[0]);
                Assert.Equal(0, doc.Models.Count);
            }
            finally
            {
                // FileVersions is global, so the full list is restored for later tests.
                LcOpDBExtensions.FileVersions = versions;
            }
        }
    }
}

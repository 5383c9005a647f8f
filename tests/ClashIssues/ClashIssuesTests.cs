// Tests of clash issues (J6) through the plug-ins as the host joins them: the host runs the
// clash-result action plug-ins on results of a document holding the world's two models (by their
// nwbim360 URLs) and a local model; the page's side calls the host object; the cloud stand-in runs
// in-process (NWI_API_HOST pointing at it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Plugins;
using CloudServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvotor.Nwi.Common;
using Xunit;
using Application = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// Tests in the "host" collection share one host, one document and one page, and xUnit runs a
    /// collection's tests one at a time. Anything one test leaves behind (idle work, linked issues,
    /// pane state) can therefore reach the next test.
    /// </summary>
    [Collection("host")]
    public class ClashIssuesTests
    {
        /// <summary>
        /// Ids of the two clash-result action plug-ins that Run hands to ClashResultActions.Run.
        /// Create posts create_issues to the page; Select posts select_pushpin.
        /// </summary>
        const string Create = "Nwi.CreateClashIssuesPlugin.ADSK";
        const string Select = "Nwi.SelectClashIssuePlugin.ADSK";
        /// <summary>
        /// Guid of the document's single clash test. ClashIssue puts it into every assignedClash,
        /// and issues created from its results carry it as clashTestId.
        /// </summary>
        const string TestId = "3c1d5e7f-8888-4a00-b000-00000000c0de";
        /// <summary>
        /// Maps host status names to issue statuses and is passed with every addClashIssues and
        /// updateClashIssue call. Read in reverse, open gives Active and draft gives New, while
        /// closed, shared by two names, comes back as Approved in the update test.
        /// </summary>
        const string StatusMap = "{\"new\":\"draft\",\"active\":\"open\",\"reviewed\":\"pending\",\"approved\":\"closed\",\"resolved\":\"closed\"}";
        /// <summary>
        /// Result guids differ only in the last digit. The results here are numbered 1 to 4, so
        /// ResultId(3) ends in 000000000003, filling the twelve-digit last group. Description and
        /// ClashIssue both use it, which is how an issue names its result.
        /// </summary>
        static string ResultId(int n) => $"3c1d5e7f-8888-4a00-b000-00000000000{n}";

        /// <summary>
        /// The server's shared world: account, project, model set, the two models, and the clash
        /// groups whose issue ids fill _issueIds.
        /// </summary>
        readonly JObject _world;
        readonly string[] _issueIds;
        /// <summary>
        /// The pane's page as it was when the constructor ran; a test that closes the pane must
        /// take the new page from CoreWebView2.Latest instead.
        /// </summary>
        readonly CoreWebView2 _page;
        /// <summary>
        /// Clash data of the opened document, used to find results by name and to edit their status
        /// as a host user would.
        /// </summary>
        readonly DocumentClashTests _clash;

        /// <summary>Signs in, opens the document, shows the pane, the page says Ready and fills the model store.</summary>
        public ClashIssuesTests()
        {
            _world = CloudServer.Shared.World;
            _issueIds = _world["clashGroups"].Select(g => (string)g["issueId"]).ToArray();
            Application.Gui.SignIn("tester");
            Application.OpenDocument(Document.FromJson(Description()));
            _clash = Application.MainDocument.GetClash().TestsData;
            // The button is pressed only when it is not already checked, so a pane an earlier test
            // left open stays as it is.
            if (!Application.Plugins.CanExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER").IsChecked) Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER");
            // Taken only after the pane is shown, so Latest is this pane's page.
            _page = CoreWebView2.Latest;
            // The page reports Ready before anything is asked of it, then asks for the models so
            // the host fills its model store; both calls block until the host answers.
            Call("setStatus", "Ready").Wait();
            Call("getModels").Wait();
        }

        /// <summary>
        /// Builds the nwbim360 URL of world model 0 or 1, using the project id as the container
        /// too. The document's model file names come from it, and tests expect a pin's modelId to
        /// be "id-for-" followed by this text.
        /// </summary>
        string Url(int model) => new ModelUrl
        {
            Host = Host.Production,
            Account = (Guid)_world["accountId"],
            Project = (Guid)_world["projectId"],
            Container = (Guid)_world["projectId"],
            ModelSet = (Guid)_world["modelSetId"],
            LineageUrn = (string)_world["models"][model]["lineageUrn"],
            ViewableName = (string)_world["models"][model]["viewableName"],
        }.ToString();

        /// <summary>The world's two models as SVF models (items with LMV ids) and a local model; a test pairing their items.</summary>
        string Description()
        {
            // Items with an svfId carry the LcSvfProperty object holding their LMV id and external
            // id; items without one, like those on the local model, get empty properties. The
            // point (x, 0, 10) spaces items along x, so Wall W3 sits at (8, 0, 10), where the
            // highlighting test puts its pin.
            JObject Item(string name, int id, int? svfId, double x) => new JObject
            {
                ["name"] = name, ["id"] = id, ["point"] = new JArray(x, 0, 10),
                ["properties"] = svfId == null ? new JObject() : new JObject { ["LcSvfProperty"] = new JObject { ["svf:object_id"] = svfId, ["svf:external_id"] = name } },
            };
            // Each result starts as New, has its centre at (n, 0, 10), and names its two items by
            // display name.
            JObject Result(int n, string item1, string item2) => new JObject
            {
                ["name"] = "Clash" + n, ["guid"] = ResultId(n), ["status"] = "New", ["center"] = new JArray(n, 0, 10), ["item1"] = item1, ["item2"] = item2,
            };
            // Clash1 pairs Wall W1 (LMV id 1, model 0) with Beam B1 (LMV id 2, model 1), and
            // Clash2 pairs W3 (4) with B2 (3). Clash3 pairs W2 (2) with B1 again. Clash4 pairs two
            // local items that have no LMV ids.
            return new JObject
            {
                ["units"] = "Feet",
                ["camera"] = new JObject { ["position"] = new JArray(60, -60, 45), ["target"] = new JArray(10, 5, 10), ["up"] = new JArray(0, 0, 1) },
                ["models"] = new JArray(
                    new JObject { ["fileName"] = Url(0), ["creator"] = "lcodpldsvf", ["items"] = new JArray(Item("Wall W1", 101, 1, 2), Item("Wall W2", 102, 2, 4), Item("Wall W3", 103, 4, 8)) },
                    new JObject { ["fileName"] = Url(1), ["creator"] = "lcodpldsvf", ["items"] = new JArray(Item("Beam B1", 201, 2, 12), Item("Beam B2", 202, 3, 18)) },
                    new JObject { ["fileName"] = "/home/user/models/Site.nwc", ["items"] = new JArray(Item("Fence F1", 301, null, 30), Item("Gate G1", 302, null, 31)) }),
                ["clashTests"] = new JArray(new JObject
                {
                    ["name"] = "Arch vs Struct", ["guid"] = TestId,
                    ["results"] = new JArray(Result(1, "Wall W1", "Beam B1"), Result(2, "Wall W3", "Beam B2"), Result(3, "Wall W2", "Beam B1"), Result(4, "Fence F1", "Gate G1")),
                }),
            }.ToString();
        }

        /// <summary>
        /// Each argument is serialized to JSON on its own, so a string arrives quoted:
        /// Call("setStatus", "Ready") passes "\"Ready\"". A JSON text argument is likewise sent as
        /// one JSON string holding that text.
        /// </summary>
        Task<object> Call(string method, params object[] args) =>
            _page.CallHostObjectMethodAsync("HostObject", method, args.Select(a => JsonConvert.SerializeObject(a)).ToArray());

        /// <summary>
        /// Builds the JSON array text that addClashIssues takes, one ClashIssue per tuple;
        /// (_issueIds[0], 1, "open") links the world's first issue to Clash1 with status open.
        /// </summary>
        static string ClashIssues(params (string IssueId, int Result, string Status)[] issues) => JsonConvert.SerializeObject(issues.Select(i => ClashIssue(i.IssueId, i.Result, i.Status)));

        /// <summary>
        /// The label is the status in upper case and the colour is fixed, so tests can predict the
        /// ExternalLink the host builds from them.
        /// </summary>
        static JObject ClashIssue(string issueId, int result, string status) => new JObject
        {
            ["assignedClash"] = new JObject { ["issueId"] = issueId, ["clashTestId"] = TestId, ["clashResultId"] = ResultId(result) },
            ["issue"] = new JObject { ["status"] = new JObject { ["status"] = status, ["label"] = status.ToUpperInvariant(), ["color"] = "#FF8000" } },
        };

        /// <summary>
        /// Looks a result up by the display name Description gave it, so n is 1 to 4.
        /// </summary>
        IClashResult Result(int n) => (IClashResult)_clash.FindResult("Clash" + n);

        /// <summary>Runs a clash-result action plug-in on results, answering any message box it shows; the messages posted to the page and the boxes' texts.</summary>
        (List<JObject> Posted, List<string> Boxes) Run(string plugin, DialogResult answer, params int[] results) =>
            Run(plugin, answer, results.Select(n => (SavedItem)Result(n)).ToArray());

        (List<JObject> Posted, List<string> Boxes) Run(string plugin, DialogResult answer, params SavedItem[] items)
        {
            // Messages already posted are counted and skipped, so only this run's messages come
            // back, each parsed as a JObject.
            var before = _page.PostedMessages.Count;
            var boxes = Answering(answer, () => ClashResultActions.Run(plugin, items));
            return (_page.PostedMessages.Skip(before).Select(JObject.Parse).ToList(), boxes);
        }

        /// <summary>Does something, answering any message box it shows; the boxes' texts.</summary>
        static List<string> Answering(DialogResult answer, Action action)
        {
            var boxes = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // A WinForms timer ticks through this thread's message loop, so ticks arrive
                    // while a modal box is pumping messages during action. The last open form
                    // whose type is named MessageBoxForm is the box now showing; ToList copies
                    // OpenForms before searching it.
                    var box = System.Windows.Forms.Application.OpenForms.OfType<Form>().ToList().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null) return;
                    // The box text is read from the private msgbox_text field by reflection.
                    // Setting DialogResult then closes the modal box with the given answer, which
                    // ends its loop and lets action go on.
                    boxes.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                    box.DialogResult = answer;
                };
                timer.Start();
                // The action runs on this thread inside the using block, so the timer is disposed
                // as soon as the action returns and no later box is answered.
                action();
            }
            return boxes;
        }

        [Fact]
        public void CreateFromOneResult_PostsOneCreateIssuesMessage_WithPushPinScreenshotDocumentsAndSvf2Ids()
        {
            // Clash1's two items are both on cloud models, so no box is expected.
            var (posted, boxes) = Run(Create, DialogResult.OK, 1);

            Assert.Empty(boxes);
            var message = posted.Single();
            Assert.Equal("create_issues", (string)message["type"]);
            var issue = (JObject)message["issuesData"].Single();
            Assert.Equal((TestId, ResultId(1)), ((string)issue["clashTestId"], (string)issue["clashResultId"]));
            // The title joins the test and result names with " - ". The pin lands on item1, Wall
            // W1, which is named by its LMV id 1 on model 0.
            Assert.Equal(("Arch vs Struct - Clash1", "Wall W1", 1, "id-for-" + Url(0)),
                ((string)issue["pushPinData"]["title"], (string)issue["pushPinData"]["objectName"], (int)issue["pushPinData"]["objectId"], (string)issue["pushPinData"]["modelId"]));
            Assert.NotNull((string)issue["pushPinData"]["screenShotDataId"]);
            // Both cloud models' lineage urns are listed, in document order.
            Assert.Equal(new[] { (string)_world["models"][0]["lineageUrn"], (string)_world["models"][1]["lineageUrn"] }, issue["clashDocuments"].Select(d => (string)d["urn"]));
            // LMV ids 1 and 2 map to the SVF2 ids of the world's id maps.
            Assert.Equal("0 101 1 7", string.Join(" ", issue["clashInstances"].Single().Values().Select(v => (string)v)));
        }

        [Fact]
        public void CreateFromAResultUnderNoTest_PostsItsIssueWithoutATestId()
        {
            // A detached copy of Clash1: its parent chain holds no clash test.
            var (posted, boxes) = Run(Create, DialogResult.OK, ((SavedItem)Result(1)).CreateCopy());

            Assert.Empty(boxes);
            var issue = (JObject)posted.Single()["issuesData"].Single();
            // With no test above it, the issue has a null clashTestId and its title is the result
            // name alone.
            Assert.Equal(((string)null, ResultId(1), "Clash1"), ((string)issue["clashTestId"], (string)issue["clashResultId"], (string)issue["pushPinData"]["title"]));
        }

        [Theory]
        [InlineData(Create, "create_issues")]
        [InlineData(Select, "select_pushpin")]
        public async Task RunWhileThePaneIsClosed_WaitsForItsNewPageToBeReady(string plugin, string type)
        {
            // The issue is linked first so that Select has a pin to select for Clash1.
            await Call("addClashIssues", ClashIssues((_issueIds[0], 1, "open")), StatusMap);
            // Unloading the dock-pane plug-in closes the pane along with its page, so the action
            // plug-in has to open a new one.
            Application.Plugins.FindPlugin("Nwi.BrowserDockPanePlugin.JALRANIX").UnloadPlugin();

            // The plug-in shows the pane; its new page is Waiting before it is Ready.
            var boxes = Run(plugin, DialogResult.OK, 1).Boxes;
            var page = CoreWebView2.Latest;
            Assert.NotSame(_page, page);
            // The statuses go to the new page inside Answering, so any box shown while the plug-in
            // waits is answered too; the message is expected only after the page says Ready.
            boxes.AddRange(Answering(DialogResult.OK, () =>
            {
                foreach (var status in new[] { "Waiting", "Ready" })
                    page.CallHostObjectMethodAsync("HostObject", "setStatus", JsonConvert.SerializeObject(status)).Wait();
            }));

            Assert.Empty(boxes);
            Assert.Contains(type, page.PostedMessages.Select(m => (string)JObject.Parse(m)["type"]));
        }

        [Theory]
        [InlineData(11, "Create issues for 11 clash results?")]
        [InlineData(101, "Issues can be created for at most 100 clash results at a time.")]
        public void CreateFromManyResults_AsksAboveTen_RefusesAboveAHundred(int count, string box)
        {
            // Repeating one result is enough because repeats count toward the total. With 11
            // results the confirmation box appears and is answered No, so nothing is posted; with
            // 101 the refusal appears without asking.
            var (posted, boxes) = Run(Create, DialogResult.No, Enumerable.Repeat(1, count).ToArray());

            Assert.Equal(box, boxes.Single());
            Assert.Empty(posted);
        }

        [Fact]
        public void CreateFromAResultOnLocalModels_SaysUnsupportedModel_AndPostsNothing()
        {
            // Clash4's items are both on the local Site model, which has no LMV ids.
            var (posted, boxes) = Run(Create, DialogResult.OK, 4);

            Assert.Equal("Issues can only be created for clashes on cloud models.", boxes.Single());
            Assert.Empty(posted);
        }

        [Fact]
        public async Task SelectLinkedResult_SelectsItsIssuesPushPin_AndAnUnlinkedOne_SaysItHasNoIssue()
        {
            // Only Clash1 is linked, to the world's first issue.
            await Call("addClashIssues", ClashIssues((_issueIds[0], 1, "open")), StatusMap);

            var linked = Run(Select, DialogResult.OK, 1);
            // Clash3 shares Beam B1 with Clash1 yet has no issue, so a link follows the result
            // guid, not the result's items.
            var unlinked = Run(Select, DialogResult.OK, 3);

            // The message is compared as text, so it must hold exactly these two keys in this
            // order.
            Assert.Equal(new JObject { ["pushPinId"] = _issueIds[0], ["type"] = "select_pushpin" }.ToString(), linked.Posted.Single().ToString());
            Assert.Empty(linked.Boxes);
            Assert.Equal("This clash result has no issue.", unlinked.Boxes.Single());
            Assert.Empty(unlinked.Posted);
        }

        [Fact]
        public async Task PageLinksIssues_SetsStatusesThroughTheMap_AndLinks_ThenUpdatesOne()
        {
            // The answer is a nested JSON array. Its single inner array holds only Clash1's issue,
            // with the result's display name added under clash.
            var added = JArray.Parse((string)await Call("addClashIssues", ClashIssues((_issueIds[0], 1, "open"), (_issueIds[1], 2, "draft")), StatusMap));

            // Clash2 is New already ("draft"): only Clash1 changed.
            Assert.Equal(ResultId(1), (string)added.Single().Single()["assignedClash"]["clashResultId"]);
            Assert.Equal("Clash1", (string)added[0][0]["clash"]["clashResultDisplayName"]);
            // Through StatusMap, open becomes Active and draft becomes New, which Clash2 already
            // was.
            Assert.Equal((ClashResultStatus.Active, ClashResultStatus.New), (Result(1).Status, Result(2).Status));
            // The link shows the label and then the colour #FF8000 as red, green and blue
            // fractions: 255/255 = 1, 128/255 ≈ 0.502, and 0.
            Assert.Equal("OPEN (1, 0.502, 0)", Result(1).ExternalLink.ToString());

            // ClashIssue(...).ToString() is JSON text that Call serializes again, so the host
            // receives a JSON string holding the issue.
            var updated = JArray.Parse((string)await Call("updateClashIssue", ClashIssue(_issueIds[0], 1, "closed").ToString(), StatusMap));

            Assert.Single(updated.Single());
            // closed is the target of both approved and resolved; the host picks Approved, and the
            // label follows as CLOSED.
            Assert.Equal((ClashResultStatus.Approved, "CLOSED"), (Result(1).Status, Result(1).ExternalLink.Label));
            // Selecting by issue id makes the linked result, Clash2, the current issue.
            await Call("selectClashIssue", _issueIds[1]);
            Assert.Same(Result(2), ClashCurrentIssue.CurrentIssue);

            // An issue whose result the document no longer holds changes nothing.
            Assert.Equal("[]", (string)await Call("updateClashIssue", ClashIssue(_issueIds[1], 9, "closed").ToString(), StatusMap));
        }

        [Fact]
        public async Task HostChangesALinkedResultsStatus_SendsUpdateClashIssuesOnIdle()
        {
            Application.RaiseIdle(); // idle work earlier tests left (a page refresh after their model changes) is done first
            // Clash2 is linked; Clash3 is not.
            await Call("addClashIssues", ClashIssues((_issueIds[1], 2, "draft")), StatusMap);
            var before = _page.PostedMessages.Count;

            // Both results change status, but the page is told only when the host next goes idle.
            _clash.TestsEditResultStatus(Result(2), ClashResultStatus.Resolved, new Assignee());
            _clash.TestsEditResultStatus(Result(3), ClashResultStatus.Resolved, new Assignee());
            Application.RaiseIdle();

            // A single message covers both edits and holds only the linked Clash2. Its status is
            // the host's name, resolved, not closed from StatusMap.
            var message = JObject.Parse(_page.PostedMessages.Skip(before).Single());
            Assert.Equal("update_clash_issues", (string)message["type"]);
            Assert.Equal($"{_issueIds[1]} resolved", string.Join(" ", message["issuesData"].Single().Values().Select(v => (string)v)));
        }

        [Fact]
        public async Task RefreshHighlighting_ThenSelectAnIssuesPushPin_IsolatesItsClashsTwoSidesInTheOptionColours()
        {
            // Highlighting is refreshed for every world issue, at model set version 2, before any
            // pin exists.
            await Call("refreshClashHighlighting", new JObject
            {
                ["projectId"] = _world["projectId"], ["modelSetId"] = _world["modelSetId"], ["modelSetVersion"] = 2, ["issueIds"] = new JArray(_issueIds),
            }.ToString());
            // The second issue's pin sits on model 0 at (8, 0, 10), the point of Wall W3.
            await Call("addPushPins", new JArray(new JObject
            {
                ["identifier"] = _issueIds[1], ["modelId"] = "id-for-" + Url(0), ["location"] = new JArray(8, 0, 10), ["eye"] = new JArray(40, -40, 30),
                ["target"] = new JArray(8, 0, 10), ["up"] = new JArray(0, 0, 1), ["worldUpVector"] = new JArray(0, 0, 1), ["aspectRatio"] = 1.333, ["fieldOfView"] = 60,
            }).ToString());

            await Call("selectPushPin", _issueIds[1]);

            // The isolate tool of the document state records which items were isolated and in
            // which colour.
            var isolate = ((LcOpKernelEx)Application.MainDocument.State).GetIsolateTool();
            Assert.True(isolate.IsIsolating);
            // The group of the second issue pairs LMV id 103 of the first document with 202 of the second; the push pin's model is the first.
            Assert.Equal(new[] { ($"{Options.Instance.ClashHighlightingPrimaryColor}", "Wall W3"), ($"{Options.Instance.ClashHighlightingSecondaryColor}", "Beam B2") },
                isolate.Selections.Select(s => (s.Item2.ToString(), string.Join(",", s.Item1.Select(i => i.DisplayName)))));
        }
    }
}

// Tests of the issues page's push pins (J5) through the plug-ins: the page's host-object calls, and
// clicks and drags in view pixels through the host stand-in's view to the pin tool and input
// plug-ins. The cloud stand-in runs in-process (NWI_API_HOST) so that getModels makes the world's
// model an issue model.
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Pelvotor.Api;
using CloudServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvotor.Nwi.Common;
using Xunit;

namespace Pelvotor.Nwi.Plugins.Tests
{
    [Collection("host")]
    public class PushpinsTests
    {
        /// <summary>
        /// Fixed pin identifiers, so messages and overlay circles can be matched to pins.
        /// </summary>
        const string Pin1 = "5a5a0000-0000-4000-8000-000000000001";
        const string Pin2 = "5a5a0000-0000-4000-8000-000000000002";
        readonly string _nwd;
        readonly string _rvt;

        public PushpinsTests(HostFixture host)
        {
            var w = CloudServer.Shared.World;
            // The world's Structure model, an NWD of the model set, by its ACC URL.
            _nwd = new ModelUrl
            {
                Account = (Guid)w["accountId"], Project = (Guid)w["projectId"], ModelSet = (Guid)w["modelSetId"],
                LineageUrn = (string)w["models"][1]["lineageUrn"], ViewableName = (string)w["models"][1]["viewableName"], FileName = "Structure.nwd",
            }.ToAccUrl();
            // The same model by its ACC URL naming its design file: neither an SVF model nor an NWD or NWC.
            _rvt = _nwd.Replace("Structure.nwd", (string)w["models"][1]["fileName"]);
        }

        /// <summary>
        /// Read each time it is used, so it follows the document that Open put in place.
        /// </summary>
        static View View => Application.MainDocument.ActiveView;

        /// <summary>
        /// Each argument is serialized to JSON, so a string arrives quoted and an array arrives as
        /// a JSON array.
        /// </summary>
        static Task<object> Page(string method, params object[] args) =>
            CoreWebView2.Latest.CallHostObjectMethodAsync("HostObject", method, args.Select(a => JsonConvert.SerializeObject(a)).ToArray());

        /// <summary>The NWD (Column C1 above Slab S1) and a local file (Shed), the pane shown, the page's models got and its pins cleared.</summary>
        async Task Open(string fileName = null)
        {
            // Read as x, y, width and height, the pick boxes below fit the clicks: (400, 272) lies
            // in both the column's and the slab's box, (450, 370) only in the slab's, (630, 90) in
            // the shed's, and (60, 60) in none.
            Application.Gui.SignIn("tester");
            Application.OpenDocument(Document.FromJson(new JObject
            {
                ["camera"] = JObject.Parse("{ 'position': [22, -22, 14], 'target': [0, 0, 0], 'up': [0, 0, 1] }"),
                ["models"] = JArray.Parse($@"[
                    {{ 'fileName': '{fileName ?? _nwd}', 'items': [
                        {{ 'name': 'Column C1', 'pick': [385, 242, 30, 60], 'point': [0, 0, 2] }},
                        {{ 'name': 'Slab S1', 'pick': [220, 255, 360, 150], 'point': [3, -3, 0] }} ] }},
                    {{ 'fileName': '/home/user/Site.nwc', 'items': [ {{ 'name': 'Shed', 'pick': [600, 60, 60, 60], 'point': [10, 10, 0] }} ] }} ]"),
            }.ToString()));
            // The pane is shown only when it is not shown yet, since the command toggles it.
            if (!Application.Plugins.CanExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER").IsChecked) Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER");
            await Page("getModels");
            // Clears pins that an earlier test may have left, so PinsDrawn starts at zero.
            await Page("clearPushPins");
        }

        /// <summary>
        /// Button 1 is the default; button 2 is used as the right button below.
        /// </summary>
        static void Click(int x, int y, ushort button = 1)
        {
            View.MouseDown(x, y, button);
            View.MouseUp(x, y, button);
        }

        /// <summary>
        /// Waits at most 5 seconds and then returns the call itself, without awaiting it, so the
        /// caller can read IsCanceled without a cancelled task throwing.
        /// </summary>
        static async Task<Task<object>> Within(Task<object> call)
        {
            await Task.WhenAny(call, Task.Delay(5000));
            return call;
        }

        /// <summary>
        /// modelId is "id-for-" plus the first model's file name, matching the ids the page's calls
        /// return; the camera values match the one that Open sets.
        /// </summary>
        static string Pins(params (string id, double[] location)[] pins) => JsonConvert.SerializeObject(pins.Select(p => new JObject
        {
            ["identifier"] = p.id, ["modelId"] = "id-for-" + Application.MainDocument.Models[0].FileName, ["location"] = new JArray(p.location),
            ["eye"] = new JArray(22, -22, 14), ["target"] = new JArray(0, 0, 0), ["up"] = new JArray(0, 0, 1), ["fieldOfView"] = 60, ["aspectRatio"] = 1.3333,
        }));

        /// <summary>
        /// Rounded to 6 places so that tiny floating-point differences don't fail exact array
        /// equality.
        /// </summary>
        static double[] Rounded(Point3D p) => new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v, 6)).ToArray();
        static double[] Rounded(JToken a) => a.ToObject<double[]>().Select(v => Math.Round(v, 6)).ToArray();

        /// <summary>How many pins the overlay draws (circles grouped by centre).</summary>
        static int PinsDrawn() => View.RenderOverlay().Operations.Where(o => o.StartsWith("circle ")).Select(o => o.Substring(0, o.IndexOf(" r="))).Distinct().Count();

        [Fact]
        public async Task CreatePushPin_AClickOnAnIssueModelItem_ReturnsItsLocationAndModel_WhileOtherClicksKeepWaiting()
        {
            await Open();
            // The call stays pending until a click ends it.
            var call = Page("createPushPin");

            Click(60, 60);   // empty space
            Click(630, 90);  // the local file's Shed
            // Neither a click on empty space nor a click on the local file's item ends the call.
            Assert.False(call.IsCompleted);
            // Picked before the click to get the expected point; the column is the item reported
            // there, although the slab's box also holds this point.
            var picked = View.PickItemFromPoint(400, 272);
            Click(400, 272);

            var pin = JObject.Parse((string)(await Within(call)).Result);
            Assert.Equal(("id-for-" + _nwd, "Column C1"), ((string)pin["modelId"], (string)pin["objectName"]));
            Assert.Equal(Rounded(picked.Point), Rounded(pin["location"]));
            // The pin's eye is the camera position that Open set.
            Assert.Equal(new double[] { 22, -22, 14 }, Rounded(pin["eye"]));
        }

        [Fact]
        public async Task CreatePushPin_AClickOnAnIssueModelOfUnknownType_ReturnsItsLocationWithoutObjectIds()
        {
            await Open(_rvt);
            var call = Page("createPushPin");

            Click(400, 272);

            var pin = JObject.Parse((string)(await Within(call)).Result);
            // For a model of unknown type the pin has no object name, and its objectId is 0.
            Assert.Equal(("id-for-" + _rvt, (string)null, 0), ((string)pin["modelId"], (string)pin["objectName"], (int)pin["objectId"]));
            Assert.Equal(Rounded(View.PickItemFromPoint(400, 272).Point), Rounded(pin["location"]));
        }

        [Theory]
        [InlineData("cancelPushPin", Tool.Select)]
        [InlineData("right button", Tool.Select)]
        [InlineData("another tool", Tool.Orbit)]
        public async Task CreatePushPin_EndedByCancelAnotherButtonOrTool_CompletesThePagesCall_AndKeepsAChosenTool(string end, Tool tool)
        {
            await Open();
            // The pin tool follows the tool of the main document it is loaded with: loaded with this one.
            var record = Application.Plugins.FindPlugin("Nwi.PushpinToolPlugin.ADSK");
            // Unloaded and loaded again so the pin tool attaches to the document that Open just
            // put in place.
            record.UnloadPlugin();
            record.LoadPlugin();
            var call = Page("createPushPin");

            if (end == "cancelPushPin") await Page("cancelPushPin");
            else if (end == "right button") Click(400, 272, 2);
            else Application.MainDocument.Tool.Set(Tool.Orbit);

            // Each way of ending must cancel the page's call rather than leave it pending or
            // complete it with a result.
            Assert.True((await Within(call)).IsCanceled);
            // After cancelPushPin or the right button the tool goes back to Select; when another
            // tool was chosen, Orbit stays.
            Assert.Equal(tool, Application.MainDocument.Tool.Value);
        }

        [Fact]
        public async Task DraggingTheActivePin_SendsUpdatePushpinWithTheMovedLocation()
        {
            await Open();
            await Page("addPushPins", Pins((Pin1, new double[] { 0, 0, 2 })));
            await Page("selectPushPin", Pin1);
            // Counts the messages posted so far, so that only messages from this drag are
            // examined.
            var posted = CoreWebView2.Latest.PostedMessages.Count;

            View.MouseDown(400, 271);
            // Four steps with integer division: (412, 295), (425, 320), (437, 345), (450, 370),
            // ending where the mouse is released.
            for (int i = 1; i <= 4; i++) View.MouseDrag(400 + 50 * i / 4, 271 + 99 * i / 4);
            View.MouseUp(450, 370);

            // Single requires exactly one update_pushpin from the drag.
            var update = CoreWebView2.Latest.PostedMessages.Skip(posted).Select(JObject.Parse).Single(m => (string)m["type"] == "update_pushpin");
            // The pin was dropped on the slab, so its object becomes Slab S1.
            Assert.Equal((Pin1, "Slab S1"), ((string)update["pushPinId"], (string)update["pushPinData"]["objectName"]));
            Assert.Equal(Rounded(View.PickItemFromPoint(450, 370).Point), Rounded(update["pushPinData"]["location"]));
        }

        [Fact]
        public async Task RemoveAndClear_LeaveNoPins()
        {
            await Open();
            await Page("addPushPins", Pins((Pin1, new double[] { 0, 0, 2 }), (Pin2, new double[] { 3, -3, 0 })));
            // Two pins at two distinct centres.
            Assert.Equal(2, PinsDrawn());

            await Page("removePushPin", Pin2);
            Assert.Equal(1, PinsDrawn());
            await Page("clearPushPins");
            Assert.Equal(0, PinsDrawn());
        }
    }
}

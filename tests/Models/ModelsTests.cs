// Tests of the issues page's models (J1): the page's getModels through the plug-ins, with the cloud
// stand-in in-process (NWI_API_HOST pointing at it) and the connector stand-in answering from a
// file naming one .nwd of the world's project; and AdminService's fallbacks.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.DesktopConnector.API;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using CloudServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using Pelvotor.Nwi.Common;
using Xunit;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// Writes, once for the test class, the file DesktopConnectorService reads its drives and items
    /// from. It holds one drive and one item at NwdPath whose hub, project, version, item and
    /// parent properties carry the world's account, project, model 1 and folder, so opening that
    /// path yields a record of the world's model 1.
    /// </summary>
    public sealed class ModelsFixture : IDisposable
    {
        /// <summary>
        /// Must match the item's workspacePath written below; GetModels_ThreeModels opens a
        /// document model by this exact path.
        /// </summary>
        public const string NwdPath = "/dc/Docs/Project/Structure.nwd";

        public CloudServer Cloud { get; } = CloudServer.Shared;

        public ModelsFixture()
        {
            var w = Cloud.World;
            // A fixed name in the temp folder: each run overwrites it, and Dispose leaves it in
            // place.
            DesktopConnectorService.DataFile = Path.Combine(Path.GetTempPath(), "nwi-models-connector.json");
            // The hub and project properties put "b." before the world's GUIDs, while the version
            // and item URNs are copied as they are from model 1.
            File.WriteAllText(DesktopConnectorService.DataFile, new JObject
            {
                ["drives"] = new JArray(new JObject
                {
                    ["id"] = "d1", ["driveType"] = "Autodesk.DataSourceType.BIMDocs", ["workspacePath"] = "/dc/Docs",
                    ["propertyDefinitions"] = new JArray("ForgeHubId", "ForgeProjectId", "ForgeVersionId", "ForgeItemId", "ForgeParentId"),
                }),
                ["items"] = new JArray(new JObject
                {
                    ["id"] = "i1", ["driveId"] = "d1", ["workspacePath"] = NwdPath,
                    ["properties"] = new JObject
                    {
                        ["ForgeHubId"] = "b." + w["accountId"], ["ForgeProjectId"] = "b." + w["projectId"],
                        ["ForgeVersionId"] = w["models"][1]["versionUrn"], ["ForgeItemId"] = w["models"][1]["lineageUrn"], ["ForgeParentId"] = w["folderUrn"],
                    },
                }),
            }.ToString());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Shares the "host" collection, so xUnit runs these tests one at a time against the same
    /// Application and host log as the other host tests.
    /// </summary>
    [Collection("host")]
    public class ModelsTests : IClassFixture<ModelsFixture>
    {
        readonly HostFixture _host;
        readonly JObject _world;
        readonly string _secondModelSet;

        public ModelsTests(HostFixture host, ModelsFixture models)
        {
            _host = host;
            _world = models.Cloud.World;
            // The first entry of the server's modelsets.json serves as a model set other than the
            // world's one, which the two-set test depends on.
            _secondModelSet = (string)models.Cloud.ReadData("models/modelsets.json")[0]["modelSetId"];
        }

        /// <summary>
        /// Builds the same kind of URL the file protocol opens, with the project as its container;
        /// a null viewId gives a URL with no view.
        /// </summary>
        string Url(string modelSetId, int model, Guid? viewId = null) => new ModelUrl
        {
            Host = Host.Production,
            Account = (Guid)_world["accountId"],
            Project = (Guid)_world["projectId"],
            Container = (Guid)_world["projectId"],
            ModelSet = Guid.Parse(modelSetId),
            LineageUrn = (string)_world["models"][model]["lineageUrn"],
            ViewableName = (string)_world["models"][model]["viewableName"],
            ViewId = viewId,
        }.ToString();

        /// <summary>Signs in, opens a document of the given files, shows the pane and calls the page's getModels.</summary>
        static async Task<JObject> GetModels(params string[] fileNames)
        {
            Application.Gui.SignIn("tester");
            // Each document model carries only its fileName, so everything in the records has to
            // come from the file name alone.
            Application.OpenDocument(Document.FromJson(new JObject { ["models"] = new JArray(fileNames.Select(f => new JObject { ["fileName"] = f })) }.ToString()));
            // Runs the ribbon command only when it is unchecked, so the pane ends up shown whether
            // or not an earlier test left it open.
            if (!Application.Plugins.CanExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER").IsChecked) Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_BROWSER");
            // Calls getModels on the page's HostObject through the latest CoreWebView2 and parses
            // the returned string as the collection JSON.
            return JObject.Parse((string)await CoreWebView2.Latest.CallHostObjectMethodAsync("HostObject", "getModels"));
        }

        /// <summary>The shared store's record of a main-document model (the application object is internal).</summary>
        static ModelRecord Record(int model)
        {
            // Finds BrowserApplication through WatcherPlugin's assembly, takes its static
            // Instance, then calls GetModelRecord with the main document's model at that index. A
            // null result means no record was stored, which the unknown-set test checks.
            var type = typeof(WatcherPlugin).Assembly.GetType("Pelvotor.Nwi.Plugins.BrowserApplication");
            var app = type.GetProperty("Instance").GetValue(null);
            return (ModelRecord)type.GetMethod("GetModelRecord", new[] { typeof(Model) }).Invoke(app, new object[] { Application.MainDocument.Models[model] });
        }

        [Fact]
        public async Task GetModels_ThreeModels_ListsTheModelSetModel_WithEachModelsRecordFromItsProvider()
        {
            var view = (Guid)_world["viewId"];
            // Three models, one of each kind: a model-set URL with a view, the connector's .nwd
            // path and a local .nwc path.
            var collection = await GetModels(Url((string)_world["modelSetId"], 0, view), ModelsFixture.NwdPath, "/home/user/Site.nwc");

            // The error field is present as a JSON null rather than missing.
            Assert.Equal(JValue.CreateNull(), collection["error"]);
            Assert.Equal("MODEL_SET", (string)collection["issueCreationMode"]);
            Assert.Equal(((string)_world["modelSetId"], 2, view.ToString(), "US"),
                ((string)collection["modelSetId"], (int)collection["modelSetVersion"], (string)collection["viewId"], (string)collection["region"]));
            // Only the model-set model is listed, although all three models get records, as the
            // next assertions show.
            var model = (JObject)((JArray)collection["models"]).Single();
            Assert.Equal(("ModelCoordination", 3, (string)_world["models"][0]["viewableId"]),
                ((string)model["modelSource"], (int)model["versionNumber"], (string)model["viewableId"]));

            // Records follow document order: index 0 is the URL, 1 the .nwd and 2 the local file.
            Assert.Equal("ModelCoordination DesktopConnector LocalFile", string.Join(" ", Enumerable.Range(0, 3).Select(i => Record(i).ModelSource)));
            // The .nwd record takes version 5 and model 1's viewable GUID, not values from the URL
            // path, and still reports the US region.
            var nwd = Record(1);
            // The viewable comes from the bubble's manifest through the worker.
            Assert.Equal(("DesktopConnector", 5, (string)_world["models"][1]["viewableGuid"], "US"),
                (nwd.Model.ModelSource, nwd.Model.VersionNumber, nwd.Model.ViewableGuid, nwd.Region));
        }

        [Fact]
        public async Task GetModels_ModelsFromTwoModelSets_ReportsMultipleModelSets()
        {
            // Model 0 from the world's set and model 1 from the second set, so the open models
            // span two sets.
            var collection = await GetModels(Url((string)_world["modelSetId"], 0), Url(_secondModelSet, 1));

            // When the models span two sets, the error title is set and the models list is
            // returned empty.
            Assert.Equal("The open models belong to more than one model set.", (string)collection["error"]["title"]);
            Assert.Empty(collection["models"]);
        }

        [Fact]
        public async Task GetModels_DisabledModelSet_ListsTipModels_AProcessingTipAsItsLatestProcessedVersion()
        {
            // The seeded disabled set; with all files shown, the photos PDF (processing at its tip) is listed.
            const string disabled = "7c3d4e50-3333-4a7b-9c00-00000000c023";
            // Parses the disabled set's URL, then swaps in the PDF's lineage and viewable name, so
            // the two URLs differ only in their model.
            ModelUrl.TryFromUrl(Url(disabled, 0), out var pdf);
            (pdf.LineageUrn, pdf.ViewableName) = ("urn:adsk.wipprod:dm.lineage:sitePdf3", "Page 1");
            // Reset in finally so the option does not stay on for later tests in the shared host.
            LcUOption.Set("tools.bim360issues.show_all_files", true);
            try
            {
                var collection = await GetModels(Url(disabled, 0), pdf.ToString());

                // A disabled set gives modelSetVersion as a JSON null.
                Assert.Equal(JValue.CreateNull(), collection["modelSetVersion"]);
                // Sorted before comparing, so only which versions appear is checked, not the order
                // they are listed in.
                Assert.Equal(new[] { 1, 3 }, collection["models"].Select(m => (int)m["versionNumber"]).OrderBy(v => v));
            }
            finally { LcUOption.Set("tools.bim360issues.show_all_files", false); }
        }

        [Fact]
        public async Task GetModels_ModelSetVersionThatSkippedTheModel_ListsTheModel()
        {
            // In this seeded set, version 3 skipped model 1, yet the model is still listed with
            // the world's model 1 version URN.
            var collection = await GetModels(Url("7c3d4e50-3333-4a7b-9c00-00000000c033", 1));

            Assert.Equal(3, (int)collection["modelSetVersion"]);
            Assert.Equal((string)_world["models"][1]["versionUrn"], (string)collection["models"].Single()["versionUrn"]);
        }

        [Fact]
        public async Task GetModels_UnknownModelSet_StopsTheRefresh_WithoutARecord()
        {
            // A GUID the server has no model set for.
            const string unknown = "00000000-0000-4000-8000-0000000000ff";
            await GetModels(Url(unknown, 0));

            // The failure is logged with both the project and set ids, and the refresh stores no
            // record for the model.
            Assert.Contains($"Failed to GetModelSet with projectId {_world["projectId"]} and modelSetId {unknown}", _host.Log.ToString());
            Assert.Null(Record(0));
        }

        [Fact]
        public void GetRegion_UnknownAccount_FallsBackToUs()
        {
            // A new GUID, so the server cannot know this account.
            var account = Guid.NewGuid();
            Application.Gui.SignIn("tester");

            // A failed account lookup is logged and the region falls back to "US".
            Assert.Equal("US", AdminService.GetRegion(account));
            Assert.Contains($"Failed to get account {account}", _host.Log.ToString());
        }

        [Theory]
        [InlineData("EMEA", "EMEA", "/derivativeservice/v2/regions/eu/derivatives/:derivativeurn")]
        [InlineData("APAC", "AUS", "/derivativeservice/v2/derivatives/:derivativeurn")]
        [InlineData("XY", "US", "/derivativeservice/v2/derivatives/:derivativeurn")]
        public void GetDerivativeServiceConfig_WhenTheEndpointsCallFails_FallsBackByRegion(string region, string header, string cdnPath)
        {
            // Signed out, the call carries no token and the cloud refuses it.
            Application.Gui.SignOut();
            TokenSource.GetFreshToken();
            try
            {
                var config = AdminService.GetDerivativeServiceConfig(region, (string)_world["models"][1]["versionUrn"]);

                // The fallback depends only on the region: EMEA keeps its header and gets the eu
                // CDN path, APAC maps to AUS with the default path, and any other region, such as
                // XY, maps to US.
                Assert.Equal((header, cdnPath), (config.ApigeeHeaders["region"], config.CdnDerivativesPath));
            }
            finally
            {
                // Signs back in and refreshes the token so the tests that follow in the shared
                // host run signed in.
                Application.Gui.SignIn("tester");
                TokenSource.GetFreshToken();
            }
        }
    }
}

// Tests of opening cloud models through the file protocol (J2): the host stand-in opens nwbim360
// URLs through 010's SvfFileProtocolPlugin, with the cloud stand-in in-process (NWI_API_HOST
// pointing at it) serving the model set, the bubbles and the SVF files.
using System;
using System.Linq;
using Autodesk.Pelvotor.Api;
using CloudServices;
using Pelvotor.Nwi.Common;
using Xunit;

namespace Pelvotor.Nwi.Plugins.Tests
{
    [Collection("host")]
    public class FileProtocolTests
    {
        readonly HostFixture _host;
        readonly CloudServer _cloud;

        public FileProtocolTests(HostFixture host)
        {
            _host = host;
            _cloud = CloudServer.Shared;
            Application.Gui.SignIn("tester");
            Application.OpenDocument(new Document());
            SvfFileProtocolPlugin.Instance.ClearUrlDataCache();
        }

        /// <summary>The nwbim360 URL of the world's model of that index (in another model set when given).</summary>
        string Url(int model, Guid? viewId = null, bool isExplicit = false, Guid? modelSet = null)
        {
            var w = _cloud.World;
            return new ModelUrl
            {
                Host = Host.Production,
                Account = (Guid)w["accountId"],
                Project = (Guid)w["projectId"],
                Container = (Guid)w["projectId"],
                ModelSet = modelSet ?? (Guid)w["modelSetId"],
                LineageUrn = (string)w["models"][model]["lineageUrn"],
                ViewableName = (string)w["models"][model]["viewableName"],
                ViewId = viewId,
                IsExplicit = isExplicit,
            }.ToString();
        }

        [Fact]
        public void OpenUrl_ReadsTheSvfAndItsFiles_ThenAppendsTheSetsOtherModelOnIdle_WithTransformsAndGrids()
        {
            var doc = Application.MainDocument;

            Assert.True(doc.TryOpenFile(Url(0)));

            Assert.Single(doc.Models);
            string svf = "/derivativeservice/v2/derivatives/urn:adsk.viewing:fs.file:dXJuOmFkc2sud2lwcHJvZDpmcy5maWxlOnZmLmFyY2hBMDAxP3ZlcnNpb249Mw/output/Resource/3D_View/3D/";
            lock (_cloud.Log)
            {
                Assert.Contains($"HEAD {svf}Architecture.svf 200", _cloud.Log);
                Assert.Contains($"GET {svf}Architecture.svf 206", _cloud.Log);
                Assert.Contains($"HEAD {svf}0.pf 200", _cloud.Log);
                Assert.Contains($"GET {svf}Materials.json 206", _cloud.Log);
            }

            Application.RaiseIdle();

            Assert.Equal(new[] { Url(0), Url(1) }, doc.Models.Select(m => m.FileName));
            // The set moves the (feet) Structure model 10 along x: 3.048 in this meters document.
            Assert.Equal(3.048, doc.Models[1].Transform.Translation.X, 6);
            // The scene load's model-data import (AccInterface) may add a model's grids a second time.
            Assert.Equal(new[] { "Architecture", "Structure" }, doc.Grids.Systems.Select(s => s.DisplayName).Distinct());
            Assert.Equal(3.048, doc.Grids.Systems.First(s => s.DisplayName == "Structure").Lines.Single(l => l.DisplayName == "A").Start.X, 6);
        }

        [Fact]
        public void OpenUrl_OfAFeetModelMovedByItsSet_IntoAMillimetersDocument_ImportsBothGridCopiesAtTheModelsPlace()
        {
            var doc = Document.NewFile();
            doc.Units = Units.Millimeters;

            Assert.True(doc.TryOpenFile(Url(1, isExplicit: true)));

            Assert.Equal(Units.Feet, doc.Models[0].Units);
            Assert.Equal(3048, doc.Models[0].Transform.Translation.X, 6);
            // The add-in's import and the scene load's model-data import land on the same lines.
            Assert.Equal(2, doc.Grids.Systems.Count);
            Assert.All(doc.Grids.Systems.Select(s => s.Lines.Single(l => l.DisplayName == "A")),
                a => Assert.Equal((3048.0, 0.0, 3048.0, 18288.0), (Math.Round(a.Start.X, 6), a.Start.Y, Math.Round(a.End.X, 6), Math.Round(a.End.Y, 6))));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExplicitOrViewUrl_AppendsNoModelOutsideIt(bool isExplicit)
        {
            var doc = Application.MainDocument;
            var url = Url(0, isExplicit ? (Guid?)null : (Guid)_cloud.World["viewId"], isExplicit);

            Assert.True(doc.TryOpenFile(url));
            Application.RaiseIdle();

            Assert.Equal(new[] { url }, doc.Models.Select(m => m.FileName));
        }

        [Fact]
        public void UrlOfAModelOutsideItsView_IsRefused()
        {
            var url = Url(1, (Guid)_cloud.World["viewId"]);

            Assert.False(Application.MainDocument.TryOpenFile(url));

            Assert.Contains("GetFileInfo returning false. url is not in set. uri = " + url, _host.Log.ToString());
        }

        [Fact]
        public void UrlOfAnUnknownModelSet_IsRefused()
        {
            var url = Url(0, modelSet: Guid.NewGuid());

            Assert.False(Application.MainDocument.TryOpenFile(url));

            Assert.Empty(Application.MainDocument.Models);
            Assert.Contains($"GetFileInfo returning false. uri = {url}, exception = ", _host.Log.ToString());
        }
    }
}

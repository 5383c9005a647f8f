// Tests of the status mapping dialog and the saved status maps: the ribbon command shows the dialog
// modally, its page (the WebView2 stand-in's latest page) calls the dialog's host object; maps live
// under the host stand-in's data folders (LcUResource.GetDataSearchDir), here a fresh temporary one.
using System;
using System.IO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pelvotor.Nwi.Plugins.Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test, which removes that test's data folder.
    /// </summary>
    [Collection("host")]
    public sealed class StatusMappingTests : IDisposable
    {
        const string Command = "ID_NWI_RIBBON_BUTTON_STATUS_MAPPING";
        /// <summary>
        /// The saved map uses capitalised keys; the read-back response below is checked with
        /// lower-case status keys.
        /// </summary>
        const string Map = "{\"AccountId\":\"a1\",\"ProjectId\":\"p1\",\"Version\":1,\"StatusMap\":{\"New\":\"open\",\"Active\":\"open\",\"Reviewed\":\"pending\",\"Approved\":\"closed\",\"Resolved\":\"closed\"}}";
        /// <summary>
        /// The field initializer runs before the constructor, so it keeps the folder in use before
        /// the test replaces it.
        /// </summary>
        readonly string _oldDataFolder = LcUResource.DataFolder;

        public StatusMappingTests(HostFixture host)
        {
            // A unique folder for each test, so no map written by another test can be found.
            LcUResource.DataFolder = Path.Combine(Path.GetTempPath(), "statusmapping-tests-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(LcUResource.DataFolder)) Directory.Delete(LcUResource.DataFolder, true);
            LcUResource.DataFolder = _oldDataFolder;
        }

        /// <summary>
        /// Writes a map to StatusMaps/&lt;projectId&gt;.txt under the chosen search folder,
        /// creating the directories first.
        /// </summary>
        static void WriteMap(LcUResourceSearchDir dir, string projectId, string map)
        {
            var path = Path.Combine(LcUResource.GetDataSearchDir(dir), "StatusMaps", projectId + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, map);
        }

        [Fact]
        public void Command_ShowsTheDialog_WhosePageSavesAndReadsBackAStatusMap()
        {
            var oldDocument = Application.MainDocument;
            // Opens a document with one clash test before the command's state is checked; the old
            // document is put back in finally.
            Application.OpenDocument(Document.FromJson("{\"clashTests\":[{\"name\":\"T1\"}]}"));
            LcUOption.Set("tools.coordination.status_syncing.enable", false);
            // With status syncing off the command is hidden; with it on the command is enabled.
            Assert.False(Application.Plugins.CanExecuteCommand(Command).IsVisible);
            LcUOption.Set("tools.coordination.status_syncing.enable", true);
            Assert.True(Application.Plugins.CanExecuteCommand(Command).IsEnabled);

            string saved = null, read = null;
            // The dialog is modal: the page's side runs from a timer inside its message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // Stopped first so the body runs once; the blocking .Result calls run inside the
                // dialog's message loop.
                timer.Stop();
                var page = CoreWebView2.Latest;
                // The map is passed as a JSON string literal, the form in which the page sends it.
                saved = (string)page.CallHostObjectMethodAsync("HostObject", "saveStatusMap", JsonConvert.ToString(Map)).Result;
                read = (string)page.CallHostObjectMethodAsync("HostObject", "getStatusMap", "\"a1\"", "\"p1\"").Result;
                // onClose ends the modal dialog, so ExecuteCommand returns.
                page.CallHostObjectMethodAsync("HostObject", "onClose").Wait();
            };
            timer.Start();
            try { Application.Plugins.ExecuteCommand(Command); }
            finally { timer.Dispose(); Application.OpenDocument(oldDocument); }

            // Saving writes to the local-user folder.
            var localPath = Path.Combine(LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirLocalUser), "StatusMaps", "p1.txt");
            Assert.Equal(localPath, (string)JObject.Parse(saved)["filePath"]);
            var response = JObject.Parse(read);
            Assert.True((bool)response["success"]);
            // The response's status keys come back in lower case.
            Assert.Equal("pending", (string)response["data"]["statusMap"]["reviewed"]);
            Assert.Equal("closed", (string)response["data"]["statusMap"]["resolved"]);
        }

        [Fact]
        public void GetStatusMap_PrefersTheUserFolderMap()
        {
            // The same project has a map in both folders; the user folder's copy differs only in
            // its reviewed status, which shows which copy was read.
            WriteMap(LcUResourceSearchDir.LcUResourceSearchDirLocalUser, "p1", Map);
            WriteMap(LcUResourceSearchDir.LcUResourceSearchDirUser, "p1", Map.Replace("pending", "in_review"));

            var response = StatusMap.Instance.GetStatusMap("a1", "p1");

            Assert.True(response.Success);
            Assert.Equal("in_review", response.Data.StatusMap.Reviewed);
            Assert.StartsWith(LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirUser), response.FilePath);
        }

        [Fact]
        public void GetStatusMap_WithoutAMap_SucceedsWithNoData()
        {
            // With no map the read still succeeds; Data is null and FilePath is where a local-user
            // map would be.
            var response = StatusMap.Instance.GetStatusMap("a1", "none");

            Assert.True(response.Success);
            Assert.Null(response.Data);
            Assert.Equal(Path.Combine(LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirLocalUser), "StatusMaps", "none.txt"), response.FilePath);
        }

        [Theory]
        [InlineData("a2", "p1")]
        [InlineData("a1", "../p1")]
        public void GetStatusMap_FailsForAnotherAccountsMapOrAPathOutsideTheFolder(string accountId, string projectId)
        {
            // A map for a1/p1 exists. Another account's id, or a project id that climbs out of the
            // folder, must give a failure, unlike the missing map above, which succeeds with no
            // data.
            WriteMap(LcUResourceSearchDir.LcUResourceSearchDirLocalUser, "p1", Map);

            var response = StatusMap.Instance.GetStatusMap(accountId, projectId);

            Assert.False(response.Success);
        }
    }
}

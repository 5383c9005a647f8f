/*
 * Integration tests for an IWorker loaded into its own AppDomain and running against an in-process
 * CloudServer, plus three direct tests of IsolatedWorker.RunAsync. WorkerFixture starts the
 * server, points NWI_API_HOST at it before the worker domain is made, and restores the variable on
 * dispose. Through IClassFixture, xUnit builds one fixture and shares it across every test in
 * WorkerTests, so all tests share one worker and one server. Expected ids come from the server's
 * World JSON rather than literals. Tests that write state create their own aggregate, so the
 * seeded live and deleted aggregates stay as other tests expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudServices;
using Pelvotor.Nwi.Common;
using Pelvotor.Nwi.Common.AppDomainIsolation;
using Xunit;
using IsolatedWorker = Pelvotor.Nwi.Common.AppDomainIsolation.Worker;

namespace Nwi.Tests.Worker
{
    /// <summary>
    /// The cloud stand-in in-process (NWI_API_HOST pointing at it) and the worker loaded as 010
    /// loads it: in its own AppDomain based on the worker/ folder, with its config file.
    /// </summary>
    public sealed class WorkerFixture : IDisposable
    {
        /// <summary>
        /// Holds the variable's value from before the fixture runs so Dispose can put it back; if
        /// it was unset this is null, and setting null later removes the variable again.
        /// </summary>
        readonly string _apiHost = Environment.GetEnvironmentVariable("NWI_API_HOST");
        /// <summary>
        /// Started as a field initializer, which runs before the constructor body, so
        /// Server.BaseUrl is ready when the constructor exports it.
        /// </summary>
        public CloudServer Server { get; } = CloudServer.StartOnFreePort();
        public IWorker Worker { get; }

        public WorkerFixture()
        {
            // Environment variables are process-wide, so this value is also visible inside the
            // AppDomain created below; it must be set first.
            Environment.SetEnvironmentVariable("NWI_API_HOST", Server.BaseUrl);
            // The test assembly itself may run from a shadow copy: the worker folder is beside the build output.
            var workerDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "worker");
            var client = new Client();
            // The new domain's base folder is workerDir, and its configuration is the worker's own
            // .config file rather than the test assembly's.
            client.CreateAppDomain(workerDir, "Pelvotor.Nwi.Worker.dll.config");
            // Takes the assembly name and the full type name; the worker instance is made inside
            // the domain created just above.
            Worker = client.CreateWorker<IWorker>("Pelvotor.Nwi.Worker", "Pelvotor.Nwi.Worker.Worker");
        }

        public void Dispose()
        {
            // Restores the value before stopping the server, leaving the process environment as it
            // was before the fixture ran.
            Environment.SetEnvironmentVariable("NWI_API_HOST", _apiHost);
            Server.Dispose();
        }
    }

    /// <summary>
    /// Every test calls the shared worker with the same token and mostly the Production host, and
    /// checks results against the seeded World data.
    /// </summary>
    public class WorkerTests : IClassFixture<WorkerFixture>
    {
        /// <summary>
        /// A non-empty token is accepted by the server; tests that expect refusal pass "" instead.
        /// </summary>
        const string Token = "test-token";
        const Host Prod = Host.Production;
        /// <summary>
        /// Seeded aggregate with versions 1 and 2 and a private NWF at version 1; DeletedAggregate
        /// below is expected to answer DoesNotExist.
        /// </summary>
        const string LiveAggregate = "a9b8c7d6-8888-4f00-a000-00000000a801";
        const string DeletedAggregate = "a9b8c7d6-8888-4f00-a000-00000000a802";

        readonly IWorker _worker;
        readonly Newtonsoft.Json.Linq.JObject _w;
        readonly Guid _project, _modelSet;
        readonly string _folder;
        readonly string _baseUrl;

        /// <summary>
        /// Copies the ids once per test instance, because xUnit builds a new WorkerTests for each
        /// test.
        /// </summary>
        public WorkerTests(WorkerFixture fixture)
        {
            _worker = fixture.Worker;
            _baseUrl = fixture.Server.BaseUrl;
            _w = fixture.Server.World;
            _project = (Guid)_w["projectId"];
            _modelSet = (Guid)_w["modelSetId"];
            _folder = (string)_w["folderUrn"];
        }

        /// <summary>
        /// Reads one field of the i-th seeded model, e.g. Model(0, "lineageUrn") is the lineage of
        /// the first model in World's models array.
        /// </summary>
        string Model(int i, string field) => (string)_w["models"][i][field];

        /// <summary>
        /// Derivative service settings passed to the bubble and derivative calls; a fresh object
        /// per call, so no test can alter another's config.
        /// </summary>
        DerivativeServiceConfig Config() => new DerivativeServiceConfig
        {
            ApigeeHost = Utils.HTTPS_ROOT + "developer.api.autodesk.com",
            ApigeeBasePath = "/derivativeservice/v2",
            ApigeeHeaders = new Dictionary<string, string> { ["region"] = "US" },
        };

        [Fact]
        public async Task GetModelSet_GivesRootFolderAndFolders()
        {
            var set = await _worker.GetModelSet(Token, Prod, _project, _modelSet);

            Assert.Equal(_modelSet, set.ModelSetId);
            Assert.Equal((string)_w["rootFolderUrn"], set.RootFolder);
            Assert.False(set.IsDisabled);
            Assert.Equal(new[] { _folder }, set.Folders.Select(f => f.FolderUrn));
        }

        [Fact]
        public async Task GetModelSet_AfterASignInHostChange_RebuildsTheClient()
        {
            // Staging comes first, so the Production call follows a host change; the same model
            // set id is expected from both.
            foreach (var host in new[] { Host.Staging, Host.Production })
            {
                Assert.Equal(_modelSet, (await _worker.GetModelSet(Token, host, _project, _modelSet)).ModelSetId);
            }
        }

        [Fact]
        public async Task GetModelSet_UnknownModelSet_ThrowsInvalidOperationWithTheServiceError()
        {
            // A random id matches no model set; the service's 404 reaches the caller wrapped in
            // InvalidOperationException, not as a status.
            var e = await Assert.ThrowsAsync<InvalidOperationException>(async () => await _worker.GetModelSet(Token, Prod, _project, Guid.NewGuid()));

            Assert.StartsWith("Exception in GetModelSetImpl", e.Message);
            Assert.Contains("404", e.Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task GetLatestModelSetVersion_GivesTheModelsWithVersionAndAlignment(bool includeSkippedModels)
        {
            var version = await _worker.GetLatestModelSetVersion(Token, Prod, _project, _modelSet, includeSkippedModels);

            // The seeded models have versions 3 and 5, and both are in Feet.
            Assert.Equal((int)_w["modelSetVersion"], version.Version);
            Assert.Equal(new[] { Model(0, "lineageUrn"), Model(1, "lineageUrn") }, version.Models.Select(m => m.ModelIdentifier.LineageUrn));
            Assert.Equal(new[] { 3, 5 }, version.Models.Select(m => m.VersionNumber));
            Assert.All(version.Models, m => Assert.Equal(DistanceUnit.Feet, m.DistanceUnit));
            Assert.Equal(_folder, version.Models[0].FolderUrn);
        }

        [Fact]
        public async Task GetModelSetView_GivesNameAndDefinition()
        {
            var view = await _worker.GetModelSetView(Token, Prod, _project, _modelSet, (Guid)_w["viewId"]);

            Assert.Equal((string)_w["viewName"], view.Name);
            Assert.Equal(Model(0, "lineageUrn"), view.Definition.Single().LineageUrn);
            Assert.Equal(Model(0, "viewableName"), view.Definition.Single().ViewableName);
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 3)]
        public async Task GetTipModelsFirstPage_ThenNextPage_ListTheTipModels(bool showAllFiles, int expected)
        {
            // The first page holds one model only (Single), so the loop below must follow NextUrl
            // to reach the rest.
            var page = await _worker.GetTipModelsFirstPage(Token, Prod, _project, _modelSet, showAllFiles);
            var first = page.Models.Single();
            Assert.Equal("Architecture.rvt - {3D}", first.DisplayName);
            Assert.Equal(3, first.VersionNumber);
            Assert.Equal(ModelVersionStatus.Successful, first.Status);
            Assert.Equal(DistanceUnit.Feet, first.DistanceUnit);

            var models = new List<ModelVersionData>(page.Models);
            // A null NextUrl ends paging; later pages need only the token and the URL.
            while (page.NextUrl != null)
            {
                page = await _worker.GetTipModelsNextPage(Token, page.NextUrl);
                models.AddRange(page.Models);
            }

            // Two successful models without showAllFiles; with it, a third, still-processing file
            // is added at index 2.
            Assert.Equal(expected, models.Count);
            Assert.Equal(Model(1, "lineageUrn"), models[1].ModelIdentifier.LineageUrn);
            if (showAllFiles)
            {
                // A file still processing is listed once, with no viewable and version 0.
                Assert.Equal(ModelVersionStatus.Processing, models[2].Status);
                Assert.Equal(0, models[2].VersionNumber);
            }
        }

        [Fact]
        public async Task GetLatestProcessedVersions_GivesEachLineage_AndRefusesMoreThanTen()
        {
            var lineages = new List<string> { Model(0, "lineageUrn"), Model(1, "lineageUrn") };

            var models = await _worker.GetLatestProcessedVersions(Token, Prod, _project, lineages);

            // Sorted by version because the order of the returned models is not part of the check.
            Assert.Equal(new[] { 3, 5 }, models.OrderBy(m => m.VersionNumber).Select(m => m.VersionNumber));
            // Eleven lineages, one past the limit of ten; the worker wraps the
            // ArgumentOutOfRangeException, so only its type name in the message can be checked.
            var tooMany = Enumerable.Range(0, 11).Select(i => "urn:lineage:" + i).ToList();
            var e = await Assert.ThrowsAsync<InvalidOperationException>(async () => await _worker.GetLatestProcessedVersions(Token, Prod, _project, tooMany));
            Assert.Contains(nameof(ArgumentOutOfRangeException), e.Message);
        }

        [Fact]
        public async Task GetSuccessfulClashTestsAsync_GivesTheCompletedTest()
        {
            var tests = await _worker.GetSuccessfulClashTestsAsync(Token, Prod, _project, _modelSet);

            var test = tests.Single();
            Assert.Equal((Guid)_w["clashTestId"], test.Id);
            Assert.Equal(_modelSet, test.ModelSetId);
            Assert.NotNull(test.CompletedOn);
        }

        [Fact]
        public async Task GetAssignedClashGroupsAsync_GivesEveryAssignedGroup()
        {
            var groups = await _worker.GetAssignedClashGroupsAsync(Token, Prod, _project, (Guid)_w["clashTestId"]);

            // Group ids must match the seeded groups in the same order.
            Assert.Equal(_w["clashGroups"].Select(g => (Guid)g["id"]), groups.Select(g => g.Id));
        }

        [Fact]
        public async Task GetAssignedClashGroupDetailsAsync_GivesIssuesDocumentsAndInstances()
        {
            // With issues set, the ids are the groups' issue ids.
            var ids = _w["clashGroups"].Select(g => (Guid)g["issueId"]).ToList();

            // Details come back in the order of the seeded groups, which the IssueId check below
            // relies on.
            var details = await _worker.GetAssignedClashGroupDetailsAsync(Token, Prod, _project, (Guid)_w["clashTestId"], true, ids);

            Assert.Equal(_w["clashGroups"].Select(g => (Guid)g["issueId"]), details.Select(d => d.IssueId));
            Assert.Equal(new[] { Model(0, "versionUrn"), Model(1, "versionUrn") }, details[0].Documents.Select(d => d.Urn));
            // The first group has two instances with left object ids 101 and 102; the second has
            // one instance with right object id 202.
            Assert.Equal(new[] { 101, 102 }, details[0].Instances.Select(i => i.LeftSvfObjectId));
            Assert.Equal(202, details[1].Instances.Single().RightSvfObjectId);
        }

        [Fact]
        public async Task GetBubbleAsync_GivesViewablesRevisionAndAecModelData()
        {
            // Uses the "US" region; the null last argument is passed as-is.
            var response = await _worker.GetBubbleAsync(Token, Prod, "US", Config(), Model(0, "bubbleUrn"), null);

            Assert.Equal(ResponseStatus.Success, response.Status);
            var bubble = response.Data;
            Assert.Equal(3, bubble.RevisionNumber);
            var viewable = bubble.Viewables.Single();
            Assert.Equal(Model(0, "viewableGuid"), viewable.Guid);
            Assert.EndsWith("/Architecture.svf", viewable.ResourceUrn);
            Assert.EndsWith("/AECModelData.json", bubble.AecModelData.Urn);
            Assert.Equal("Architecture.rvt", bubble.AecModelData.DisplayName);
        }

        [Fact]
        public async Task GetDerivativeAsync_GivesTheDerivativeText()
        {
            // The derivative's urn is taken from the bubble's AecModelData, so this test also
            // needs GetBubbleAsync to work.
            var bubble = await _worker.GetBubbleAsync(Token, Prod, "US", Config(), Model(0, "bubbleUrn"), null);

            var text = await _worker.GetDerivativeAsync(Token, Prod, "US", Config(), bubble.Data.AecModelData.Urn, null);

            Assert.Equal(Model(0, "versionUrn"), (string)Newtonsoft.Json.Linq.JObject.Parse(text)["documentId"]);
        }

        [Fact]
        public async Task GetSvf1ToSvf2ObjectIdsAsync_MapsLmvIdsToOtgIds()
        {
            var response = await _worker.GetSvf1ToSvf2ObjectIdsAsync(Token, Prod, "US", Model(0, "bubbleUrn"));

            Assert.Equal(ResponseStatus.Success, response.Status);
            // Data is indexed by SVF1 object id and gives the SVF2 id, e.g. SVF1 id 1 maps to 101
            // and 6 maps to 250.
            Assert.Equal(101u, response.Data[1]);
            Assert.Equal(250u, response.Data[6]);
        }

        [Fact]
        public async Task GetSvf1ToSvf2ObjectIdsAsync_SignedInAndSignedOutFirstCallsAtOnce_EachGetTheirOwnAnswer()
        {
            // A region no other test uses: its SVF2 client is made by these calls, each sending its
            // own token.
            var calls = Enumerable.Range(0, 8).Select(_ => new[]
            {
                Task.Run(() => _worker.GetSvf1ToSvf2ObjectIdsAsync(Token, Prod, "EMEA", Model(0, "bubbleUrn")).Task),
                Task.Run(() => _worker.GetSvf1ToSvf2ObjectIdsAsync("", Prod, "EMEA", Model(0, "bubbleUrn")).Task),
            }).ToList();
            // Eight pairs, sixteen calls in all, started together through Task.Run so the first
            // uses of the region overlap.
            await Task.WhenAll(calls.SelectMany(c => c));

            // In each pair the call with Token must succeed and the one with "" must fail, which
            // holds only if neither call's token is used by the other.
            Assert.All(calls, c => Assert.Equal(ResponseStatus.Success, c[0].Result.Status));
            Assert.All(calls, c => Assert.Equal(ResponseStatus.Failed, c[1].Result.Status));
        }

        [Fact]
        public async Task GetAggregateVersion_AndGetLatestAggregateVersion_GiveModelSetAndModels()
        {
            var aggregate = Guid.Parse(LiveAggregate);

            // Version 1 names only the first model; the latest, version 2, names both.
            var first = await _worker.GetAggregateVersion(Token, Prod, _project, _folder, aggregate, 1);
            var latest = await _worker.GetLatestAggregateVersion(Token, Prod, _project, _folder, aggregate);

            Assert.Equal(1, first.Data.Version);
            Assert.Equal(_modelSet, first.Data.ModelSetId);
            Assert.Equal(new[] { Model(0, "lineageUrn") }, first.Data.ModelIds.Select(m => m.LineageUrn));
            Assert.Equal(2, latest.Data.Version);
            Assert.Equal(new[] { Model(0, "lineageUrn"), Model(1, "lineageUrn") }, latest.Data.ModelIds.Select(m => m.LineageUrn));
        }

        [Theory]
        [InlineData(DeletedAggregate, false)]
        [InlineData(DeletedAggregate, true)]
        [InlineData("00000000-0000-4000-8000-0000000000ff", false)]
        [InlineData("00000000-0000-4000-8000-0000000000ff", true)]
        public async Task UnknownOrDeletedAggregate_GivesDoesNotExist(string aggregateId, bool latest)
        {
            var aggregate = Guid.Parse(aggregateId);

            // The chosen lookup and the private NWF lookup must both report DoesNotExist, for the
            // deleted aggregate and for an id never seeded.
            var response = latest
                ? await _worker.GetLatestAggregateVersion(Token, Prod, _project, _folder, aggregate)
                : await _worker.GetAggregateVersion(Token, Prod, _project, _folder, aggregate, 1);
            var nwf = await _worker.GetLatestPrivateNwfVersion(Token, Prod, _project, _folder, aggregate);

            Assert.Equal(ResponseStatus.DoesNotExist, response.Status);
            Assert.Equal(ResponseStatus.DoesNotExist, nwf.Status);
        }

        [Fact]
        public async Task CreateAggregate_ThenCreateAggregateVersion_IsReadBackAsLatest()
        {
            // Makes a fresh aggregate so the seeded ones are not changed; created.Data is its id.
            var created = await _worker.CreateAggregate(Token, Prod, _project, _folder, _modelSet, "Worker test view", "", true);
            Assert.Equal(ResponseStatus.Success, created.Status);
            var models = new List<ModelIdentifier> { new ModelIdentifier { LineageUrn = Model(1, "lineageUrn"), ViewableName = "{3D}" } };

            // First version written to a new aggregate, so the latest read back must be version 1
            // with the single model given here.
            var versioned = await _worker.CreateAggregateVersion(Token, Prod, _project, _folder, created.Data, new AggregateVersion { ModelIds = models });
            var latest = await _worker.GetLatestAggregateVersion(Token, Prod, _project, _folder, created.Data);

            Assert.True(versioned.Data);
            Assert.Equal(1, latest.Data.Version);
            Assert.Equal(_modelSet, latest.Data.ModelSetId);
            Assert.Equal(Model(1, "lineageUrn"), latest.Data.ModelIds.Single().LineageUrn);
        }

        [Fact]
        public async Task CreateAggregate_Refused_FailsWithTheServiceError()
        {
            // An empty name is refused; the result is Failed with the service's message in
            // Exception, not a thrown exception.
            var created = await _worker.CreateAggregate(Token, Prod, _project, _folder, _modelSet, "", null, true);

            Assert.Equal(ResponseStatus.Failed, created.Status);
            Assert.Contains("An aggregate needs a name", created.Exception.Message);
        }

        [Fact]
        public async Task GetLatestPrivateNwfVersion_GivesVersionFormatAndDownloadUrl()
        {
            var response = await _worker.GetLatestPrivateNwfVersion(Token, Prod, _project, _folder, Guid.Parse(LiveAggregate));

            Assert.Equal(1, response.Data.Version);
            Assert.Equal(3, response.Data.FileFormatVersion);
            // Data is a local file path, read back here to compare with the seeded content.
            var file = await _worker.DownloadPrivateNwf(response.Data.DownloadUrl.ToString());
            Assert.Equal("seeded private NWF of aggregate a801, version 1", File.ReadAllText(file.Data));
        }

        [Fact]
        public async Task UploadPrivateNwf_ThenDownloadPrivateNwf_GivesTheSameBytes_AndAStaleVersionConflicts()
        {
            var aggregate = (await _worker.CreateAggregate(Token, Prod, _project, _folder, _modelSet, "Private NWF", null, true)).Data;
            var bytes = Encoding.UTF8.GetBytes("NWF bytes " + Guid.NewGuid());
            // GetTempFileName creates an empty file, which is then filled with unique bytes so the
            // download comparison cannot match leftover data.
            var upload = Path.GetTempFileName();
            File.WriteAllBytes(upload, bytes);

            // Version 1 with file format version 4; the latest lookup below must report format 4.
            var uploaded = await _worker.UploadPrivateNwf(Token, Prod, _project, _folder, aggregate, upload, 1, 4);
            var latest = await _worker.GetLatestPrivateNwfVersion(Token, Prod, _project, _folder, aggregate);
            var downloaded = await _worker.DownloadPrivateNwf(latest.Data.DownloadUrl.ToString());
            // Sending version 1 again after it exists must answer Conflict instead of overwriting.
            var stale = await _worker.UploadPrivateNwf(Token, Prod, _project, _folder, aggregate, upload, 1, 4);

            Assert.True(uploaded.Data);
            Assert.Equal(4, latest.Data.FileFormatVersion);
            Assert.Equal(bytes, File.ReadAllBytes(downloaded.Data));
            Assert.Equal(ResponseStatus.Conflict, stale.Status);
        }

        [Fact]
        public async Task DownloadPrivateNwf_OfAMissingFile_FailsAndLeavesNoTempFile()
        {
            // The download's temp file is made in the temp folder, empty until the copy.
            Func<string[]> emptyTempFiles = () => Directory.GetFiles(Path.GetTempPath(), "*.tmp").Where(f => new FileInfo(f).Length == 0).ToArray();
            // Snapshot of empty .tmp files before the call; any new one afterwards would be a temp
            // file the failed download left behind.
            var before = emptyTempFiles();

            var call = _worker.DownloadPrivateNwf(_baseUrl + "/nwf-storage/no-such-object").Task;

            // The 30-second delay bounds the wait: if the download hangs, the delay wins and
            // Assert.Same fails instead of the test blocking.
            Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(ResponseStatus.Failed, call.Result.Status);
            Assert.Empty(emptyTempFiles().Except(before));
        }

        [Fact]
        public async Task RunAsync_ResultOfATypeOutsideTheCoreLibrary_IsMarshaled()
        {
            // Built directly in the test's own domain, not through the fixture's worker.
            var worker = new IsolatedWorker(new ClientUtils());

            // Uri is defined outside mscorlib, so the result must still cross back correctly.
            var uri = await worker.RunAsync(() => Task.FromResult(new Uri("https://example.com/a")));

            Assert.Equal("https://example.com/a", uri.ToString());
        }

        [Fact]
        public async Task RunAsync_FunctionThrowingBeforeItReturnsATask_FailsTheCall()
        {
            var worker = new IsolatedWorker(new ClientUtils());
            // The lambda throws before any Task exists; the call must still return a task that
            // ends faulted with this exception.
            Func<Task<string>> function = () => throw new InvalidOperationException("no task");

            var call = worker.RunAsync(function).Task;

            // A hang here would mean the synchronous throw was lost; the 10-second delay turns
            // that into a failed assertion.
            Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal("no task", (await Assert.ThrowsAsync<InvalidOperationException>(() => call)).Message);
        }

        [Fact]
        public async Task RunAsync_CancelledAtOnce_EndsCancelled()
        {
            var worker = new IsolatedWorker(new ClientUtils());

            // Cancelled by the caller as soon as the calls are made, mostly before their tasks start.
            var calls = Enumerable.Range(0, 3).Select(_ => worker.RunAsync<int>(async ct =>
            {
                // An infinite delay can end only through ct, so each call can finish only as
                // cancelled.
                await Task.Delay(Timeout.Infinite, ct);
                return 1;
            }).Cancellable(new CancellationToken(true)).Task).ToList();
            var all = Task.WhenAll(calls);

            // Bounded wait as above; all three calls must end within ten seconds.
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.All(calls, call => Assert.True(call.IsCanceled));
        }

        [Fact]
        public async Task RefusedRequest_GivesNoPermission()
        {
            // An empty token is refused by the server, which the worker reports as NoPermission
            // rather than Failed.
            var response = await _worker.GetLatestPrivateNwfVersion("", Prod, _project, _folder, Guid.Parse(LiveAggregate));

            Assert.Equal(ResponseStatus.NoPermission, response.Status);
        }
    }
}

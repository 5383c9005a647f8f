/*
 * Exercises each call of the derivatives client against the in-process CloudServer, which one
 * fixture starts on a free port and stops after the class's tests. Client builds the client
 * through dependency injection with three-legged options pointing at that server, a token provider
 * returning the token it is given, and a counter of token invalidations. Manifest reads the
 * augmented manifest and parses it into a node tree, which Nodes flattens. Content downloads a
 * derivative's bytes. Most tests use Manifest and Nodes to find the graphics or model-data
 * resource in the first world model's bubble before asking for its content. Tests that register
 * designs use fresh urns so they do not collide on the shared server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Derivatives.Client;
using Autodesk.Derivatives.Client.Bubble;
using Autodesk.Derivatives.Client.Entities;
using Autodesk.Derivatives.Client.Entities.DesignDescription;
using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using CloudServices;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Nwi.Tests.Derivatives
{
    /// <summary>
    /// xUnit creates one fixture for the test class and disposes it after the class's last test, so
    /// every test here shares one server and whatever it has registered.
    /// </summary>
    public sealed class DerivativesServerFixture : IDisposable
    {
        // The data folder beside the stand-in's assembly as built, not its shadow copy.
        public CloudServer Server { get; } = CloudServer.StartOnFreePort();

        /// <summary>
        /// Stops the server once the class's tests are done.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Each DerivativesClient job through the client as the worker builds it
    /// (AddDerivativesClientThreeLegged, desktop token), against the cloud stand-in.
    /// </summary>
    public class DerivativesClientTests : IClassFixture<DerivativesServerFixture>
    {
        readonly CloudServer _server;
        /// <summary>
        /// First model of the server's world; its bubble urn, viewable id and guid, and file name
        /// are what the assertions compare against.
        /// </summary>
        readonly JToken _model;
        readonly string _bubbleUrn;
        /// <summary>
        /// Counts calls to the token-invalidate callback; xUnit builds a new instance of the class
        /// for each test, so the count starts at zero in every test.
        /// </summary>
        int _invalidated;

        public DerivativesClientTests(DerivativesServerFixture fixture)
        {
            _server = fixture.Server;
            _model = _server.World["models"][0];
            _bubbleUrn = (string)_model["bubbleUrn"];
        }

        /// <summary>As Pelvotor.Nwi.Worker.DerivativesClient.BuildClient, plus the logging it must register.</summary>
        IDerivativesClient Client(string token = "token")
        {
            // Each call builds a new service provider, so two clients share nothing but the
            // server.
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddDerivativesClientThreeLegged();
            services.Configure<DerivativesThreeLeggedOptions>(options =>
            {
                options.RestClientOptions = new RestClientOptions
                {
                    Host = new UriFragment
                    {
                        Scheme = "http://",
                        Host = _server.BaseUrl.Replace("http://", ""),
                        Path = "/derivativeservice/v2".TrimStart('/')
                    },
                    DefaultHeaders = new Dictionary<string, string> { { "region", "US" } },
                    AutomaticDecompression = false
                };
                // The token is returned as given, null included; the no-token test relies on this
                // to get Unauthorized.
                options.DesktopTokenProvider = cancellationToken => Task.FromResult(token);
                // Invalidation only counts, so a test can see how often the client dropped its
                // token.
                options.DesktopTokenInvalidate = () => _invalidated++;
            });
            // The retry handler services are added after the client options are configured.
            services.AddForgeRetryHandlerServices();
            return services.BuildServiceProvider().GetRequiredService<IDerivativesClient>();
        }

        /// <summary>
        /// Each call gives a new urn made of the 32 hex digits of a fresh guid, at version 1, so
        /// one test's registrations never collide with another's.
        /// </summary>
        static string NewUrn() => $"urn:adsk.wipprod:fs.file:vf.{Guid.NewGuid():N}?version=1";

        static RegisterDesignRequest Registration(string urn) => new RegisterDesignRequest { Body = new RegisterDesignBody { Design = urn } };

        async Task<DesignTreeNode> Manifest(IDerivativesClient client, string urn)
        {
            // The augmented manifest is fetched as raw text, and DesignTreeParser turns that body
            // into the typed tree the tests walk.
            var raw = await client.GetManifestRaw(new GetManifestRequest { Urn = urn, GetAugmentedManifest = true });
            return new DesignTreeParser().ReadDesignNode(JObject.Parse(raw.Body));
        }

        /// <summary>
        /// Walks the tree in preorder: the node itself, then each child's subtree in order; a leaf
        /// yields only itself.
        /// </summary>
        static IEnumerable<DesignTreeNode> Nodes(DesignTreeNode node) => new[] { node }.Concat(node.Children.SelectMany(Nodes));

        async Task<byte[]> Content(IDerivativesClient client, string derivativeUrn)
        {
            // The response is disposed only after its whole body has been copied into memory.
            using (var response = await client.GetDerivativeContent(new GetDerivativeContentRequest { Urn = derivativeUrn, AcmSession = new AcmSession { Scopes = "s" } }))
            using (var bytes = new MemoryStream())
            {
                await response.Body.CopyToAsync(bytes);
                return bytes.ToArray();
            }
        }

        [Fact]
        public async Task RegisterDesign_NewThenAgain_ManifestSaysNoTranslationRan()
        {
            var client = Client();
            string urn = NewUrn();

            // The same urn is registered twice. The first call gives NewlyRegistered and the
            // second AlreadyRegistered, and both are keyed on the first call's scope.
            var first = await client.RegisterDesign(Registration(urn));
            var again = await client.RegisterDesign(Registration(urn));
            var manifest = (DesignTree)(await client.GetManifest(new GetManifestRequest { Urn = urn })).Body;

            Assert.Equal(RegisterDesignResponse.NewlyRegistered, first.Response);
            Assert.Equal(first.Body.Scope, first.Body.RegisterKeys.Single().Single());
            Assert.Equal(RegisterDesignResponse.AlreadyRegistered, again.Response);
            Assert.Equal(first.Body.Scope, again.Body.RegisterKeys.Single().Single());
            Assert.Equal(urn, manifest.Urn);
            // Registration alone starts no translation: the status is pending, there are no
            // children, and there is a single NoTranslation message.
            Assert.Equal("pending", manifest.Status);
            Assert.Empty(manifest.Children);
            Assert.Equal("NoTranslation", manifest.Messages.Single().Code);
        }

        [Fact]
        public async Task RegisterDesign_Refused_GivesRegistrationFailed()
        {
            // A design description with no graphs and no design urn is refused with 400, which the
            // client raises as RegistrationFailedException.
            var request = new RegisterDesignRequest { Body = new RegisterDesignBody
            {
                DesignDescription = new DesignDescriptionRoot { DesignDescription = new DesignDescription { Id = "d1", Name = "Described", DesignGraphs = new DesignGraph[0] } }
            } };

            var e = await Assert.ThrowsAsync<RegistrationFailedException>(() => Client().RegisterDesign(request));

            Assert.Equal(HttpStatusCode.BadRequest, e.Response.StatusCode);
        }

        [Fact]
        public async Task UnregisterDesign_RemovesIt()
        {
            var client = Client();
            string urn = NewUrn();
            await client.RegisterDesign(Registration(urn));

            var response = await client.UnregisterDesign(urn);

            Assert.Equal("success", response.Body.Result);
            // After unregistering, even the status call on that urn gets 404.
            var e = await Assert.ThrowsAsync<DerivativesException>(() => client.GetManifestStatus(new GetManifestStatusRequest { Urn = urn }));
            Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        }

        [Fact]
        public async Task GetManifestRaw_AsTheWorkerReadsIt_NamesViewableSvfAndAecModelData()
        {
            var manifest = await Manifest(Client(), _bubbleUrn);

            // There must be exactly one geometry node, and its graphics resource must be an svf.
            // The single top folder must carry the source file name, and the tree must hold
            // exactly one AEC model data node.
            var geometry = Nodes(manifest).OfType<DesignTreeGeometryNode>().Single();
            Assert.Equal((string)_model["viewableId"], geometry.ViewableId);
            Assert.Equal((string)_model["viewableGuid"], geometry.Guid);
            Assert.EndsWith(".svf", Nodes(geometry).OfType<DesignTreeResourceNode>().Single(n => n.Role == "graphics").Urn);
            Assert.Equal((string)_model["fileName"], manifest.Children.OfType<DesignTreeTopFolderNode>().Single().Name);
            Assert.Single(Nodes(manifest).Where(n => n.Role == "Autodesk.AEC.ModelData"));
        }

        [Fact]
        public void DesignTreeParser_ResourceNodeTakesItsId()
        {
            // Newtonsoft's parser accepts unquoted property names and single-quoted strings, so
            // this relaxed JSON parses.
            var resource = (DesignTreeResourceNode)new DesignTreeParser().ReadDesignNode(
                JObject.Parse("{ type: 'resource', role: 'graphics', id: 'svf-1', urn: 'urn:adsk.viewing:fs.file:a/0.svf' }"));

            Assert.Equal(("graphics", "svf-1"), (resource.Role, resource.Id));
        }

        [Fact]
        public async Task GetManifest_FilteredByGuid_GivesThatNode()
        {
            // Filtering by the viewable guid returns that 3D geometry node as the body instead of
            // the whole tree.
            var response = await Client().GetManifest(new GetManifestRequest { Urn = _bubbleUrn, Filter = Guid.Parse((string)_model["viewableGuid"]) });

            var geometry = Assert.IsType<DesignTreeGeometry3dNode>(response.Body);
            Assert.Equal("ft", geometry.Units);
        }

        [Fact]
        public async Task GetManifestStatus_LeavesResourcesOut()
        {
            var response = await Client().GetManifestStatus(new GetManifestStatusRequest { Urn = _bubbleUrn });

            Assert.Equal("success", response.Body.Status);
            // The status call keeps the node tree down to the geometry nodes but drops every
            // resource node.
            Assert.Contains(Nodes(response.Body), n => n is DesignTreeGeometry3dNode);
            Assert.DoesNotContain(Nodes(response.Body), n => n is DesignTreeResourceNode);
        }

        [Fact]
        public async Task GetScopeStatus_OfTheViewableJob()
        {
            // The bubble's single top child is the folder whose guid names the viewable job's
            // scope.
            var folder = (await Manifest(Client(), _bubbleUrn)).Children.Single();

            var response = await Client().GetScopeStatus(new GetScopeStatusRequest { Urn = _bubbleUrn, Scope = folder.Guid });

            Assert.Equal("complete", response.Body.Status);
            Assert.Equal(_bubbleUrn, response.Body.Urn);
        }

        [Fact]
        public async Task Supported_ListsFormats()
        {
            var response = await Client().Supported();

            Assert.Contains("rvt", response.Body.Extensions);
            Assert.Contains("nwd", response.Body.FormatMapping["svf"]);
        }

        [Fact]
        public async Task GetDerivativeContent_AecModelDataHasGridsAndLevels()
        {
            var client = Client();
            // The model data resource is found through the manifest, then its bytes are read as
            // UTF-8 JSON.
            var node = (DesignTreeResourceNode)Nodes(await Manifest(client, _bubbleUrn)).Single(n => n.Role == "Autodesk.AEC.ModelData");

            var data = JObject.Parse(Encoding.UTF8.GetString(await Content(client, node.Urn)));

            Assert.NotEmpty(data["grids"]);
            Assert.NotEmpty(data["levels"]);
        }

        [Fact]
        public async Task GetDerivativeContent_EveryFileTheSvfNamesIsServed()
        {
            var client = Client();
            string svfUrn = Nodes(await Manifest(client, _bubbleUrn)).OfType<DesignTreeResourceNode>().Single(n => n.Role == "graphics").Urn;

            var svf = JObject.Parse(Encoding.UTF8.GetString(await Content(client, svfUrn)));
            // Asset URIs are relative to the svf's folder, so the prefix is cut just after the
            // last slash: for urn:adsk.viewing:fs.file:a/0.svf it is urn:adsk.viewing:fs.file:a/.
            string folder = svfUrn.Substring(0, svfUrn.LastIndexOf('/') + 1);

            foreach (var asset in svf["assets"])
            {
                Assert.NotEmpty(await Content(client, folder + (string)asset["URI"]));
            }
        }

        [Fact]
        public async Task GetDerivativeContentSignedUrl_ServesTheSameBytesWithoutToken()
        {
            var client = Client();
            var node = (DesignTreeResourceNode)Nodes(await Manifest(client, _bubbleUrn)).Single(n => n.Role == "Autodesk.AEC.ModelData");

            // The answer body is JSON whose url field is fetched below.
            var signed = await client.GetDerivativeContentSignedUrl(new GetDerivativeContentRequest { Urn = node.Urn });

            using (var http = new HttpClient())
            {
                // A plain HttpClient sends no token, so the signed url must work on its own, and
                // its bytes must equal the authenticated download's.
                Assert.Equal(await Content(client, node.Urn), await http.GetByteArrayAsync((string)JObject.Parse(signed.Body)["url"]));
            }
        }

        [Fact]
        public async Task GetViewingDerivative_ServesTheSvf()
        {
            var client = Client();
            string svfUrn = Nodes(await Manifest(client, _bubbleUrn)).OfType<DesignTreeResourceNode>().Single(n => n.Role == "graphics").Urn;

            using (var response = await client.GetViewingDerivative(new GetViewingDerivativeRequest { Urn = _bubbleUrn, DerivativeUrn = svfUrn }))
            using (var bytes = new MemoryStream())
            {
                await response.Body.CopyToAsync(bytes);
                Assert.Equal(await Content(client, svfUrn), bytes.ToArray());
            }
        }

        [Fact]
        public async Task GetMimeType_OfRevit()
        {
            var response = await Client().GetMimeType(new GetMimeTypeRequest { FileType = "rvt" });

            Assert.Equal("application/vnd.autodesk.revit", response.Body.Type);
        }

        [Fact]
        public async Task ShallowCopy_SharesTheSourceDerivatives()
        {
            var client = Client();
            string copyUrn = NewUrn();

            // The copy's urn is new, and the source bubble urn is passed as the second argument.
            var response = await client.ShallowCopy(new ShallowCopyRequest { Body = new ShallowCopyBody { ShallowCopies = new[] { new ShallowCopy { Urn = copyUrn } } } }, _bubbleUrn);

            Assert.Equal("success", response.Body.Result);
            var copy = await Manifest(client, copyUrn);
            var source = await Manifest(client, _bubbleUrn);
            // The copy's resource urns must equal the source's, in the same order, so the copy
            // points at the source's derivatives.
            Assert.Equal(Nodes(source).OfType<DesignTreeResourceNode>().Select(n => n.Urn), Nodes(copy).OfType<DesignTreeResourceNode>().Select(n => n.Urn));
        }

        [Fact]
        public async Task GetThumbnail_AtLeastAsWideAsAsked()
        {
            using (var response = await Client().GetThumbnail(new GetThumbnailRequest { Urn = _bubbleUrn, Width = 150, Height = 150 }))
            using (var reader = new BinaryReader(response.Body))
            {
                // Takes header bytes 16 to 19 as one big-endian 32-bit number, with header[16] as
                // the highest byte, and expects 200 although 150 was asked.
                var header = reader.ReadBytes(24);
                Assert.Equal(200, (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19]);
            }
        }

        [Fact]
        public async Task GetEndpoints_PointAtTheService()
        {
            var response = await Client().GetEndpoints(new GetEndpointsRequest { Urn = _bubbleUrn }, null, default);

            // The endpoints must name the server's own address, the base path with its leading
            // slash, and the world's region.
            Assert.Equal(_server.BaseUrl, response.Body.Apigee.Endpoint);
            Assert.Equal("/derivativeservice/v2", response.Body.Apigee.DsAPIs.Base);
            Assert.Equal((string)_server.World["region"], response.Body.Apigee.Headers.Region);
        }

        [Fact]
        public async Task UnknownUrn_FailsWithNotFound()
        {
            // A fresh urn was never registered, so its manifest is not found.
            var e = await Assert.ThrowsAsync<DerivativesException>(() => Client().GetManifestRaw(new GetManifestRequest { Urn = NewUrn() }));

            Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        }

        [Fact]
        public async Task NoToken_FailsWithUnauthorizedAndInvalidatesIt()
        {
            // A null token gets 401, and the client then invalidates the token exactly once, as
            // this instance's counter shows.
            var e = await Assert.ThrowsAsync<DerivativesException>(() => Client(token: null).GetManifestRaw(new GetManifestRequest { Urn = _bubbleUrn }));

            Assert.Equal(HttpStatusCode.Unauthorized, e.Response.StatusCode);
            Assert.Equal(1, _invalidated);
        }
    }
}

/*
 * Exercises OtgClient and the OTG geometry reader and writer against CloudServer.Shared, whose log
 * records each request so tests can check paths and query strings. Most tests start from
 * GetManifest for one model version. The manifest's Paths and a view feed GetModel, whose manifest
 * assets then feed the fragment, geometry-hash, geometry and material calls; the property and
 * id-mapping calls work from the manifest alone. Two tests build or round-trip geometry bytes in
 * memory, and KeptBodies wraps the transport to check that the client closes each response stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Otg.Client;
using Autodesk.Otg.Client.Entities.Manifest;
using Autodesk.Otg.Client.Entities.Model;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Properties;
using Autodesk.Otg.Client.Entities.Stream;
using Autodesk.Otg.Client.Exceptions;
using Autodesk.Otg.Client.Internal.Geometry;
using CloudServices;
using Xunit;

namespace Nwi.Tests.Otg
{
    /// <summary>The OTG client against the cloud stand-in's SVF2 CDN (data/svf2), as the worker joins it: "&lt;host&gt;/regions/us/".</summary>
    public class OtgClientTests
    {
        static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// The plain version URN that the manifest's UrnDecoded equals; EncodedUrn is the form
        /// passed where a call takes an encoded urn, and it is sent as acmsession.
        /// </summary>
        const string Urn = "urn:adsk.wipprod:fs.file:vf.struB002?version=5";
        const string EncodedUrn = "dXJuOmFkc2sud2lwcHJvZDpmcy5maWxlOnZmLnN0cnVCMDAyP3ZlcnNpb249NQ";
        /// <summary>
        /// The master view's id; that view's urn is this id followed by /otg_model.json.
        /// </summary>
        const string ViewId = "08f99ae5-b8be-4f8d-881b-128675723c10";
        /// <summary>
        /// The hash of the single geometry that the geometry-hash stream yields.
        /// </summary>
        const string GeometryHash = "75c9e2107b6de3129d15a7425a86bfae213e3100";
        /// <summary>
        /// A material hash, also used to fetch a body that is not OTG geometry.
        /// </summary>
        const string MaterialHash = "00c5d78104bbbe5e0c8d4b247cb2864338573815";

        /// <summary>
        /// The trailing slash on the base address makes relative request paths resolve under
        /// regions/us/ instead of replacing its last segment. Every client sends the same fixed
        /// bearer token.
        /// </summary>
        static OtgClient Client(HttpMessageHandler handler = null) => new OtgClient(new HttpClient(handler ?? new HttpClientHandler())
        {
            BaseAddress = new Uri(CloudServer.Shared.BaseUrl + "/regions/us/"),
            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", "test-token") },
        });

        /// <summary>The manifest's master view and its model JSON.</summary>
        static async Task<(OtgClient, OtgManifest, OtgView, OtgModel)> MasterView()
        {
            var client = Client();
            var manifest = await client.GetManifest(Urn, None);
            var view = manifest.GetView(ViewId);
            return (client, manifest, view, await client.GetModel(manifest.Paths, view, null, None));
        }

        static bool Logged(string text)
        {
            // Locks the shared log, as the other test files do, so the search does not run while
            // entries are being appended. Any entry containing the text matches, so a path
            // fragment or a query suffix is enough.
            var log = CloudServer.Shared.Log;
            lock (log)
            {
                return log.Any(l => l.Contains(text));
            }
        }

        /// <summary>
        /// Drains an IAsyncEnumerable into a list so tests can index into the streamed items and
        /// count them.
        /// </summary>
        static async Task<List<T>> ToList<T>(IAsyncEnumerable<T> items)
        {
            var list = new List<T>();
            await foreach (var item in items) list.Add(item);
            return list;
        }

        /// <summary>Hands each response body out as a kept stream, so a test can see whether the client closed it.</summary>
        sealed class KeptBodies : DelegatingHandler
        {
            /// <summary>
            /// Every body handed out, in request order; a MemoryStream reports CanRead false once
            /// it has been disposed.
            /// </summary>
            public readonly List<Stream> Bodies = new List<Stream>();

            public KeptBodies() : base(new HttpClientHandler()) { }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            {
                var response = await base.SendAsync(request, token);
                // Buffers the real body into a MemoryStream and makes it the new content. The test
                // then holds the exact stream the client reads from and can see it closed
                // afterwards.
                var body = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
                Bodies.Add(body);
                response.Content = new StreamContent(body);
                return response;
            }
        }

        [Theory]
        [InlineData(Urn)]
        public async Task GetManifest_reads_the_otg_manifest_and_its_view_whatever_the_culture(string urn)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // fr-FR uses a comma as its decimal separator, so any number or date parsed with the
            // current culture would read differently. The original culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                var manifest = await Client().GetManifest(urn, None);

                Assert.Equal(OtgConversionStatus.Success, manifest.Status);
                Assert.Equal(Urn, manifest.UrnDecoded);
                Assert.Equal("rvt", manifest.InputFileType);
                Assert.Equal(new DateTime(2024, 3, 4, 10, 0, 0), manifest.StartedAt.Value.DateTime);
                Assert.True(manifest.IsSvf2Supported());
                var view = manifest.GetView(ViewId);
                Assert.Equal(ViewId + "/otg_model.json", view.Urn);
                Assert.True(view.IsMasterView());
                // An unknown view id makes TryGetView return false instead of throwing.
                Assert.False(manifest.TryGetView("missing", out _));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task Id_mapping_is_read_both_ways_with_the_acm_session()
        {
            var client = Client();
            var manifest = await client.GetManifest(Urn, None);

            // The LMV-to-OTG mapping is read with EncodedUrn as the session and the reverse
            // mapping with none; the log shows that session sent as acmsession.
            var lmvToOtg = await client.GetLmvIdToOtgIdMapping(manifest, EncodedUrn, None);
            var otgToLmv = await client.GetOtgIdToLmvIdMapping(manifest, null, None);

            Assert.Equal(new Dictionary<uint, uint> { [2] = 7, [3] = 9, [4] = 11, [6] = 13, [7] = 2147483648 }, lmvToOtg);
            // The reverse mapping is the first one with each pair swapped: LMV 2 maps to OTG 7,
            // and OTG 7 maps back to LMV 2.
            Assert.Equal(new Dictionary<uint, uint> { [7] = 2, [9] = 3, [11] = 4, [13] = 6, [2147483648] = 7 }, otgToLmv);
            Assert.True(Logged("?acmsession=" + EncodedUrn));
        }

        [Fact]
        public async Task Properties_of_one_object_come_from_attributes_values_and_the_lookup()
        {
            var client = Client();
            var manifest = await client.GetManifest(Urn, None);

            // Attributes and values arrive as streams that the tests index by id; the lookup ties
            // object ids to attribute and value indices.
            var attributes = await ToList(client.GetPropertyAttributes(manifest, null, None));
            var values = await ToList(client.GetPropertyValues(manifest, null, None));
            var lookup = await client.GetObjectPropertiesLookup(manifest, null, None);

            // Entry 0 of the attributes stream is null.
            Assert.Null(attributes[0]);
            Assert.Equal(OtgPropertyAttributeCategory.Name, attributes[1].KnownCategory);
            Assert.Equal(OtgPropertyAttributeType.Double, attributes[2].Type);
            Assert.Equal(2, attributes[2].DisplayPrecision);
            // Joins the lookup's indices for object 7 with both lists, keyed by attribute name.
            // The keys are compared as a sequence, so the order GetProperties yields them in
            // matters.
            var properties = lookup.GetProperties(attributes, values, 7).ToDictionary(p => p.Key.Name, p => p.Value);
            Assert.Equal(new[] { "Name", "Area", "Level", "Structural" }, properties.Keys);
            Assert.Equal("Beam B1", properties["Name"].String);
            // The text form is padded to two decimals, "12.50", while DoubleValue keeps 12.5.
            Assert.Equal("12.50", properties["Area"].String);
            Assert.Equal(12.5, properties["Area"].DoubleValue);
            Assert.True(properties["Structural"].Boolean);
            Assert.True(properties["Structural"].BooleanValue);
            // Object 9 has three index pairs, while objects 0 and 13 have none and come back as
            // empty collections.
            Assert.Equal(new[] { new KeyValuePair<int, int>(1, 5), new KeyValuePair<int, int>(3, 6), new KeyValuePair<int, int>(4, 4) }, lookup.GetAttributeValueIndices(9));
            Assert.Empty(lookup.GetAttributeValueIndices(0));
            Assert.Empty(lookup.GetAttributeValueIndices(13));
            Assert.Equal("b002-0009", (await ToList(client.GetExternalIds(manifest, null, None)))[9]);
        }

        [Fact]
        public async Task Property_values_that_are_arrays_read_as_the_placeholder()
        {
            var client = Client();
            var manifest = await client.GetManifest(Urn, None);
            // The attributes file: a string, then one array per attribute.
            manifest.PropertyDataManifest.Assets.Single(a => a.KnownType == OtgAssetType.PropertyValues).Uri = "attrs.json";

            // Pointing the values asset at attrs.json makes the values reader meet arrays, and
            // each array comes back as the fixed "Unsupported Property Value" text rather than
            // failing.
            var values = await ToList(client.GetPropertyValues(manifest, null, None));

            Assert.Equal(new[] { "", "Unsupported Property Value", "Unsupported Property Value", "Unsupported Property Value", "Unsupported Property Value" }, values.Select(v => v.String));
        }

        [Fact]
        public async Task Raw_manifest_model_viewable_info_and_property_values_close_their_responses()
        {
            var bodies = new KeptBodies();
            var client = Client(bodies);

            var manifest = await client.GetRawManifest(Urn, None);
            var model = await client.GetRawModel(EncodedUrn, $"otg/struB002/5/{ViewId}/otg_model.json", None);
            var info = await client.GetRawViewableInfo(EncodedUrn, EncodedUrn, None);
            await ToList(client.GetPropertyValues(await client.GetManifest(Urn, None), null, None));

            Assert.Equal("success", manifest.RootElement.GetProperty("status").GetString());
            Assert.Equal("1.6.2", model.RootElement.GetProperty("version").GetString());
            Assert.Equal((string)CloudServer.Shared.World["models"][1]["viewableGuid"], info.RootElement.GetProperty("guid").GetString());
            // Five bodies: one each for the raw manifest, the raw model, the viewable info, the
            // parsed manifest and the property values. All of them are closed, even for the raw
            // calls whose JsonDocuments the test still reads afterwards.
            Assert.Equal(5, bodies.Bodies.Count);
            Assert.All(bodies.Bodies, b => Assert.False(b.CanRead));
        }

        [Fact]
        public async Task Model_json_leads_to_its_fragment_and_geometry_hash_streams()
        {
            var (client, manifest, view, model) = await MasterView();
            var assets = model.Manifest.Assets;

            // Both calls take the model manifest's assets along with the manifest paths and the
            // view; fragments come back as a list and the hashes as a single entry.
            var read = await client.GetAssetFragments(manifest.Paths, view, assets, null, None);
            var hash = Assert.Single(await client.GetGeometryHashes(manifest.Paths, view, assets, null, None));

            Assert.Equal("1.6.2", model.Version);
            Assert.Equal(OtgDistanceUnit.Feet, model.DistanceUnit.ValueMarshaled);
            Assert.Equal(10, model.FragmentTransformsOffset[0]);
            Assert.Equal(0, model.FragmentTransformsOffset[1]);
            // The fragments carry database ids 7 and 9, the same OTG ids that LMV 2 and 3 map to
            // in the id-mapping test.
            Assert.Equal(new uint[] { 7, 9 }, read.Select(f => f.DatabaseId));
            Assert.Equal(new Vector3(1, 2, 3), read[1].Location);
            Assert.Equal(GeometryHash, hash.HashMarshaled);
        }

        [Fact]
        public async Task GetGeometry_reads_a_triangle_geometry_that_the_writer_writes_back()
        {
            var (client, _, _, model) = await MasterView();

            // The hash taken from the hash stream fetches the geometry from the shared assets;
            // writing it out and reading it back must keep its vertices and indices.
            var triangles = Assert.IsType<OtgTriangleGeometry>(await client.GetGeometry(model.Manifest.SharedAssets, GeometryHash, null, None));
            var bytes = new MemoryStream();
            GeometryResourceWriter.Instance.WriteGeometry(bytes, triangles);
            bytes.Position = 0;
            var again = Assert.IsType<OtgTriangleGeometry>(GeometryResourceReader.Instance.Read(bytes));

            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, triangles.Vertices);
            // Normals are compared by distance below 1e-3, whereas vertices and indices are
            // compared exactly.
            Assert.All(new[] { Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitX }.Zip(triangles.Normals, (a, b) => (a - b).Length()), d => Assert.True(d < 1e-3));
            Assert.Equal(new[] { 0, 1, 2 }, triangles.Indexes);
            Assert.Equal(triangles.Vertices, again.Vertices);
            Assert.Equal(triangles.Indexes, again.Indexes);
        }

        [Fact]
        public void An_interleaved_buffer_in_4_byte_units_gives_normals_and_uvs_and_an_unused_slot_is_skipped()
        {
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                // Header: the magic, the geometry type, the buffer and attribute counts, then the
                // offset where buffer 1 starts.
                writer.Write("OTG0".ToCharArray());
                writer.Write((ushort)OtgGeometryType.Triangles);
                writer.Write((byte)2); // buffers
                writer.Write((byte)5); // attributes
                // Buffer 0 holds three 24-byte vertices (three floats, two ushorts, two floats),
                // so buffer 1 starts 72 bytes after it begins.
                writer.Write(3 * 24); // start of buffer 1
                // Name, type << 4 | size, offset and stride (4-byte units), buffer: position at 0,
                // normal at 3 and UV at 4 of a 6-unit vertex in buffer 0; an unused slot; indices in buffer 1.
                writer.Write(new byte[] { 0x02, 0x83, 0, 6, 0, 0x03, 0x72, 3, 6, 0, 0x04, 0x82, 4, 6, 0, 0xFF, 0, 0, 0, 0, 0x00, 0x31, 0, 0, 1 });
                // The header so far is 12 bytes plus the 25-byte attribute table, 37 bytes in all;
                // three padding bytes bring buffer 0 to offset 40.
                writer.Write(new byte[3]); // to 4-byte alignment
                for (var i = 0; i < 3; i++)
                {
                    writer.Write((float)i); writer.Write(0f); writer.Write(0f);
                    // These two 16-bit values fill the one 4-byte unit at offset 3 that the normal
                    // attribute names.
                    writer.Write((ushort)0); writer.Write(ushort.MaxValue); // +Z
                    // The UV at unit 4 is (i/2, 1), giving (0,1), (0.5,1) and (1,1) for the three
                    // vertices.
                    writer.Write(i / 2f); writer.Write(1f);
                }
                // 16-bit indices make up buffer 1, right after the 72 bytes of buffer 0.
                foreach (var index in new ushort[] { 0, 1, 2 }) writer.Write(index);
                writer.Flush();
                bytes.Position = 0;

                var geometry = Assert.IsType<OtgTriangleGeometry>(GeometryResourceReader.Instance.Read(bytes));

                Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0) }, geometry.Vertices);
                Assert.All(geometry.Normals, n => Assert.True((n - Vector3.UnitZ).Length() < 1e-3));
                Assert.Equal(3, geometry.Normals.Count);
                Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0.5f, 1), new Vector2(1, 1) }, geometry.UVs);
                Assert.Equal(new[] { 0, 1, 2 }, geometry.Indexes);
            }
        }

        [Fact]
        public void The_writer_keeps_vertex_colours_and_indices_past_65535_vertices()
        {
            var triangles = new OtgTriangleGeometry();
            // 70000 vertices are more than a ushort index can address, so index 69999 only comes
            // back if the writer stores wider indices. The colours alternate their green channel
            // between 0 and 1.
            for (var i = 0; i < 70000; i++)
            {
                triangles.Vertices.Add(new Vector3(i, 0, 0));
                triangles.Colors.Add(new Vector3(1, i % 2, 0));
            }
            foreach (var index in new[] { 0, 1, 69999 }) triangles.Indexes.Add(index);
            foreach (var index in new[] { 0, 69999 }) triangles.EdgeIndexes.Add(index);
            var bytes = new MemoryStream();

            GeometryResourceWriter.Instance.WriteGeometry(bytes, triangles);
            bytes.Position = 0;
            var again = Assert.IsType<OtgTriangleGeometry>(GeometryResourceReader.Instance.Read(bytes));

            Assert.Equal(triangles.Vertices, again.Vertices);
            Assert.Equal(triangles.Colors, again.Colors);
            Assert.Equal(new[] { 0, 1, 69999 }, again.Indexes);
            Assert.Equal(new[] { 0, 69999 }, again.EdgeIndexes);
        }

        [Fact]
        public async Task GetGeometry_names_the_request_when_the_data_is_not_otg()
        {
            var (client, _, _, model) = await MasterView();

            // Points the geometry location at the materials location, so the material hash fetches
            // a body that is not OTG. The outer exception names the request and the inner one
            // reports the header.
            var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                client.GetGeometry(new OtgModelSharedAssets { Geometry = model.Manifest.SharedAssets.Materials }, MaterialHash, null, None));

            // The hash's first four characters become a folder and the rest the file name under
            // global/m.
            Assert.Contains("cdn/00c5/global/m/d78104bbbe5e0c8d4b247cb2864338573815", e.Message);
            Assert.Contains("Invalid OTG header", e.InnerException.Message);
        }

        [Fact]
        public async Task GetMaterial_reads_single_and_listed_integer_and_boolean_values()
        {
            var (client, _, _, model) = await MasterView();

            // The session is sent as acmsession on the request for the hash's remaining
            // characters, as the Logged check shows.
            var material = await client.GetMaterial(model.Manifest.SharedAssets, MaterialHash, "session", None);

            var properties = material.Materials["0"].Properties;
            // Integer and boolean values always come back as lists: a listed value gives all its
            // entries, such as 3 and 4, and a single value gives a one-item list.
            Assert.Equal(new[] { 3, 4 }, properties.Integers["mode"].Values);
            Assert.Equal(new[] { 7 }, properties.Integers["single"].Values);
            Assert.Equal(new[] { true }, properties.Booleans["twosided"].Values);
            Assert.Equal(new[] { false }, properties.Booleans["flag"].Values);
            Assert.Equal(0.5f, properties.Scalars["gloss"].Values[0]);
            Assert.Equal(0.5f, properties.Colors["diffuse"].Values[0].G);
            Assert.True(Logged(MaterialHash.Substring(4) + "?acmsession=session"));
        }

        [Fact]
        public async Task GetViewableInfo_reads_the_transform()
        {
            // Fetched with the encoded urn and no session; M41, row 4 column 1 of the transform,
            // holds 10.
            var info = await Client().GetViewableInfo(EncodedUrn, null, None);

            Assert.Equal((string)CloudServer.Shared.World["models"][1]["viewableGuid"], info.ViewableGuid);
            Assert.Equal(10, info.TransformMarshaled.M41);
        }

        [Fact]
        public async Task DeleteProject_sends_a_delete_and_an_unknown_project_throws()
        {
            var hub = (Guid)CloudServer.Shared.World["accountId"];
            var project = (Guid)CloudServer.Shared.World["projectId"];
            var client = Client();

            // Deleting the world's project is logged as a 204 with the hub and project ids
            // prefixed by "b.". An unknown project gets a 404, raised as an OtgClientException
            // that keeps the response.
            await client.DeleteProject(hub, project, None);
            var e = await Assert.ThrowsAsync<OtgClientException>(() => client.DeleteProject(hub, Guid.NewGuid(), None));

            Assert.True(Logged($"DELETE /regions/us/hubs/b.{hub}/projects/b.{project} 204"));
            Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        }

        [Fact]
        public async Task A_missing_manifest_throws_with_its_status()
        {
            // A URN the server has no manifest for: the 404 surfaces as an OtgClientException that
            // keeps the response.
            var e = await Assert.ThrowsAsync<OtgClientException>(() => Client().GetManifest("urn:adsk.wipprod:fs.file:vf.none?version=1", None));

            Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        }
    }
}

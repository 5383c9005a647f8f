using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Otg.Client;
using Autodesk.Otg.Client.Entities.Manifest;
using Autodesk.Otg.Client.Entities.Model;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Properties;
using Autodesk.Otg.Client.Exceptions;
using Autodesk.Otg.Client.Internal.Geometry;
using Xunit;

namespace Nwi.Tests.Otg
{
    public class OtgClientTests
    {
        static readonly CancellationToken None = CancellationToken.None;

        static byte[] Ints(params int[] values)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream)) foreach (var v in values) writer.Write(v);
            return stream.ToArray();
        }

        static async Task<List<T>> ToList<T>(IAsyncEnumerable<T> items)
        {
            var list = new List<T>();
            await foreach (var item in items) list.Add(item);
            return list;
        }

        [Theory]
        [InlineData(OtgService.Urn)]
        public async Task GetManifest_reads_the_otg_manifest_and_its_view_whatever_the_culture(string urn)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                var manifest = await OtgService.WithManifest().Client().GetManifest(urn, None);

                Assert.Equal(OtgConversionStatus.Success, manifest.Status);
                Assert.Equal(OtgService.Urn, manifest.UrnDecoded);
                Assert.Equal("$otg_cdn$/4/ver/", manifest.Paths.VersionRoot);
                Assert.True(manifest.PropertyDataManifest.OtgPublisherInfo.SupportsStableIds);
                Assert.Equal("rvt", manifest.InputFileType);
                Assert.Equal(new DateTime(2023, 1, 28, 10, 0, 0), manifest.StartedAt.Value.DateTime);
                Assert.True(manifest.IsSvf2Supported());
                var view = manifest.GetView(OtgService.ViewId);
                Assert.Equal(OtgService.ViewId + "/otg_model.json", view.Urn);
                Assert.True(view.IsMasterView());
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
            var service = OtgService.WithManifest().Add("modeldata/file/$otg_cdn$/4/ver/pdb/dbid.idx", Ints(0, 7, 0, 9));
            var client = service.Client();
            var manifest = await client.GetManifest(OtgService.Urn, None);

            var lmvToOtg = await client.GetLmvIdToOtgIdMapping(manifest, OtgService.EncodedUrn, None);
            var otgToLmv = await client.GetOtgIdToLmvIdMapping(manifest, null, None);

            Assert.Equal(new Dictionary<uint, uint> { [1] = 7, [3] = 9 }, lmvToOtg);
            Assert.Equal(new Dictionary<uint, uint> { [7] = 1, [9] = 3 }, otgToLmv);
            Assert.Contains("acmsession=" + OtgService.EncodedUrn, service.Requests[1].RequestUri.Query);
        }

        [Fact]
        public async Task Properties_of_one_object_come_from_attributes_values_and_the_lookup()
        {
            const string shared = "modeldata/file/$otg_cdn$/4/shared/pdb/", version = "modeldata/file/$otg_cdn$/4/ver/pdb/";
            var service = OtgService.WithManifest()
                .Add(shared + "attrs.json", @"["""", [""Name"",""__name__"",20,null,null,null,0], [""Area"",""Dimensions"",3,""m^2"","""",""Area"",0,2], [""Level"",""Constraints"",20,"""","""",""Level"",0]]")
                .Add(shared + "vals.json", @"["""", ""Wall 1"", 12.50, ""Level 2"", true]")
                .Add(shared + "ids.json", @"["""", ""ext-1"", ""ext-2""]")
                .Add(version + "offsets.idx", Ints(0, 0, 3))
                .Add(version + "avs.idx", Ints(1, 1, 2, 2, 3, 3, 1, 4));
            var client = service.Client();
            var manifest = await client.GetManifest(OtgService.Urn, None);

            var attributes = await ToList(client.GetPropertyAttributes(manifest, null, None));
            var values = await ToList(client.GetPropertyValues(manifest, null, None));
            var lookup = await client.GetObjectPropertiesLookup(manifest, null, None);

            Assert.Null(attributes[0]);
            Assert.Equal(OtgPropertyAttributeCategory.Name, attributes[1].KnownCategory);
            Assert.Equal(OtgPropertyAttributeType.Double, attributes[2].Type);
            Assert.Equal(2, attributes[2].DisplayPrecision);
            var properties = lookup.GetProperties(attributes, values, 1).ToDictionary(p => p.Key.Name, p => p.Value);
            Assert.Equal(new[] { "Name", "Area", "Level" }, properties.Keys);
            Assert.Equal("Wall 1", properties["Name"].String);
            Assert.Equal("12.50", properties["Area"].String);
            Assert.Equal(12.5, properties["Area"].DoubleValue);
            Assert.Equal(new[] { new KeyValuePair<int, int>(1, 4) }, lookup.GetAttributeValueIndices(2));
            Assert.True(values[4].Boolean);
            Assert.True(values[4].BooleanValue);
            Assert.Empty(lookup.GetAttributeValueIndices(0));
            Assert.Equal(new[] { "", "ext-1", "ext-2" }, await ToList(client.GetExternalIds(manifest, null, None)));
        }

        [Fact]
        public async Task Model_json_leads_to_its_fragment_and_geometry_hash_streams()
        {
            const string root = "modeldata/file/$otg_cdn$/4/ver/" + OtgService.ViewId + "/";
            var fragments = new MemoryStream();
            using (var w = new BinaryWriter(fragments))
            {
                w.Write((ushort)56); w.Write((ushort)1);
                foreach (var id in new uint[] { 5, 6 })
                {
                    w.Write(id); w.Write(2u); w.Write(id * 10); w.Write(0u);
                    foreach (var f in new[] { 1f, 2f, 3f, 0f, 0f, 0f, 1f, 1f, 1f, 1f }) w.Write(f);
                }
            }
            var hashes = new byte[] { 20, 0 }.Concat(new byte[2]).Concat(Enumerable.Range(1, 20).Select(i => (byte)i)).ToArray();
            var service = OtgService.WithManifest()
                .Add(root + "otg_model.json", @"{""name"":""a.rvt"",""version"":""1.6.2"",""distance unit"":{""value"":""Feet""},
                    ""fragmentTransformsOffset"":{""x"":10,""y"":20,""z"":30},
                    ""manifest"":{""assets"":{""fragments"":""fragments.fl"",""geometry_ptrs"":""geometry.hl""},
                      ""shared_assets"":{""geometry"":""$otg_cdn$/4/acct/g/"",""materials"":""$otg_cdn$/4/acct/m/"",""textures"":""$otg_cdn$/4/acct/t/""}}}")
                .Add(root + "fragments.fl", fragments.ToArray())
                .Add(root + "geometry.hl", hashes);
            var client = service.Client();
            var manifest = await client.GetManifest(OtgService.Urn, None);
            var view = manifest.GetView(OtgService.ViewId);

            var model = await client.GetModel(manifest.Paths, view, null, None);
            var assets = model.Manifest.Assets;
            var read = await client.GetAssetFragments(manifest.Paths, view, assets, null, None);
            var hash = Assert.Single(await client.GetGeometryHashes(manifest.Paths, view, assets, null, None));

            Assert.Equal("1.6.2", model.Version);
            Assert.Equal(OtgDistanceUnit.Feet, model.DistanceUnit.ValueMarshaled);
            Assert.Equal(10, model.FragmentTransformsOffset[0]);
            Assert.Equal(20, model.FragmentTransformsOffset[1]);
            Assert.Equal(new uint[] { 50, 60 }, read.Select(f => f.DatabaseId));
            Assert.Equal(new Vector3(1, 2, 3), read[1].Location);
            Assert.Equal("0102030405060708090a0b0c0d0e0f1011121314", hash.HashMarshaled);
        }

        [Fact]
        public async Task GetGeometry_reads_back_a_triangle_geometry_written_by_the_writer()
        {
            var geometry = new OtgTriangleGeometry();
            foreach (var v in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }) geometry.Vertices.Add(v);
            foreach (var n in new[] { Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitX }) geometry.Normals.Add(n);
            foreach (var i in new[] { 0, 1, 2 }) geometry.Indexes.Add(i);
            var bytes = new MemoryStream();
            GeometryResourceWriter.Instance.WriteGeometry(bytes, geometry);
            const string hash = "abcd0123456789abcdef0123456789abcdef0123";
            var service = new OtgService().Add("cdn/abcd/4/acct/g/0123456789abcdef0123456789abcdef0123", bytes.ToArray());

            var read = await service.Client().GetGeometry(new OtgModelSharedAssets { Geometry = "$otg_cdn$/4/acct/g/" }, hash, null, None);

            var triangles = Assert.IsType<OtgTriangleGeometry>(read);
            Assert.Equal(geometry.Vertices, triangles.Vertices);
            Assert.All(geometry.Normals.Zip(triangles.Normals, (a, b) => (a - b).Length()), d => Assert.True(d < 1e-3));
            Assert.Equal(geometry.Indexes, triangles.Indexes);
        }

        [Fact]
        public async Task GetGeometry_names_the_request_when_the_data_is_not_otg()
        {
            var service = new OtgService().Add("cdn/abcd/4/acct/g/ef", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                service.Client().GetGeometry(new OtgModelSharedAssets { Geometry = "$otg_cdn$/4/acct/g/" }, "abcdef", null, None));

            Assert.Contains("cdn/abcd/4/acct/g/ef", e.Message);
            Assert.Contains("Invalid OTG header", e.InnerException.Message);
        }

        [Fact]
        public async Task GetMaterial_reads_single_and_listed_integer_and_boolean_values()
        {
            var service = new OtgService().Add("cdn/1234/4/acct/m/5678", @"{""version"":2,""userassets"":[""0""],""materials"":{""0"":{
                ""definition"":""SimplePhong"",""properties"":{
                  ""integers"":{""mode"":{""values"":[3,4]},""single"":7},
                  ""booleans"":{""twosided"":{""values"":[true]},""flag"":false},
                  ""scalars"":{""gloss"":{""units"":""none"",""values"":[0.5]}},
                  ""colors"":{""diffuse"":{""values"":[{""r"":1,""g"":0.5,""b"":0,""a"":1}]}}}}}}");

            var material = await service.Client().GetMaterial(new OtgModelSharedAssets { Materials = "$otg_cdn$/4/acct/m/" }, "12345678", "session", None);

            var properties = material.Materials["0"].Properties;
            Assert.Equal(new[] { 3, 4 }, properties.Integers["mode"].Values);
            Assert.Equal(new[] { 7 }, properties.Integers["single"].Values);
            Assert.Equal(new[] { true }, properties.Booleans["twosided"].Values);
            Assert.Equal(new[] { false }, properties.Booleans["flag"].Values);
            Assert.Equal(0.5f, properties.Scalars["gloss"].Values[0]);
            Assert.Equal(0.5f, properties.Colors["diffuse"].Values[0].G);
            Assert.Equal("?acmsession=session", service.Requests[0].RequestUri.Query);
        }

        [Fact]
        public async Task GetViewableInfo_reads_the_transform()
        {
            const string urn = "dXJuOmE";
            var service = new OtgService().Add("derivativeservice/v2/derivatives/" + urn,
                @"{""guid"":""g1"",""units"":""ft"",""transform"":[1,0,0,0, 0,1,0,0, 0,0,1,0, 5,6,7,1]}");

            var info = await service.Client().GetViewableInfo(urn, null, None);

            Assert.Equal("g1", info.ViewableGuid);
            Assert.Equal(7, info.TransformMarshaled.M43);
        }

        [Fact]
        public async Task DeleteProject_sends_a_delete_and_a_refusal_throws()
        {
            var hub = Guid.NewGuid();
            var project = Guid.NewGuid();
            var service = new OtgService().Add($"hubs/b.{hub}/projects/b.{project}", new byte[0]);
            var client = service.Client();

            await client.DeleteProject(hub, project, None);
            service.Status = HttpStatusCode.Forbidden;
            var e = await Assert.ThrowsAsync<OtgClientException>(() => client.DeleteProject(hub, project, None));

            Assert.Equal(System.Net.Http.HttpMethod.Delete, service.Requests[0].Method);
            Assert.Equal(HttpStatusCode.Forbidden, e.Response.StatusCode);
        }

        [Fact]
        public async Task A_missing_manifest_throws_with_its_status()
        {
            var e = await Assert.ThrowsAsync<OtgClientException>(() => new OtgService().Client().GetManifest(OtgService.Urn, None));

            Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        }
    }
}

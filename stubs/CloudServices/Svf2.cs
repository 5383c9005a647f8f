// Stand-in for the SVF2 (OTG) derivative CDN of a region ("<cdn>/regions/us/", "<cdn>/regions/eu/"
// or the host root): the OTG manifest of the world's models and the seeded sets' documents (its property assets and views from
// data/svf2/manifests.json, its start from the design's manifest), their LMV->OTG id mapping file,
// little-endian 32-bit OTG ids indexed by LMV id (data/svf2/idmaps.json), the other OTG files and
// the shared geometry and materials (cdn/<first 4 of hash>/...) from data/svf2/ by path below the
// root's first segment (the CDN's), viewable info and the project delete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        JObject _svf2IdMaps;
        JObject _svf2Manifests;
        JObject _svf2Augmented;
        List<JObject> _svf2SetDocuments;

        void MapSvf2()
        {
            _svf2IdMaps = (JObject)ReadData("svf2/idmaps.json");
            _svf2Manifests = (JObject)ReadData("svf2/manifests.json");
            _svf2Augmented = (JObject)ReadData("svf2/augmented.json");
            _svf2SetDocuments = ReadData("models/modelsets.json").SelectMany(set => set["documentVersions"] ?? new JArray())
                .Select(d => new JObject((JObject)d) { ["lineageUrn"] = d["documentLineage"]["lineageUrn"], ["fileName"] = d["originalSeedFileVersionName"] }).ToList();
            const string region = "(?:/regions/[a-z]+)?";
            Map("GET", region + "/modeldata/manifest/(?<urn>[^/]+)", Svf2Manifest);
            Map("GET", region + "/modeldata/file/(?<path>.+)", Svf2File);
            Map("GET", region + "/cdn/(?<shard>[^/]{4})/(?<dir>.+/)(?<rest>[^/]+)", r => Svf2DataFile(r["dir"] + r["shard"] + r["rest"]));
            Map("GET", region + "/derivativeservice/v2/derivatives/(?<urn>[^/]+)", r => FindSvf2Model(r["urn"]) is JToken model
                ? Json(new JObject { ["guid"] = model["viewableGuid"], ["transform"] = model["transform"] }) : Error(404, "No viewable for that urn"));
            Map("DELETE", region + "/hubs/b\\.(?<hub>[^/]+)/projects/b\\.(?<project>[^/]+)", r => r["hub"] == (string)World["accountId"] && r["project"] == (string)World["projectId"]
                ? new Response { Status = 204 } : Error(404, "No such project"));
        }

        static string Base64UrlEncode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static string Base64UrlDecode(string text)
        {
            try
            {
                string padded = text.Replace('-', '+').Replace('_', '/');
                return Encoding.UTF8.GetString(Convert.FromBase64String(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=')));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>The world's model whose bubble or version urn the segment names, plainly or base64url-encoded once or twice.</summary>
        JToken FindSvf2Model(string segment)
        {
            var once = Base64UrlDecode(segment);
            var names = new[] { segment, once, once == null ? null : Base64UrlDecode(once) };
            return World["models"].Concat(_svf2SetDocuments).FirstOrDefault(m => names.Contains((string)m["bubbleUrn"]) || names.Contains((string)m["versionUrn"]));
        }

        /// <summary>"otg/&lt;lineage id&gt;/&lt;version&gt;/": where a model version's OTG files are.</summary>
        static string Svf2VersionRoot(JToken model)
        {
            return $"otg/{((string)model["lineageUrn"]).Split(':').Last()}/{((string)model["versionUrn"]).Split('=').Last()}/";
        }

        Response Svf2Manifest(Request r)
        {
            var model = FindSvf2Model(r["urn"]);
            if (model == null)
            {
                return Error(404, "No SVF2 derivative for that urn");
            }
            string urn = Base64UrlEncode((string)model["versionUrn"]);
            var data = _svf2Manifests[(string)model["lineageUrn"]];
            var otg = new JObject
            {
                ["version"] = 1,
                ["status"] = "success",
                ["progress"] = "complete",
                ["urn"] = urn,
                ["paths"] = new JObject
                {
                    ["version_root"] = Svf2VersionRoot(model),
                    ["shared_root"] = "otg/shared/",
                    ["global_root"] = "otg/global/",
                    ["global_sharding"] = 12,
                },
                ["pdb_manifest"] = new JObject
                {
                    ["pdb_version_rel_path"] = "pdb/",
                    ["pdb_shared_rel_path"] = "pdb/",
                    ["assets"] = data["assets"],
                },
                ["views"] = data["views"],
            };
            return Json(new JObject
            {
                ["urn"] = urn,
                ["status"] = "success",
                ["progress"] = "complete",
                ["startedAt"] = _manifests[Base64UrlEncode((string)model["bubbleUrn"])]["startedAt"],
                ["children"] = new JArray(new JObject
                {
                    ["type"] = "resource",
                    ["inputFileType"] = Path.GetExtension((string)model["fileName"]).TrimStart('.').ToLowerInvariant(),
                    ["otg_manifest"] = otg,
                }),
            });
        }

        /// <summary>The id mapping file "&lt;version root&gt;pdb/dbid.idx", else a data file (the path arrives URL-encoded as one segment).</summary>
        Response Svf2File(Request r)
        {
            string path = r["path"];
            while (path.Contains("%") && Uri.UnescapeDataString(path) != path)
            {
                path = Uri.UnescapeDataString(path);
            }
            var model = World["models"].FirstOrDefault(m => path == Svf2VersionRoot(m) + "pdb/dbid.idx");
            if (model == null || !(_svf2IdMaps[(string)model["lineageUrn"]] is JArray ids))
            {
                return Svf2DataFile(path.Substring(path.IndexOf('/') + 1));
            }
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                foreach (var id in ids)
                {
                    writer.Write(unchecked((int)(uint)id));
                }
            }
            return Bytes(bytes.ToArray());
        }

        /// <summary>The file of data/svf2/ at the path.</summary>
        Response Svf2DataFile(string path)
        {
            string file = Path.Combine(DataDir, "svf2", path);
            return File.Exists(file) ? Bytes(File.ReadAllBytes(file)) : Error(404, "No such OTG file");
        }
    }
}

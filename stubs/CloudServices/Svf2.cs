// Stand-in for the SVF2 (OTG) derivative CDN of a region ("<cdn>/regions/us/", "<cdn>/regions/eu/"
// or the host root): the OTG manifest of the world's models and their LMV->OTG id mapping file,
// little-endian 32-bit OTG ids indexed by LMV id (data/svf2/idmaps.json).
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        JObject _svf2IdMaps;

        void MapSvf2()
        {
            _svf2IdMaps = (JObject)ReadData("svf2/idmaps.json");
            const string region = "(?:/regions/[a-z]+)?";
            Map("GET", region + "/modeldata/manifest/(?<urn>[^/]+)", Svf2Manifest);
            Map("GET", region + "/modeldata/file/(?<path>.+)", Svf2File);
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
            return World["models"].FirstOrDefault(m => names.Contains((string)m["bubbleUrn"]) || names.Contains((string)m["versionUrn"]));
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
                    ["assets"] = new JArray(new JObject { ["uri"] = "dbid.idx", ["tag"] = "dbid", ["type"] = "DbIdMapping", ["isShared"] = false }),
                },
                ["views"] = new JObject
                {
                    [(string)model["viewableGuid"]] = new JObject { ["role"] = "graphics", ["mime"] = "application/autodesk-otg", ["urn"] = $"{model["viewableGuid"]}/otg_model.json" },
                },
            };
            return Json(new JObject
            {
                ["urn"] = urn,
                ["status"] = "success",
                ["progress"] = "complete",
                ["children"] = new JArray(new JObject
                {
                    ["type"] = "resource",
                    ["inputFileType"] = Path.GetExtension((string)model["fileName"]).TrimStart('.').ToLowerInvariant(),
                    ["otg_manifest"] = otg,
                }),
            });
        }

        /// <summary>The id mapping file "&lt;version root&gt;pdb/dbid.idx" (the path arrives URL-encoded as one segment).</summary>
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
                return Error(404, "No such OTG file");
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
    }
}

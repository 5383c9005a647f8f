// Stand-in for the design derivative service (derivativeservice/v2/): registrations, manifests and
// their status, the derivative files the manifests name (streamed or through a signed URL on this
// server), viewing derivatives, thumbnails, supported formats, mime types, shallow copies and the
// service endpoints. Seeded from data/derivatives/ (one folder per design, named by its base64url
// urn, holding manifest.json and output/); translation is not rebuilt, so a new registration gets a
// manifest that says no derivatives were made.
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
        const string DerivativeUrnPrefix = "urn:adsk.viewing:fs.file:";

        /// <summary>Manifests by design key (the base64url form of the design urn).</summary>
        readonly Dictionary<string, JObject> _manifests = new Dictionary<string, JObject>();
        /// <summary>Job scopes (register keys) of each design and their status.</summary>
        readonly Dictionary<string, Dictionary<string, string>> _derivativeScopes = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Derivative file bytes by derivative urn.</summary>
        readonly Dictionary<string, byte[]> _derivativeFiles = new Dictionary<string, byte[]>();
        /// <summary>Derivative urns by the token of a signed URL handed out.</summary>
        readonly Dictionary<string, string> _signedDerivatives = new Dictionary<string, string>();
        JObject _supported;

        void MapDerivatives()
        {
            SeedDerivatives();
            const string ds = "/derivativeservice/v2";
            const string design = "(?<design>[^/]+)";
            Map("POST", ds + "/registration", RegisterDesign);
            Map("DELETE", ds + "/registration/" + design, r => FindManifest(r, out var key, out _) ?? UnregisterDesign(key));
            Map("GET", ds + "/manifest/" + design + "/all", r => FindManifest(r, out _, out var m) ?? ManifestNode(Augmented(r, m), r.Query["guid"], false));
            Map("GET", ds + "/manifest/" + design + "/status", r => FindManifest(r, out var key, out var m)
                ?? (r.Query["scope"] != null ? ScopeStatus(key, r.Query["scope"]) : ManifestNode(m, r.Query["guid"], true)));
            Map("POST", ds + "/manifest/" + design + "/shallowcopy", r => FindManifest(r, out _, out var m) ?? ShallowCopy(r, m));
            Map("GET", ds + "/supported", r => Json(new JObject(_supported.Properties().Where(p => p.Name != "mimeTypes"))));
            Map("GET", ds + "/mimeType/(?<type>[^/]+)", r => _supported["mimeTypes"][r["type"].ToLowerInvariant()] is JToken mime
                ? Json(new JObject { ["mimeType"] = mime }) : Error(404, "Unknown file type"));
            // Only viewing derivative urns: other derivative files under this path are left to other routes.
            Map("GET", ds + "/derivatives/(?<urn>urn(:|%3[Aa])adsk\\.viewing(:|%3[Aa]).+)", GetDerivative);
            // A token handed out by GetDerivative stays valid for as long as the server runs and
            // can be used again and again. The expiration time sent with the signed URL is never
            // checked here, whereas a real signed URL stops working once it expires.
            Map("GET", ds + "/signed/(?<token>[^/]+)", r => _signedDerivatives.TryGetValue(r["token"], out var urn)
                ? Bytes(_derivativeFiles[urn], MimeOf(urn)) : Error(403, "Signature not valid"), anonymous: true);
            Map("GET", ds + "/viewing/" + design, r => FindManifest(r, out _, out var m) ?? ViewingDerivative(r, m));
            Map("GET", ds + "/thumbnails/" + design, r => FindManifest(r, out _, out var m) ?? Thumbnail(r, m));
            Map("GET", ds + "/endpoints/" + design, r => FindManifest(r, out _, out _) ?? Json(DerivativeEndpoints()));
        }

        void SeedDerivatives()
        {
            string root = Path.Combine(DataDir, "derivatives");
            _supported = (JObject)ReadData("derivatives/supported.json");
            foreach (var folder in Directory.GetDirectories(root))
            {
                string key = Path.GetFileName(folder);
                var manifest = (JObject)ReadData(Path.Combine("derivatives", key, "manifest.json"));
                _manifests[key] = manifest;
                // A seeded design's jobs are its top folders, done when the folder is.
                _derivativeScopes[key] = manifest["children"].ToDictionary(f => (string)f["guid"], f => (string)f["status"] == "success" ? "complete" : "failed");
                foreach (var file in Directory.GetFiles(Path.Combine(folder, "output"), "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    _derivativeFiles[DerivativeUrnPrefix + key + "/" + relative] = File.ReadAllBytes(file);
                }
            }
        }

        /// <summary>
        /// The design key of a path segment: the segment is the base64url of the design urn; when that
        /// urn is itself a base64url urn (a caller that passed the encoded form), it is the key.
        /// </summary>
        static string DesignKey(string segment)
        {
            try
            {
                string padded = segment.Replace('-', '+').Replace('_', '/');
                string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=')));
                return decoded.StartsWith("urn:") ? segment : decoded;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Null when the design of the path is registered, else a 404 answer.</summary>
        Response FindManifest(Request r, out string key, out JObject manifest)
        {
            key = DesignKey(r["design"]);
            manifest = null;
            return key != null && _manifests.TryGetValue(key, out manifest) ? null : Error(404, "Design not registered");
        }

        Response RegisterDesign(Request r)
        {
            var body = r.Json as JObject;
            string key = body?["design"] == null ? null : DesignKey((string)body["design"]);
            if (key == null)
            {
                return Error(400, "A registration needs a design urn");
            }
            bool force = r.Headers["x-ads-force"] == "true" || r.Headers["x-ads-force-all"] == "true";
            if (_manifests.ContainsKey(key) && !force)
            {
                return Json(new JObject { ["result"] = "created", ["registerKeys"] = new JArray { new JArray(_derivativeScopes[key].Keys) } }, 201);
            }
            string scope = Guid.NewGuid().ToString();
            _manifests[key] = new JObject
            {
                ["type"] = "design",
                ["urn"] = key,
                ["owner"] = body["owner"],
                ["status"] = "pending",
                ["progress"] = "0% complete",
                ["success"] = "0%",
                ["hasThumbnail"] = "false",
                ["startedAt"] = DateTime.UtcNow.ToString("o"),
                ["children"] = new JArray(),
                ["messages"] = new JArray(new JObject
                {
                    ["type"] = "warning",
                    ["code"] = "NoTranslation",
                    ["message"] = "Registered, but this stand-in does not translate designs: no derivatives were made.",
                }),
            };
            _derivativeScopes[key] = new Dictionary<string, string> { [scope] = "pending" };
            var registerType = (body["registerType"] as JObject)?.Properties().Where(p => p.Value.Type != JTokenType.Null).Select(p => p.Name);
            return Json(new JObject
            {
                ["result"] = "success",
                ["scope"] = scope,
                // An array of register key arrays; this job's one holds its scope.
                ["registerKeys"] = new JArray { new JArray(scope) },
                ["registerType"] = new JArray(registerType ?? Enumerable.Empty<string>()),
            });
        }

        Response UnregisterDesign(string key)
        {
            _manifests.Remove(key);
            _derivativeScopes.Remove(key);
            return Json(new JObject { ["result"] = "success" });
        }

        /// <summary>The manifest, or the node whose guid is given; status answers leave resource nodes out.</summary>
        static Response ManifestNode(JObject manifest, string guid, bool statusOnly)
        {
            var node = guid == null ? manifest : manifest.DescendantsAndSelf().OfType<JObject>().FirstOrDefault(n => (string)n["guid"] == guid);
            if (node == null)
            {
                return Error(404, "No node with that guid");
            }
            node = (JObject)node.DeepClone();
            if (statusOnly)
            {
                foreach (var resource in node.Descendants().OfType<JObject>().Where(n => (string)n["type"] == "resource").ToList())
                {
                    resource.Remove();
                }
            }
            return Json(node);
        }

        Response ScopeStatus(string key, string scope)
        {
            return _derivativeScopes[key].TryGetValue(scope, out var status)
                ? Json(new JObject { ["scope"] = scope, ["status"] = status, ["urn"] = key })
                : Error(404, "No such scope");
        }

        /// <summary>Each copy gets the source's manifest under its own urn; the derivatives stay shared.</summary>
        Response ShallowCopy(Request r, JObject source)
        {
            var copies = r.Json?["shallowCopies"] as JArray;
            var keys = copies?.Select(c => DesignKey((string)c["urn"] ?? "")).ToList();
            if (keys == null || keys.Count == 0 || keys.Contains(null))
            {
                return Error(400, "Each shallow copy needs a design urn");
            }
            string sourceKey = (string)source["urn"];
            foreach (var key in keys)
            {
                var copy = (JObject)source.DeepClone();
                copy["urn"] = key;
                _manifests[key] = copy;
                _derivativeScopes[key] = new Dictionary<string, string>(_derivativeScopes[sourceKey]);
            }
            return Json(new JObject { ["result"] = "success", ["urns"] = new JArray(keys) });
        }

        Response GetDerivative(Request r)
        {
            string urn = r["urn"];
            if (!_derivativeFiles.ContainsKey(urn))
            {
                return Error(404, "No such derivative");
            }
            if (r.Headers["x-ads-resource-type"] == "signed-url")
            {
                string token = Guid.NewGuid().ToString("N");
                _signedDerivatives[token] = urn;
                return Json(new JObject
                {
                    ["url"] = $"{BaseUrl}/derivativeservice/v2/signed/{token}",
                    ["expiration"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds(),
                });
            }
            return Bytes(_derivativeFiles[urn], MimeOf(urn));
        }

        /// <summary>A derivative file the design's manifest names.</summary>
        Response ViewingDerivative(Request r, JObject manifest)
        {
            string urn = r.Query["derivativeurn"];
            if (r.Query["package"] == "true")
            {
                return Error(501, "This stand-in does not package viewing derivatives");
            }
            bool named = manifest.Descendants().OfType<JObject>().Any(n => (string)n["urn"] == urn);
            return named && urn != null && _derivativeFiles.ContainsKey(urn) ? Bytes(_derivativeFiles[urn], MimeOf(urn)) : Error(404, "No such viewing derivative");
        }

        /// <summary>The smallest thumbnail at least as wide as asked (the largest when none is), or the first.</summary>
        Response Thumbnail(Request r, JObject manifest)
        {
            var thumbnails = manifest.Descendants().OfType<JObject>()
                .Where(n => (string)n["role"] == "thumbnail" && n["urn"] != null && _derivativeFiles.ContainsKey((string)n["urn"]))
                .OrderBy(n => (int?)n["resolution"]?[0] ?? 0).ToList();
            if (thumbnails.Count == 0)
            {
                return Error(404, "The design has no thumbnail");
            }
            int.TryParse(r.Query["width"], out int width);
            var thumbnail = thumbnails.FirstOrDefault(n => ((int?)n["resolution"]?[0] ?? 0) >= width) ?? thumbnails.Last();
            return Bytes(_derivativeFiles[(string)thumbnail["urn"]], (string)thumbnail["mime"] ?? "image/png");
        }

        JObject DerivativeEndpoints()
        {
            const string ds = "/derivativeservice/v2";
            return new JObject
            {
                ["cdn"] = new JObject
                {
                    ["endpoint"] = BaseUrl,
                    ["dsAPIs"] = new JObject
                    {
                        ["base"] = ds,
                        ["manifest"] = ds + "/manifest/:urn",
                        ["thumbnail"] = ds + "/thumbnails/:urn",
                        ["derivative"] = ds + "/derivatives/:derivativeurn",
                    },
                },
                ["apigee"] = new JObject
                {
                    ["endpoint"] = BaseUrl,
                    ["headers"] = new JObject { ["region"] = World["region"] },
                    ["dsAPIs"] = new JObject
                    {
                        ["base"] = ds,
                        ["registration"] = ds + "/registration",
                        ["manifest"] = ds + "/manifest/:urn",
                        ["thumbnail"] = ds + "/thumbnails/:urn",
                        ["derivative"] = ds + "/derivatives/:derivativeurn",
                    },
                },
            };
        }

        string MimeOf(string urn)
        {
            return (string)_supported["mimeTypes"][Path.GetExtension(urn).TrimStart('.').ToLowerInvariant()] ?? "application/octet-stream";
        }
    }
}

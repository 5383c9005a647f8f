// Stand-in for the coordination app service (bim360/coordinationapp/): tip model pages of the world
// project's model sets and latest processed versions of the files in the world's folder (its models
// and the versions of other files in data/coordination/tipmodels.json), and the private
// NWF of an aggregate: storage to upload to, versions, and download of the stored bytes
// (seeded from data/coordination/nwf.json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        class NwfObject
        {
            public string AggregateId;
            public string UploadKey;
            public byte[] Bytes;
        }

        JObject _tipModels;

        /// <summary>Provisioned NWF storage by object id; Bytes is null until uploaded.</summary>
        readonly Dictionary<string, NwfObject> _nwfObjects = new Dictionary<string, NwfObject>();

        /// <summary>NWF versions by aggregate id: "version", "objectId", "createdOn", "fileFormatVersion".</summary>
        readonly Dictionary<string, List<JObject>> _nwfVersions = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Unit ids of the world ("autodesk.unit.unit:feet-2.0.0") by the names the service answers with.</summary>
        static readonly Dictionary<string, string> UnitNames = new Dictionary<string, string>
        {
            ["nanometers"] = "NANOMETER", ["micrometers"] = "MICROMETER", ["millimeters"] = "MILLIMETER", ["centimeters"] = "CENTIMETER",
            ["meters"] = "METER", ["kilometers"] = "KILOMETER", ["feet"] = "FOOT", ["inches"] = "INCH",
        };

        void MapCoordinationApp()
        {
            _tipModels = (JObject)ReadData("coordination/tipmodels.json");
            foreach (var seeded in (JObject)ReadData("coordination/nwf.json"))
            {
                _nwfVersions[seeded.Key] = new List<JObject>();
                foreach (JObject version in seeded.Value)
                {
                    string objectId = Guid.NewGuid().ToString("N");
                    _nwfObjects[objectId] = new NwfObject { AggregateId = seeded.Key, UploadKey = Guid.NewGuid().ToString("N"), Bytes = Encoding.UTF8.GetBytes((string)version["content"]) };
                    _nwfVersions[seeded.Key].Add(new JObject
                    {
                        ["version"] = version["version"],
                        ["objectId"] = objectId,
                        ["createdOn"] = version["createdOn"],
                        ["fileFormatVersion"] = version["fileFormatVersion"],
                    });
                }
            }
            const string project = "/bim360/coordinationapp/v1/projects/(?<project>[^/]+)";
            Map("GET", project + "/modelsets/(?<modelSet>[^/]+)/tipmodels", TipModels);
            Map("POST", project + "/versions/latestprocessed:batch", LatestProcessedVersions);
            const string nwf = project + "/folders/(?<folder>[^/]+)/aggregates/(?<aggregate>[^/]+)/nwf";
            Map("GET", nwf + "/versions/latest", r => FindNwfAggregate(r) ?? LatestNwfVersion(r));
            Map("POST", nwf + "/storage", r => FindNwfAggregate(r) ?? ProvisionNwfStorage(r));
            Map("POST", nwf + "/versions", r => FindNwfAggregate(r) ?? CreateNwfVersion(r));
            // Upload and download addresses carry no token, like signed storage URLs.
            Map("PUT", "/nwf-storage/(?<object>[^/]+)", UploadNwf, anonymous: true);
            Map("GET", "/nwf-storage/(?<object>[^/]+)", DownloadNwf, anonymous: true);
        }

        /// <summary>The world's model as a tip file, with its seeded status, its one viewable and its alignment.</summary>
        JObject TipFile(JToken model)
        {
            string unit = ((string)model["distanceUnit"])?.Split(':').Last().Split('-').First();
            return new JObject
            {
                ["name"] = model["fileName"],
                ["type"] = System.IO.Path.GetExtension((string)model["fileName"]).TrimStart('.').ToLowerInvariant(),
                ["lineageUrn"] = model["lineageUrn"],
                ["versionUrn"] = model["versionUrn"],
                ["bubbleUrn"] = model["bubbleUrn"],
                ["folderUrn"] = World["folderUrn"],
                ["createdAt"] = _tipModels["createdAt"][(string)model["lineageUrn"]],
                ["status"] = _tipModels["status"][(string)model["lineageUrn"]],
                ["viewables"] = new JArray(new JObject { ["viewableName"] = model["viewableName"], ["viewableId"] = model["viewableId"], ["viewableGuid"] = model["viewableGuid"] }),
                ["alignment"] = new JObject
                {
                    ["transform"] = model["transform"],
                    ["upAxis"] = model["upAxis"],
                    ["distanceUnit"] = unit != null && UnitNames.TryGetValue(unit, out var name) ? name : null,
                },
            };
        }

        bool IsWorldProject(Request r) => string.Equals(r["project"], (string)World["projectId"], StringComparison.OrdinalIgnoreCase);

        /// <summary>The newest of each lineage's versions among the files of the world's folder that pass the filter, in folder order.</summary>
        List<JObject> NewestFolderFiles(Func<JObject, bool> filter)
        {
            var files = World["models"].Select(TipFile).Concat(_tipModels["otherFiles"].Select(f => (JObject)f.DeepClone())).Where(filter).ToList();
            foreach (var file in files)
            {
                file["folderUrn"] = World["folderUrn"];
            }
            return files.GroupBy(f => (string)f["lineageUrn"]).Select(g => g.OrderByDescending(f => int.Parse(((string)f["versionUrn"]).Split('=').Last())).First()).ToList();
        }

        /// <summary>
        /// Tip files of the model set's folder, "limit" (else the seeded page size) a page from the
        /// "continuationToken" offset; fileTypeSet=DEFAULT keeps the default file types, none lists all.
        /// A tip file is the newest version of its lineage.
        /// </summary>
        Response TipModels(Request r)
        {
            if (!IsWorldProject(r) || !_modelSets.ContainsKey(r["modelSet"]))
            {
                return Error(404, "No such model set");
            }
            var files = NewestFolderFiles(f => true);
            string fileTypeSet = r.Query["fileTypeSet"];
            if (fileTypeSet == "DEFAULT")
            {
                var types = _tipModels["defaultFileTypes"].Select(t => (string)t).ToList();
                files = files.Where(f => types.Contains((string)f["type"])).ToList();
            }
            else if (fileTypeSet != null)
            {
                return Error(400, $"Unknown file type set {fileTypeSet}");
            }
            int limit = int.TryParse(r.Query["limit"], out var l) && l > 0 ? l : (int)_tipModels["pageSize"];
            int offset = int.TryParse(r.Query["continuationToken"], out var o) ? o : 0;
            string nextUrl = null;
            if (offset + limit < files.Count)
            {
                var query = HttpUtility.ParseQueryString(r.Query.ToString());
                query["continuationToken"] = (offset + limit).ToString();
                nextUrl = BaseUrl + r.Path + "?" + query;
            }
            return Json(new JObject
            {
                ["results"] = new JArray(files.Skip(offset).Take(limit)),
                ["pagination"] = new JObject { ["limit"] = limit, ["offset"] = offset, ["totalResults"] = files.Count, ["nextUrl"] = nextUrl },
            });
        }

        /// <summary>The newest processed (DONE) version of each of 1 to 10 lineages; lineages with none are left out.</summary>
        Response LatestProcessedVersions(Request r)
        {
            if (!IsWorldProject(r))
            {
                return Error(404, "No such project");
            }
            var lineages = (r.Json?["lineageUrns"] as JArray)?.Select(u => (string)u).ToList();
            if (lineages == null || lineages.Count < 1 || lineages.Count > 10)
            {
                return Error(400, "Between 1 and 10 lineage urns are needed");
            }
            var results = new JObject();
            foreach (var file in NewestFolderFiles(f => (string)f["status"] == "DONE" && lineages.Contains((string)f["lineageUrn"])))
            {
                results[(string)file["lineageUrn"]] = file;
            }
            return Json(new JObject { ["results"] = results });
        }

        /// <summary>Null when the aggregate exists, is not deleted and is in the project folder, else an error answer.</summary>
        Response FindNwfAggregate(Request r)
        {
            return FindAggregate(r, out var aggregate) ?? ((bool)aggregate["isDeleted"] ? Error(404, "The aggregate is deleted") : null);
        }

        JObject NwfVersionView(JObject version)
        {
            var view = (JObject)version.DeepClone();
            view["downloadUrl"] = $"{BaseUrl}/nwf-storage/{version["objectId"]}";
            view.Remove("objectId");
            return view;
        }

        Response LatestNwfVersion(Request r)
        {
            var latest = _nwfVersions.TryGetValue(r["aggregate"], out var versions) ? versions.OrderByDescending(v => (int)v["version"]).FirstOrDefault() : null;
            return latest == null ? Error(404, "The aggregate has no NWF yet") : Json(NwfVersionView(latest));
        }

        Response ProvisionNwfStorage(Request r)
        {
            string objectId = Guid.NewGuid().ToString("N");
            var storage = new NwfObject { AggregateId = r["aggregate"], UploadKey = Guid.NewGuid().ToString("N") };
            _nwfObjects[objectId] = storage;
            return Json(new JObject
            {
                ["objectId"] = objectId,
                ["uploadKey"] = storage.UploadKey,
                ["uploadUrl"] = $"{BaseUrl}/nwf-storage/{objectId}?uploadKey={storage.UploadKey}",
            });
        }

        /// <summary>Registers uploaded bytes as the next NWF version; another version number than the latest plus one is a conflict.</summary>
        Response CreateNwfVersion(Request r)
        {
            var body = r.Json as JObject;
            string objectId = (string)body?["objectId"];
            if (objectId == null || !_nwfObjects.TryGetValue(objectId, out var storage) || storage.AggregateId != r["aggregate"] || storage.UploadKey != (string)body["uploadKey"])
            {
                return Error(400, "No storage provisioned with that object id and upload key for this aggregate");
            }
            if (storage.Bytes == null)
            {
                return Error(400, "Nothing was uploaded to that storage");
            }
            if (!_nwfVersions.TryGetValue(r["aggregate"], out var versions))
            {
                _nwfVersions[r["aggregate"]] = versions = new List<JObject>();
            }
            int next = versions.Count == 0 ? 1 : versions.Max(v => (int)v["version"]) + 1;
            if ((int?)body["version"] != next)
            {
                return Error(409, $"The next NWF version is {next}, not {body["version"]}");
            }
            if (versions.Any(v => (string)v["objectId"] == objectId))
            {
                return Error(409, "That upload is already a version");
            }
            var version = new JObject
            {
                ["version"] = next,
                ["objectId"] = objectId,
                ["createdOn"] = DateTimeOffset.UtcNow.ToString("o"),
                ["fileFormatVersion"] = body["fileFormatVersion"],
            };
            versions.Add(version);
            return Json(NwfVersionView(version), 201);
        }

        Response UploadNwf(Request r)
        {
            if (!_nwfObjects.TryGetValue(r["object"], out var storage) || storage.UploadKey != r.Query["uploadKey"])
            {
                return Error(403, "Not a provisioned upload address");
            }
            storage.Bytes = r.Body;
            return new Response { Status = 200 };
        }

        Response DownloadNwf(Request r)
        {
            return _nwfObjects.TryGetValue(r["object"], out var storage) && storage.Bytes != null ? Bytes(storage.Bytes) : Error(404, "Nothing stored there");
        }
    }
}

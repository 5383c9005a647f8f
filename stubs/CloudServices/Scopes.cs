// Stand-in for the cloud model set service (bim360/modelset/): model sets, their latest version and
// their views, seeded from the world in data/world.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>Model sets by id; their versions and views by model set id.</summary>
        readonly Dictionary<string, JObject> _modelSets = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<JObject>> _modelSetVersions = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, JObject>> _modelSetViews = new Dictionary<string, Dictionary<string, JObject>>(StringComparer.OrdinalIgnoreCase);

        void MapScopes()
        {
            SeedScopes();
            const string modelSet = "/bim360/modelset/v3/containers/(?<container>[^/]+)/modelsets/(?<modelSet>[^/]+)";
            Map("GET", modelSet, r => FindModelSet(r, out var set)
                ?? Json(r.Query["showIncludedFolders"] == "true" ? set : new JObject(set.Properties().Where(p => p.Name != "folders"))));
            Map("GET", modelSet + "/versions/latest", r => FindModelSet(r, out _) ?? LatestModelSetVersion(r));
            Map("GET", modelSet + "/views/(?<view>[^/]+)", r => FindModelSet(r, out _)
                ?? (_modelSetViews[r["modelSet"]].TryGetValue(r["view"], out var view) ? Json(view) : Error(404, "No such view")));
        }

        /// <summary>Null when the model set exists in the container, else a 404 answer.</summary>
        Response FindModelSet(Request r, out JObject set)
        {
            return _modelSets.TryGetValue(r["modelSet"], out set) && string.Equals((string)set["containerId"], r["container"], StringComparison.OrdinalIgnoreCase)
                ? null : Error(404, "No such model set");
        }

        /// <summary>The highest version whose status is one of the "status" query values (any status when none).</summary>
        Response LatestModelSetVersion(Request r)
        {
            var statuses = r.Query.GetValues("status");
            var latest = _modelSetVersions[r["modelSet"]]
                .Where(v => statuses == null || statuses.Contains((string)v["status"]))
                .OrderByDescending(v => (int)v["version"]).FirstOrDefault();
            return latest == null ? Error(404, "No model set version with that status") : Json(latest);
        }

        void SeedScopes()
        {
            var w = World;
            string id = (string)w["modelSetId"];
            _modelSets[id] = new JObject
            {
                ["modelSetId"] = id,
                ["containerId"] = w["projectId"],
                ["name"] = w["modelSetName"],
                ["rootFolder"] = w["rootFolderUrn"],
                ["folders"] = new JArray(new JObject { ["folderUrn"] = w["folderUrn"] }),
                ["isDisabled"] = w["modelSetDisabled"],
            };
            // Only one version is seeded per model set, built from the world, so the
            // latest-version route can return only that version or a 404 on a status mismatch. The
            // real service keeps a version for each change to the set.
            _modelSetVersions[id] = new List<JObject>
            {
                new JObject
                {
                    ["modelSetId"] = id,
                    ["version"] = w["modelSetVersion"],
                    ["status"] = w["modelSetVersionStatus"],
                    ["documentVersions"] = new JArray(w["models"].Select(m => new JObject
                    {
                        ["documentStatus"] = m["documentStatus"],
                        ["versionUrn"] = m["versionUrn"],
                        ["bubbleUrn"] = m["bubbleUrn"],
                        ["viewableName"] = m["viewableName"],
                        ["viewableGuid"] = m["viewableGuid"],
                        ["viewableId"] = m["viewableId"],
                        ["originalSeedFileVersionName"] = m["fileName"],
                        ["displayName"] = m["displayName"],
                        ["documentLineage"] = new JObject { ["lineageUrn"] = m["lineageUrn"], ["parentFolderUrn"] = w["folderUrn"] },
                        ["alignment"] = new JObject { ["transform"] = m["transform"], ["upAxis"] = m["upAxis"], ["distanceUnit"] = m["distanceUnit"] },
                    })),
                },
            };
            var viewed = w["models"][0];
            // Only one saved view is seeded, and its definition names just the world's first
            // model, whereas the real service can hold many views per model set.
            _modelSetViews[id] = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase)
            {
                [(string)w["viewId"]] = new JObject
                {
                    ["viewId"] = w["viewId"],
                    ["modelSetId"] = id,
                    ["name"] = w["viewName"],
                    ["definition"] = new JArray(new JObject { ["lineageUrn"] = viewed["lineageUrn"], ["viewableName"] = viewed["viewableName"] }),
                },
            };
        }
    }
}

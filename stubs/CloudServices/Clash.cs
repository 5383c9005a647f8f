// Stand-in for the cloud clash service (bim360/clash/): clash tests of a model set and their assigned
// clash groups, seeded from the world in data/world.json and the clash data in data/clash/clash.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>Clash tests by id; assigned clash groups by clash test id.</summary>
        readonly Dictionary<string, JObject> _clashTests = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<JObject>> _assignedClashGroups = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        void MapClash()
        {
            SeedClash();
            const string container = "/bim360/clash/v3/containers/(?<container>[^/]+)";
            Map("GET", container + "/modelsets/(?<modelSet>[^/]+)/tests", r =>
            {
                var tests = _clashTests.Values.Where(t => Same(t["modelSetId"], r["modelSet"]) && (r.Query["status"] == null || Same(t["status"], r.Query["status"]))).ToList();
                return FindModelSet(r, out _) ?? Paged(r, "tests", tests);
            });
            Map("GET", container + "/tests/(?<test>[^/]+)/assignedclashgroups", r => FindClashTest(r)
                ?? Paged(r, "groups", _assignedClashGroups[r["test"]].Select(g => new JObject { ["id"] = g["id"] }).ToList()));
            Map("POST", container + "/tests/(?<test>[^/]+)/assignedclashgroups/batch", r =>
            {
                var ids = (r.Json ?? new JArray()).Select(id => (string)id).ToList();
                // With issues=true the ids are issue ids, else clash group ids.
                return FindClashTest(r) ?? Json(new JArray(_assignedClashGroups[r["test"]].Where(g => ids.Any(id => Same(g[r.Query["issues"] == "true" ? "issueId" : "id"], id)))));
            });
        }

        static bool Same(JToken value, string text) => string.Equals((string)value, text, StringComparison.OrdinalIgnoreCase);

        /// <summary>Null when the clash test exists in the container, else a 404 answer.</summary>
        Response FindClashTest(Request r)
        {
            return _clashTests.TryGetValue(r["test"], out var test) && Same(test["containerId"], r["container"]) ? null : Error(404, "No such clash test");
        }

        /// <summary>One page of items from the offset in "continuationToken", at most "pageLimit" long.</summary>
        static Response Paged(Request r, string name, List<JObject> items)
        {
            int start = r.Query["continuationToken"] == null ? 0 : int.Parse(r.Query["continuationToken"]);
            int limit = r.Query["pageLimit"] == null ? items.Count : int.Parse(r.Query["pageLimit"]);
            var page = new JObject { ["limit"] = limit };
            if (start + limit < items.Count)
            {
                page["continuationToken"] = (start + limit).ToString();
            }
            return Json(new JObject { [name] = new JArray(items.Skip(start).Take(limit)), ["page"] = page });
        }

        void SeedClash()
        {
            var w = World;
            var clash = ReadData("clash/clash.json");
            string testId = (string)w["clashTestId"];
            _clashTests[testId] = new JObject
            {
                ["id"] = testId,
                ["containerId"] = w["projectId"],
                ["modelSetId"] = w["modelSetId"],
                ["modelSetVersion"] = w["modelSetVersion"],
                ["status"] = "Success",
                ["completedOn"] = clash["completedOn"],
            };
            // Every group's documents are the world's models, numbered from 1 in the world's order.
            var documents = new JArray(w["models"].Select((m, i) => new JObject { ["id"] = i + 1, ["urn"] = m["versionUrn"], ["viewableName"] = m["viewableName"] }));
            _assignedClashGroups[testId] = w["clashGroups"].Select(g => new JObject
            {
                ["id"] = g["id"],
                ["issueId"] = g["issueId"],
                ["clashData"] = new JObject { ["documents"] = documents, ["clashInstances"] = clash["groups"][(string)g["id"]]["clashInstances"] },
            }).ToList();
        }
    }
}

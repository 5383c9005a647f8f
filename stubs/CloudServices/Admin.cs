// Stand-in for the cloud admin (hub and project) service (project/v1/hubs/): the world's account, with
// its region, and its project, with the ACM scopes that grant access to that project's files; and
// further model sets of the world's project (data/models/modelsets.json), each holding some of the
// world's models and models of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        void MapAdmin()
        {
            const string hub = "/project/v1/hubs/b\\.(?<account>[^/]+)";
            Map("GET", hub, r => FindHub(r) ?? Json(new JObject
            {
                ["data"] = new JObject
                {
                    ["type"] = "hubs",
                    ["id"] = "b." + (string)World["accountId"],
                    ["attributes"] = new JObject { ["name"] = "Account", ["region"] = World["region"] },
                },
            }));
            Map("GET", hub + "/projects/b\\.(?<project>[^/]+)", r => FindHub(r)
                ?? (string.Equals(r["project"], (string)World["projectId"], StringComparison.OrdinalIgnoreCase)
                    ? Json(new JObject
                    {
                        ["data"] = new JObject
                        {
                            ["type"] = "projects",
                            ["id"] = "b." + (string)World["projectId"],
                            ["attributes"] = new JObject
                            {
                                ["name"] = "Project",
                                ["scopes"] = new JArray("b360project." + (string)World["projectId"], "O2tenant." + (string)World["accountId"]),
                            },
                        },
                    })
                    : Error(404, "No such project")));
        }

        /// <summary>
        /// Runs after MapScopes (methods run in name order): each seeded set copies the world's model
        /// set and its latest version, keeping the documents of the listed lineages only and adding
        /// its own documents, with the set's own disabled flag, version status and document statuses
        /// (the world's where none is given).
        /// </summary>
        void MapSeededModelSets()
        {
            string worldSet = (string)World["modelSetId"];
            foreach (JObject seeded in ReadData("models/modelsets.json"))
            {
                string id = (string)seeded["modelSetId"];
                var set = (JObject)_modelSets[worldSet].DeepClone();
                set["modelSetId"] = id;
                set["name"] = seeded["name"];
                set["isDisabled"] = seeded["isDisabled"];
                _modelSets[id] = set;
                var version = (JObject)_modelSetVersions[worldSet].Last().DeepClone();
                version["modelSetId"] = id;
                version["version"] = seeded["version"];
                version["status"] = seeded["status"];
                version["documentVersions"] = new JArray(version["documentVersions"]
                    .Where(d => seeded["lineageUrns"].Any(u => (string)u == (string)d["documentLineage"]["lineageUrn"]))
                    .Concat(seeded["documentVersions"] ?? new JArray()));
                foreach (var document in version["documentVersions"])
                {
                    document["documentStatus"] = seeded["documentStatus"]?[(string)document["documentLineage"]["lineageUrn"]] ?? document["documentStatus"];
                }
                _modelSetVersions[id] = new List<JObject> { version };
                _modelSetViews[id] = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>Null when the path names the world's account, else a 404 answer.</summary>
        Response FindHub(Request r)
        {
            return string.Equals(r["account"], (string)World["accountId"], StringComparison.OrdinalIgnoreCase) ? null : Error(404, "No such hub");
        }
    }
}

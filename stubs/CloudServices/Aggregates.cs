// Stand-in for the aggregate service (construction/aggregate/): the aggregates of a project folder
// and their versions, seeded from data/aggregates/aggregates.json and filled by what clients create.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>Aggregates by id, each with its "projectId", "folderUrn" and "versions".</summary>
        readonly Dictionary<string, JObject> _aggregates = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        void MapAggregates()
        {
            foreach (JObject aggregate in ReadData("aggregates/aggregates.json"))
            {
                _aggregates[(string)aggregate["id"]] = aggregate;
            }
            const string folder = "/construction/aggregate/v1/projects/(?<project>[^/]+)/folders/(?<folder>[^/]+)/aggregates";
            const string one = folder + "/(?<aggregate>[^/]+)";
            Map("POST", folder, CreateAggregate);
            Map("GET", one, r => FindAggregate(r, out var a) ?? Json(AggregateView(a)));
            Map("GET", one + "/versions/latest", r => FindAggregate(r, out var a) ?? AggregateVersionAnswer(a, null));
            Map("GET", one + "/versions/(?<version>[0-9]+)", r => FindAggregate(r, out var a) ?? AggregateVersionAnswer(a, int.Parse(r["version"])));
            Map("POST", one + "/versions", r => FindAggregate(r, out var a) ?? CreateAggregateVersion(r, a));
        }

        static Response ResourceError(int status, string title, string detail)
        {
            return Json(new JObject { ["status"] = status, ["title"] = title, ["detail"] = detail }, status);
        }

        /// <summary>Null when the aggregate exists in the project folder (deleted or not), else a 404 answer.</summary>
        Response FindAggregate(Request r, out JObject aggregate)
        {
            return _aggregates.TryGetValue(r["aggregate"], out aggregate)
                && string.Equals((string)aggregate["projectId"], r["project"], StringComparison.OrdinalIgnoreCase)
                && (string)aggregate["folderUrn"] == r["folder"]
                ? null : ResourceError(404, "Not Found", $"No aggregate {r["aggregate"]} in folder {r["folder"]}");
        }

        static JObject AggregateView(JObject aggregate)
        {
            var view = (JObject)aggregate.DeepClone();
            view.Remove("versions");
            return view;
        }

        static Response AggregateVersionAnswer(JObject aggregate, int? version)
        {
            var versions = ((JArray)aggregate["versions"]).Cast<JObject>();
            var found = version == null ? versions.OrderByDescending(v => (int)v["version"]).FirstOrDefault() : versions.FirstOrDefault(v => (int)v["version"] == version);
            return found == null ? ResourceError(404, "Not Found", $"Aggregate {aggregate["id"]} has no version {(version == null ? "yet" : version.ToString())}") : Json(found);
        }

        Response CreateAggregate(Request r)
        {
            if (!string.Equals(r["project"], (string)World["projectId"], StringComparison.OrdinalIgnoreCase))
            {
                return ResourceError(404, "Not Found", $"No project {r["project"]}");
            }
            var body = r.Json as JObject;
            if (string.IsNullOrWhiteSpace((string)body?["name"]))
            {
                return ResourceError(400, "Bad Request", "An aggregate needs a name");
            }
            if (body["extensions"] is JArray extensions && extensions.Any(e => string.IsNullOrEmpty((string)e["typeId"])))
            {
                return ResourceError(400, "Bad Request", "Every extension needs a typeId");
            }
            var aggregate = new JObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["projectId"] = r["project"],
                ["folderUrn"] = r["folder"],
                ["name"] = body["name"],
                ["description"] = body["description"],
                ["isPrivate"] = (bool?)body["isPrivate"] ?? false,
                ["isDeleted"] = false,
                ["createdAt"] = DateTimeOffset.UtcNow.ToString("o"),
                ["extensions"] = body["extensions"] ?? new JArray(),
                ["versions"] = new JArray(),
            };
            _aggregates[(string)aggregate["id"]] = aggregate;
            return Json(AggregateView(aggregate), 201);
        }

        static Response CreateAggregateVersion(Request r, JObject aggregate)
        {
            if ((bool)aggregate["isDeleted"])
            {
                return ResourceError(404, "Not Found", $"Aggregate {aggregate["id"]} is deleted");
            }
            if (!(r.Json?["include"] is JArray include) || include.Any(f => !(f["viewParts"] is JArray parts) || parts.Any(p => string.IsNullOrEmpty((string)p["urn"]))))
            {
                return ResourceError(400, "Bad Request", "A version needs an include list whose view parts all have a urn");
            }
            var versions = (JArray)aggregate["versions"];
            var created = new JObject
            {
                ["version"] = versions.Count == 0 ? 1 : versions.Max(v => (int)v["version"]) + 1,
                ["createdAt"] = DateTimeOffset.UtcNow.ToString("o"),
                ["include"] = include,
            };
            versions.Add(created);
            return Json(created, 201);
        }
    }
}

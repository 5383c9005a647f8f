// Stand-in for the construction admin service's project users (construction/admin/v1/projects/
// {id}/users): the world's project members, seeded from data/users/users.json, paged by limit and
// offset (the server's default page size when no limit is sent) and filtered by filter[name].
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        JObject _users;

        void MapUsers()
        {
            _users = (JObject)ReadData("users/users.json");
            Map("GET", "/construction/admin/v1/projects/(?<project>[^/]+)/users", r =>
            {
                // Only the world's project is known here, so any other project id gets a 404,
                // unlike the real service, which answers for each project the caller can reach.
                if (!string.Equals(r["project"], (string)World["projectId"], StringComparison.OrdinalIgnoreCase)) return Error(404, "No such project");
                var filter = r.Query["filter[name]"];
                var matches = _users["users"].Where(u => string.IsNullOrEmpty(filter)
                    || ((string)u["name"]).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                int limit = r.Query["limit"] != null ? int.Parse(r.Query["limit"]) : (int)_users["defaultLimit"];
                int offset = r.Query["offset"] != null ? int.Parse(r.Query["offset"]) : 0;
                string nextUrl = null;
                if (offset + limit < matches.Count)
                {
                    var query = HttpUtility.ParseQueryString(r.Query.ToString());
                    query["limit"] = limit.ToString();
                    query["offset"] = (offset + limit).ToString();
                    nextUrl = BaseUrl + r.Path + "?" + query;
                }
                return Json(new JObject
                {
                    ["pagination"] = new JObject { ["limit"] = limit, ["offset"] = offset, ["totalResults"] = matches.Count, ["nextUrl"] = nextUrl },
                    ["results"] = new JArray(matches.Skip(offset).Take(limit)),
                });
            });
        }
    }
}

// Stand-in for the app store's public listing (api/v1/apps): its entries, seeded from
// data/appstore/apps.json; a publisher's PUT of an entry replaces its listed version.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>The listing's entries, in their order.</summary>
        JArray _apps;

        void MapAppStore()
        {
            _apps = (JArray)ReadData("appstore/apps.json");
            // The listing is public: the plug-in reads it without a token.
            Map("GET", "/api/v1/apps", r => Json(new JArray(_apps.Where(a => r.Query["store"] == null
                || string.Equals((string)a["store"], r.Query["store"], StringComparison.OrdinalIgnoreCase)))), anonymous: true);
            Map("PUT", "/api/v1/apps/(?<app>[^/]+)", r =>
            {
                var app = _apps.FirstOrDefault(a => (string)a["app_id"] == r["app"]);
                if (app == null) return Error(404, "No such app");
                app["app_version"] = r.Json["app_version"];
                return Json(app);
            });
        }
    }
}

// Stand-in for the ACM session service (oss-ext/v2/acmsessions): a session opened for a set of ACM
// scopes (as the admin service lists them for a project), answered with its id.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>ACM sessions by id, each with the comma-separated scopes it was opened for.</summary>
        readonly Dictionary<string, string> _acmSessions = new Dictionary<string, string>();

        void MapAcm()
        {
            Map("POST", "/oss-ext/v2/acmsessions", r =>
            {
                string scopes = (string)(r.Json as JObject)?["x-ads-acm-scopes"];
                if (string.IsNullOrEmpty(scopes))
                {
                    return Error(400, "An ACM session needs x-ads-acm-scopes");
                }
                string id = Guid.NewGuid().ToString("N");
                _acmSessions[id] = scopes;
                return Json(new JObject { ["acmsession"] = id, ["scopes"] = scopes });
            });
        }
    }
}

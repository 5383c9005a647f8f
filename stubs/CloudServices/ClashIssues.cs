// Stand-in for the derivative service's augmented manifest (header x-ads-augmented-manifest: true) of
// the world's models, asked with the project's ACM scopes (x-ads-acm-scopes, as the worker asks for
// a bubble): the design's manifest with the SVF2 (OTG) child that the SVF2 CDN serves (Svf2.cs), its
// status and whether its publisher supports stable object ids - what clash issues need for SVF2 ids -
// seeded by lineage (data/svf2/augmented.json).
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        /// <summary>The manifest with its SVF2 child when asked for the augmented manifest of a world model with ACM scopes, else the manifest.</summary>
        JObject Augmented(Request r, JObject manifest)
        {
            var model = FindSvf2Model((string)manifest["urn"]);
            if (r.Headers["x-ads-augmented-manifest"] != "true" || r.Headers["x-ads-acm-scopes"] == null || model == null)
            {
                return manifest;
            }
            var seeded = _svf2Augmented[(string)model["lineageUrn"]];
            var svf2 = JObject.Parse(Encoding.UTF8.GetString(Svf2Manifest(new Request { Match = Regex.Match((string)manifest["urn"], "(?<urn>.+)") }).Body));
            var child = (JObject)svf2["children"].First();
            child["status"] = seeded["status"];
            child["otg_manifest"]["pdb_manifest"]["publisher_info"] = new JObject { ["supports_stable_ids"] = seeded["supports_stable_ids"] };
            var augmented = (JObject)manifest.DeepClone();
            ((JArray)augmented["children"]).Add(child);
            return augmented;
        }
    }
}

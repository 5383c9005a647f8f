// Stand-in for the host's reading of the files that a model file opened through a file-protocol
// plug-in names: each name is resolved against the file the way the plug-in answers
// (TryResolveRelative) and the file read through the plug-in of its scheme. The host does not
// parse SVF; it only takes the names an .svf file lists ("assets": [ { "URI": "0.pf" } ]) and the
// units it names ("units": "ft"; meters when it names none).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Pelvotor.Api.Plugins;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public partial class Document
    {
        private static readonly Dictionary<string, Units> SvfUnits = new Dictionary<string, Units>
        {
            ["m"] = Units.Meters, ["cm"] = Units.Centimeters, ["mm"] = Units.Millimeters, ["ft"] = Units.Feet, ["in"] = Units.Inches,
        };

        /// <summary>False when a name cannot be resolved or its file cannot be read.</summary>
        private static bool ReadNamedFiles(FileProtocolPlugin plugin, string fileName, byte[] bytes, out Units units)
        {
            units = Units.Meters;
            if (!fileName.EndsWith(".svf")) return true;
            var svf = JObject.Parse(Encoding.UTF8.GetString(bytes));
            if (svf["units"] != null) units = SvfUnits[(string)svf["units"]];
            return (svf["assets"] ?? new JArray())
                .All(asset => plugin.TryResolveRelative(fileName, (string)asset["URI"], out var child) && ReadThroughFileProtocol(child, out _));
        }
    }
}

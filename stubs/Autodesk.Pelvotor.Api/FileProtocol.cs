// Stand-in for the host's reading of the files that a model file opened through a file-protocol
// plug-in names: each name is resolved against the file the way the plug-in answers
// (TryResolveRelative) and the file read through the plug-in of its scheme. The host does not
// parse SVF; it only takes the names an .svf file lists ("assets": [ { "URI": "0.pf" } ]).
using System.Linq;
using System.Text;
using Autodesk.Pelvotor.Api.Plugins;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public partial class Document
    {
        /// <summary>False when a name cannot be resolved or its file cannot be read.</summary>
        private static bool ReadNamedFiles(FileProtocolPlugin plugin, string fileName, byte[] bytes)
        {
            if (!fileName.EndsWith(".svf")) return true;
            return (JObject.Parse(Encoding.UTF8.GetString(bytes))["assets"] ?? new JArray())
                .All(asset => plugin.TryResolveRelative(fileName, (string)asset["URI"], out var child) && ReadThroughFileProtocol(child));
        }
    }
}

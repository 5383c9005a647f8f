// The example host's look at the issues page's model records (issue J1): points the connector
// stand-in at a JSON file, and prints what the plug-ins' shared model store holds for each model
// of the main document (the store is internal to the plug-ins, so it is reached by reflection).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class ModelRecords
    {
        static Assembly Plugins => AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Pelvotor.Nwi.Plugins");

        /// <summary>Makes the connector stand-in (beside the plug-ins) answer from the given file.</summary>
        public static string UseConnector(string file)
        {
            var connector = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Plugins.Location), "Autodesk.DesktopConnector.API.dll"));
            connector.GetType("Autodesk.DesktopConnector.API.DesktopConnectorService").GetProperty("DataFile").SetValue(null, file);
            return "connector data: " + Path.GetFileName(file);
        }

        /// <summary>Each model's record (source, ids, model, error) and whether it is an issue model, then the view context.</summary>
        public static string Print()
        {
            var type = Plugins.GetType("Pelvotor.Nwi.Plugins.BrowserApplication");
            var app = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var byModel = new[] { typeof(Autodesk.Pelvotor.Api.Model) };
            var lines = Host.MainDocument.Models.Select(m =>
                $"{m.FileName}: issue model {type.GetMethod("IsIssueModel", byModel).Invoke(app, new object[] { m })}; "
                + JsonConvert.SerializeObject(type.GetMethod("GetModelRecord", byModel).Invoke(app, new object[] { m }), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            return string.Join("\n", lines) + "\nview context: " + JsonConvert.SerializeObject(type.GetMethod("ComputeViewContext").Invoke(app, null));
        }
    }
}

// Stand-in for the host's grid import add-in ("NativeExportPluginAdaptor_bim::GridImportPlugin_Import.Pelvotor")
// in its plainest form: it reads the AEC model data file it is given (grids as line curves, levels
// by elevation, and "refPointTransformation" placing them: a 3x3 matrix by rows, then the offset)
// and adds its grids and levels to the main document's grids as one system named after the file.
using System;
using System.IO;
using System.Linq;
using Autodesk.Pelvotor.Api.Plugins;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    [Plugin("NativeExportPluginAdaptor_bim::GridImportPlugin_Import", "Pelvotor")]
    internal class GridImportAddIn : AddInPlugin
    {
        public override int Execute(params string[] parameters) => Import(parameters[0], p => p);

        /// <summary>Imports the file's grids and levels, each point placed by the file's "refPointTransformation" and then by place.</summary>
        internal static int Import(string fileName, Func<Point3D, Point3D> place)
        {
            var data = JObject.Parse(File.ReadAllText(fileName));
            var m = data["refPointTransformation"]?.Select(x => (double)x).ToArray() ?? new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            Point3D Place(double x, double y, double z) => place(new Point3D(
                x * m[0] + y * m[3] + z * m[6] + m[9], x * m[1] + y * m[4] + z * m[7] + m[10], x * m[2] + y * m[5] + z * m[8] + m[11]));
            Point2D Plan(JToken p) { var placed = Place((double)p[0], (double)p[1], (double)p[2]); return new Point2D(placed.X, placed.Y); }

            var system = new GridSystem { DisplayName = Path.GetFileNameWithoutExtension(fileName) };
            foreach (var grid in data["grids"] ?? new JArray())
            {
                system.Lines.Add(new GridLine { DisplayName = (string)grid["label"], Start = Plan(grid["curve"]["start"]), End = Plan(grid["curve"]["end"]) });
            }
            foreach (var level in data["levels"] ?? new JArray())
            {
                system.Levels.Add(new GridLevel { DisplayName = (string)level["name"], Elevation = Place(0, 0, (double)level["elevation"]).Z });
            }
            Application.MainDocument.Grids.AddSystem(system);
            return 0;
        }
    }
}

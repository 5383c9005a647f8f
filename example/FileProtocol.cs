// The example host's file-protocol actions (issue J2): open a model URL as the host opens a file
// (a URL whose scheme a file-protocol plug-in supports is read through that plug-in), and print the
// document's models (units, transform offset) and grids.
using System.Linq;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class FileProtocol
    {
        /// <summary>Opens the URL in the main document (its models cleared first), as File > Open does.</summary>
        public static object Open(string url) => $"open: {Host.MainDocument.TryOpenFile(url)}\n{Models()}";

        public static string Models()
        {
            var doc = Host.MainDocument;
            return string.Join("\n", new[] { $"document units: {doc.Units}, {doc.Models.Count} models" }
                .Concat(doc.Models.Select(m => $"model {m.FileName}: units {m.Units}, offset ({m.Transform.Translation.X}, {m.Transform.Translation.Y}, {m.Transform.Translation.Z})"))
                .Concat(doc.Grids.Systems.Select(s => $"grids {s.DisplayName}: lines {string.Join(", ", s.Lines.Select(l => $"{l.DisplayName} ({l.Start.X},{l.Start.Y})-({l.End.X},{l.End.Y})"))}; levels {string.Join(", ", s.Levels.Select(l => $"{l.DisplayName} {l.Elevation}"))}")));
        }
    }
}

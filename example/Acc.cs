// The example host's cloud-document actions (issue J3): open an nwacc aggregate URL, Save, Save As
// and Append through the host stand-in (which calls the plug-ins' ACC interface), print the
// document's aggregate state and what the cloud stand-in holds for it, and ask the interface for
// a model's physical URL.
using System;
using System.Linq;
using System.Net;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class AccSession
    {
        /// <summary>The URL of the aggregate saved last in this session.</summary>
        static string _saved;

        /// <summary>Opens the URL (none: the aggregate saved last) at the version given last (none: the latest) in a fresh main document.</summary>
        public static object Open(string argument)
        {
            var words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var version = 0;
            var numbered = words.Length > 0 && int.TryParse(words.Last(), out version);
            Document.NewFile();
            var result = Host.MainDocument.OpenAccAggregate(words.Length > (numbered ? 1 : 0) ? words[0] : _saved, version);
            return $"open: {result}\n{State()}";
        }

        public static object SaveAs()
        {
            var answer = Host.MainDocument.SaveAsAcc(out var saved);
            _saved = Host.MainDocument.Aggregate?.Url ?? _saved;
            return $"save as: dialog {answer}, save {saved}\n{State()}";
        }

        public static object Save() => $"save: {Host.MainDocument.SaveAcc()}\n{State()}";

        public static object Append() => $"append: {Host.MainDocument.AppendAcc()}";

        /// <summary>The physical URL the interface gives for the main document's model of that index.</summary>
        public static object PhysicalUrl(string index)
        {
            var result = LcAccInterface.Current.GetModelPhysicalURL(Host.MainDocument.Models[int.Parse(index)].FileName, out var url);
            return $"{result}: {url}";
        }

        /// <summary>The main document's aggregate, the last loaded one, its NWF and models.</summary>
        public static string State()
        {
            var doc = Host.MainDocument;
            var a = doc.Aggregate;
            var last = LcAccAggregateDocument.LastLoaded();
            return string.Join("\n", new[]
            {
                a == null ? "aggregate: none" : $"aggregate: {a.Url}\n  name \"{a.Name}\", description \"{a.Description}\", private {a.IsPrivate}, version {a.AggregateVersion}, NWF version {a.NwfVersion} (format {(int)a.RequiredNwfFormatVersion})",
                last == null ? "last loaded: none" : $"last loaded: {(last.Url == a?.Url ? "that aggregate" : last.Url)}, version {last.AggregateVersion}, NWF version {last.NwfVersion}, {last.GetNumModels()} models",
                doc.NwfFile == null ? "NWF file: none" : "NWF file: " + System.IO.File.ReadAllText(doc.NwfFile),
            }.Concat(doc.Models.Select(m => $"model {m.FileName}: units {m.Units}, translation {m.Transform.Translation.X},{m.Transform.Translation.Y},{m.Transform.Translation.Z}"))
             .Concat(new[] { "grids: " + string.Join(", ", doc.Grids.Systems.Select(g => $"{g.DisplayName} ({g.Lines.Count} lines, {g.Levels.Count} levels)")) }));
        }

        /// <summary>What the cloud stand-in holds for the document's aggregate: its latest version's models and its latest NWF version.</summary>
        public static object Cloud()
        {
            var url = new Uri(Host.MainDocument.Aggregate.Url);
            var s = url.Segments.Select(x => x.TrimEnd('/')).ToArray();
            var api = Environment.GetEnvironmentVariable("NWI_API_HOST");
            using (var http = new WebClient())
            {
                http.Headers[HttpRequestHeader.Authorization] = "Bearer example";
                string Get(string path)
                {
                    try { return http.DownloadString(api + path); }
                    catch (WebException e) when (e.Response is HttpWebResponse r) { return $"{(int)r.StatusCode} {new System.IO.StreamReader(r.GetResponseStream()).ReadToEnd()}"; }
                }
                return string.Join("\n",
                    "aggregate latest version: " + Get($"/construction/aggregate/v1/projects/{s[7]}/folders/{s[9]}/aggregates/{s[11]}/versions/latest"),
                    "NWF latest version: " + Get($"/bim360/coordinationapp/v1/projects/{s[7]}/folders/{s[9]}/aggregates/{s[11]}/nwf/versions/latest"));
            }
        }
    }
}

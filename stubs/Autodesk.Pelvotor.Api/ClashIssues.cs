// Stand-in for the Pelvotor host's part in clash issues: the main document's one clash part (kept
// across opened documents, as the host keeps it), running a clash-result action plug-in on chosen
// results (as the clash results' context menu does), finding and printing results with their status
// and external link, and printing what the isolate tool isolated.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;

namespace Autodesk.Pelvotor.Api
{
    public partial class Document
    {
        /// <summary>
        /// The host has one clash part for its main document: a document opened as the main one takes
        /// the previous main document's part, holding this document's own tests (none when it has none).
        /// </summary>
        internal void TakeMainClashPart(Document previous)
        {
            if (previous == this) return;
            var part = previous?.Clash ?? Clash ?? new DocumentClash(this);
            part.TestsData.Reload(this, Clash?.TestsData.Tests.ToList() ?? new List<SavedItem>());
            Clash = part;
        }
    }
}

namespace Autodesk.Pelvotor.Api.Clash
{
    public partial class DocumentClashTests
    {
        /// <summary>Makes the part the given document's, holding the given tests.</summary>
        internal void Reload(Document document, IList<SavedItem> tests)
        {
            _document = document;
            Value.TestsRoot.Children.Clear();
            foreach (var test in tests) Value.TestsRoot.Add(test);
        }

        /// <summary>A result or group by its name, or by "test/result" when names repeat across tests.</summary>
        public SavedItem FindResult(string name)
        {
            var parts = name.Split('/');
            return AllItems.Where(i => i is IClashResult && i.DisplayName == parts.Last())
                .FirstOrDefault(i => parts.Length == 1 || i.Parent is ClashTest t && t.DisplayName == parts[0] || i.Parent?.Parent?.DisplayName == parts[0])
                ?? throw new ArgumentException("No clash result named " + name);
        }

        /// <summary>Each test with its groups and results, their status and external link.</summary>
        public string Print()
        {
            var lines = new List<string>();
            void Add(SavedItem item, string indent)
            {
                var result = item as IClashResult;
                lines.Add(indent + item.DisplayName + (result == null ? "" : $": {result.Status}{(result.ExternalLink != null ? ", link: " + result.ExternalLink : "")}"));
                if (item is GroupItem group) foreach (var child in group.Children) Add(child, indent + "  ");
            }
            foreach (var test in Tests) Add(test, "");
            return string.Join("\n", lines);
        }
    }
}

namespace Autodesk.Pelvotor.Api.Plugins
{
    public static class ClashResultActions
    {
        /// <summary>
        /// Runs a clash-result action plug-in on the items as the host's context menu does:
        /// BeginExecute, ExecuteAction per item (the first only when the plug-in takes one), EndExecute.
        /// </summary>
        public static void Run(string pluginId, IEnumerable<SavedItem> items)
        {
            var record = Application.Plugins.FindPlugin(pluginId) ?? throw new ArgumentException("No plug-in " + pluginId);
            var plugin = (ClashResultActionPlugin)record.LoadPlugin();
            plugin.BeginExecute();
            foreach (var item in plugin.SupportsMultipleItems() ? items : items.Take(1))
            {
                if (!plugin.ExecuteAction(item)) break;
            }
            plugin.EndExecute();
        }
    }
}

namespace Autodesk.Pelvotor.Api.Interop
{
    public static class LcOpIsolateToolPrinting
    {
        /// <summary>What is isolated, a line per selection with its colour; "nothing" when not isolating.</summary>
        public static string Print(this LcOpIsolateTool tool) => !tool.IsIsolating ? "nothing isolated" : string.Join("\n",
            tool.Selections.Select(s => $"{s.Item2}: {string.Join(", ", s.Item1.Select(i => i.DisplayName))}"));
    }
}

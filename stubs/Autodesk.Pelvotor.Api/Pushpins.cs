// Stand-in for the Pelvotor host API's view input and overlay as the host runs them: pick
// rectangles move with the camera, mouse input in view pixels goes to the input plug-ins and then
// to the current tool plug-in, and what an overlay render drew can be summarised.
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Pelvotor.Api.Plugins;

namespace Autodesk.Pelvotor.Api
{
    public partial class View
    {
        /// <summary>The camera the description's pick rectangles are drawn for; null keeps them where they are.</summary>
        public Viewpoint DescribedViewpoint { get; set; }

        /// <summary>The item's pick rectangle moved as its point moves from the described camera to the current one; null when the point is behind either.</summary>
        internal RectangleF? PickRectangleOf(ModelItem item)
        {
            if (!item.PickRectangle.HasValue || DescribedViewpoint == null || item.Point == null) return item.PickRectangle;
            var from = Project(DescribedViewpoint, item.Point, Width, Height);
            var to = Project(_viewpoint, item.Point, Width, Height);
            if (from == null || to == null) return null;
            var r = item.PickRectangle.Value;
            r.Offset((float)(to.X - from.X), (float)(to.Y - from.Y));
            return r;
        }

        public string MouseDown(int x, int y, ushort button = 1, KeyModifiers modifiers = KeyModifiers.None) =>
            Dispatch(p => p.MouseDown(this, modifiers, button, x, y, 0), t => t.MouseDown(this, modifiers, button, x, y, 0));

        public string MouseUp(int x, int y, ushort button = 1, KeyModifiers modifiers = KeyModifiers.None) =>
            Dispatch(p => p.MouseUp(this, modifiers, button, x, y, 0), t => t.MouseUp(this, modifiers, button, x, y, 0));

        public string MouseMove(int x, int y, KeyModifiers modifiers = KeyModifiers.None) =>
            Dispatch(p => p.MouseMove(this, modifiers, x, y, 0), t => t.MouseMove(this, modifiers, x, y, 0));

        /// <summary>A move with a button held: input plug-ins get MouseDrag, the tool a move.</summary>
        public string MouseDrag(int x, int y, KeyModifiers modifiers = KeyModifiers.None) =>
            Dispatch(p => p.MouseDrag(this, modifiers, x, y, 0), t => t.MouseMove(this, modifiers, x, y, 0));

        /// <summary>
        /// Redraws a pending overlay first (as the host does between events), then offers the event
        /// to each enabled input plug-in in load order, then to the current custom tool; returns the
        /// id of the plug-in that took it, or null.
        /// </summary>
        private string Dispatch(Func<InputPlugin, bool> input, Func<ToolPlugin, bool> tool)
        {
            if (PendingRedraw != ViewRedrawRequests.None) RenderOverlay();
            foreach (var record in Application.Plugins.Records.Where(r => typeof(InputPlugin).IsAssignableFrom(r.PluginType) && r.IsEnabled).ToList())
            {
                if (input((InputPlugin)record.LoadPlugin())) return record.Id;
            }
            var current = _document.Tool.Value == Tool.CustomTool ? _document.Tool.CustomToolPlugin : null;
            return current != null && tool(current) ? current.Id : null;
        }
    }

    public partial class Graphics
    {
        /// <summary>What was drawn: the circles grouped by centre (one pin each), and the texts.</summary>
        public string Summary()
        {
            var circles = Operations.Select(o => Regex.Match(o, @"^circle (\(.*?\)) r=(\S+) (\w+)")).Where(m => m.Success).ToList();
            var centres = circles.GroupBy(m => m.Groups[1].Value)
                .Select(g => $"{g.Key}: {g.Count()} ({string.Join(", ", g.Select(m => $"r={m.Groups[2].Value} {m.Groups[3].Value}"))})");
            var texts = Operations.Where(o => o.StartsWith("text ")).Select(o => o.Substring(5));
            return $"{circles.Count} circles around {centres.Count()} centres{string.Concat(centres.Select(c => "\n  " + c))}\ntexts: {(texts.Any() ? string.Join("; ", texts) : "none")}";
        }
    }
}

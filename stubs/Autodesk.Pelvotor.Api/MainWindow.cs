// Stand-in for the Pelvotor host's main window: a WinForms form whose dock panes (one per dock
// pane plug-in, docked right) host the controls that DockPanePlugin.CreateControlPane returns.
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Plugins;

namespace Autodesk.Pelvotor.Api.ApplicationParts
{
    public class MainWindow : Form
    {
        private readonly Dictionary<DockPanePlugin, Panel> _panes = new Dictionary<DockPanePlugin, Panel>();

        public MainWindow()
        {
            Text = Application.Version.RuntimeProductName;
            Width = 1280;
            Height = 800;
        }

        public IReadOnlyDictionary<DockPanePlugin, Panel> Panes => _panes;

        /// <summary>Shows or hides the plug-in's pane; its control is created the first time it shows.</summary>
        internal void UpdatePane(DockPanePlugin plugin)
        {
            if (!_panes.TryGetValue(plugin, out var pane))
            {
                if (!plugin.Visible) return;
                var attribute = plugin.GetType().GetCustomAttribute<DockPanePluginAttribute>();
                pane = new Panel
                {
                    Dock = DockStyle.Right,
                    Width = attribute?.PreferredWidth ?? 300,
                    AutoScroll = attribute?.AutoScroll ?? false,
                    Text = plugin.GetString("DisplayName") ?? plugin.Id,
                };
                _panes[plugin] = pane;
                Controls.Add(pane);
                var control = plugin.CreateControlPane();
                if (control != null)
                {
                    control.Dock = DockStyle.Fill;
                    pane.Controls.Add(control);
                }
            }
            pane.Visible = plugin.Visible;
        }

        /// <summary>Destroys the plug-in's pane control (the host does this when the plug-in unloads).</summary>
        internal void ClosePane(DockPanePlugin plugin)
        {
            if (!_panes.TryGetValue(plugin, out var pane)) return;
            _panes.Remove(plugin);
            Controls.Remove(pane);
            var control = pane.Controls.Count > 0 ? pane.Controls[0] : null;
            pane.Controls.Clear();
            plugin.DestroyControlPane(control);
            pane.Dispose();
        }
    }
}

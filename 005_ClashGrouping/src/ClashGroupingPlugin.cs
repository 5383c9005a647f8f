using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Plugins;

namespace ClashGrouping
{
    /// <summary>The clash grouping pane; 010's command handler toggles it by this id.</summary>
    [Plugin("NWI.Clash.Grouping", "JALRANIX")]
    [DockPanePlugin(420, 600, AutoScroll = true)]
    public class ClashGroupingPlugin : DockPanePlugin
    {
        public override Control CreateControlPane()
        {
            return new GroupingView(new GroupingOptionsVM());
        }

        public override void DestroyControlPane(Control pane)
        {
            (pane as GroupingView)?.Options.Dispose();
            pane?.Dispose();
        }
    }
}

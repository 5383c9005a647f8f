/*
 * Handles this plugin's ribbon buttons: the host asks CanExecuteCommand for each button's enabled,
 * visible or checked state or its display name, then calls ExecuteCommand with the button's id
 * when it is pressed. Both methods switch on the same id strings, which must agree with the
 * attributes on the class. The browser button and the clash grouping button each toggle a dock
 * pane plugin found by its id, the latter loading its plugin on first use. The About button's name
 * comes from the configured host's label, built once and cached in a field. About and help act
 * only while the watcher reports the app enabled.
 */
using System;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Plugins;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// The command ids here must match the ribbon layout XAML.
    /// </summary>
    [Plugin("Nwi.BrowserCommandHandlerPlugin", "JALRANIX")]
    [Strings("Nwi.BrowserCommandHandlerPlugin.name")]
    [RibbonLayout("Nwi.BrowserCommandHandlerPlugin.xaml")]
    [RibbonTab("ID_NWI_RIBBON_TAB")]
    [Command("ID_NWI_RIBBON_BUTTON_BROWSER", CanToggle = true)]
    [Command("ID_NWI_RIBBON_BUTTON_STATUS_MAPPING", LoadForCanExecute = true)]
    [Command("ID_NWI_RIBBON_BUTTON_PICKER_OPEN", LoadForCanExecute = true)]
    [Command("ID_NWI_RIBBON_BUTTON_PICKER_APPEND", LoadForCanExecute = true)]
    [Command("ID_NWI_RIBBON_BUTTON_ABOUT", LoadForCanExecute = true)]
    [Command("ID_NWI_RIBBON_BUTTON_CLASH_GROUP", LoadForCanExecute = true)]
    public class BrowserCommandHandlerPlugin : CommandHandlerPlugin
    {
        public static bool OpeningFromPicker = false;

        /// <summary>
        /// Cache for the About button's host label: null until first requested, then the empty
        /// string for the default host or that host's label.
        /// </summary>
        string _hostOptLabel = null;
        
        /// <summary>
        /// Dispatches on the id the host passes; parameters are ignored, and an id not listed falls
        /// through and still returns 0.
        /// </summary>
        public override int ExecuteCommand(string name, params string[] parameters)
        {
            switch (name)
            {
                case "ID_NWI_RIBBON_BUTTON_BROWSER":
                    ToggleIssues();
                    break;
                case "ID_NWI_RIBBON_BUTTON_STATUS_MAPPING":
                    StatusMappingDialog.ShowModal();
                    break;
                case "ID_NWI_RIBBON_BUTTON_PICKER_OPEN":
                    ModelPickerDialog.Instance.ShowModal(ModelPickerDialog.PickerMode.OPEN);
                    break;
                case "ID_NWI_RIBBON_BUTTON_PICKER_APPEND":
                    ModelPickerDialog.Instance.ShowModal(ModelPickerDialog.PickerMode.APPEND);
                    break;
                case "ID_NWI_RIBBON_BUTTON_ABOUT":
                    About();
                    break;
                case "ID_NWI_RIBBON_BUTTON_CLASH_GROUP":
                    LaunchClashGrouping();
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Reads the browser pane's current visibility and sets the opposite; CanExecuteCommand
        /// reads the same pane id to drive the button's checked state.
        /// </summary>
        private static void ToggleIssues()
        {
            var visible = Autodesk.Pelvotor.Api.Application.Gui.GetDockPanePluginVisibility("Nwi.BrowserDockPanePlugin.JALRANIX");
            ShowIssues(!visible);
        }

        public static void ShowIssues(bool isVisible)
        {
            Autodesk.Pelvotor.Api.Application.Gui.SetDockPanePluginVisibility("Nwi.BrowserDockPanePlugin.JALRANIX", isVisible);
        }

        /// <summary>
        /// Builds the label on the first call and reuses it afterwards, so a host change after that
        /// first query does not alter the About button text.
        /// </summary>
        private string GetCustomOpt()
        {
            if (_hostOptLabel == null)
            {
                _hostOptLabel = BuildCustomOpt();
            }
            return _hostOptLabel;
        }

        private string BuildCustomOpt()
        {
            var server = Options.Instance.GetHost(Autodesk.Pelvotor.Api.Application.Gui.ServerType);
            // A host labeled "Default" yields an empty string, which CanExecuteCommand treats as
            // no override, so the button keeps its normal name.
            if (server.Label == "Default")
            {
                return "";
            }

            return server.Label;
        }

        /// <summary>
        /// Unknown ids are passed to the base class.
        /// </summary>
        public override CommandState CanExecuteCommand(string name)
        {
            switch (name)
            {
                case "ID_NWI_RIBBON_BUTTON_BROWSER":
                    {
                        bool visible = Autodesk.Pelvotor.Api.Application.Gui.GetDockPanePluginVisibility("Nwi.BrowserDockPanePlugin.JALRANIX");
                        return new CommandState { IsEnabled = true, IsChecked = visible };
                    }
                case "ID_NWI_RIBBON_BUTTON_STATUS_MAPPING":
                    {
                        var visible = false;
                        // Hidden and disabled unless status syncing is on and the main document
                        // returns a clash object; both flags take the same value.
                        if (Options.Instance.StatusSyncingEnabled)
                        {
                            visible = Autodesk.Pelvotor.Api.Application.MainDocument.GetClash() != null;
                        }
                        return new CommandState { IsEnabled = visible, IsVisible = visible };
                    }
                case "ID_NWI_RIBBON_BUTTON_PICKER_OPEN":
                    {
                        return new CommandState { IsEnabled = true, IsVisible = Options.Instance.ModelCoordinationSupport};
                    }
                case "ID_NWI_RIBBON_BUTTON_PICKER_APPEND":
                    {
                        // Append shares Open's visibility rule but is enabled only while the
                        // application reports append as allowed.
                        return new CommandState { IsEnabled = BrowserApplication.Instance.AppendEnabled, IsVisible = Options.Instance.ModelCoordinationSupport };
                    }
                case "ID_NWI_RIBBON_BUTTON_ABOUT":
                    {
                        var custom = GetCustomOpt();
                        if (string.IsNullOrEmpty(custom))
                        {
                            return new CommandState { IsEnabled = true };
                        }
                        else
                        {
                            // Example: with a host labeled "Staging", the localized format is
                            // filled with "Staging" as argument 0 and the result replaces the
                            // button's name.
                            var format = BrowserApplication.Instance.StringProvider.GetString("AboutButtonOverrideFmt");
                            var uiOverrideString = string.Format(format, custom);
                            return new CommandState { IsEnabled = true, OverrideDisplayName = uiOverrideString };
                        }
                    }
                case "ID_NWI_RIBBON_BUTTON_CLASH_GROUP":
                    // Always enabled; shown only when HaveClashGrouping finds the clash grouping
                    // dock pane plugin registered and enabled.
                    return new CommandState { IsEnabled = true, IsVisible = HaveClashGrouping() };
                default:
                    return base.CanExecuteCommand(name);
            }
        }


        /// <summary>
        /// Shows nothing while the watcher reports the app disabled.
        /// </summary>
        public void About()
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                // Shift is read from the live keyboard state when About runs; holding it appends
                // the last loaded aggregate document's address and versions, or a line saying none
                // is loaded.
                var shiftHeld = (Control.ModifierKeys & Keys.Shift) != 0;

                // The version shown is the file version of the assembly this code runs from.
                var pluginVersionString = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                var pluginCaption = BrowserApplication.Instance.StringProvider.GetString("AboutBoxCaption");
                var pluginAbout = string.Format(BrowserApplication.Instance.StringProvider.GetString("AboutBoxTextFmt"), pluginVersionString);
                if (shiftHeld)
                {
                    var aggregate = Autodesk.Pelvotor.Api.Interop.LcAccAggregateDocument.LastLoaded();
                    pluginAbout += "\n";
                    if (aggregate != null)
                    {
                        pluginAbout += $"{aggregate.Url}\n";
                        pluginAbout += $"Version: {aggregate.AggregateVersion}\n";
                        pluginAbout += $"NWF Version: {aggregate.NwfVersion}";
                    }
                    else
                    {
                        pluginAbout += $"No aggregate loaded.";
                    }
                }

                MessageBox.Show(pluginAbout, pluginCaption);
            }
        }

        /// <summary>
        /// Acts only on a registered, enabled dock pane record; its plugin is loaded the first
        /// time, and each call then flips the pane's visibility.
        /// </summary>
        public void LaunchClashGrouping()
        {
            var pluginId = "NWI.Clash.Grouping.JALRANIX";
            var pluginRecord = Autodesk.Pelvotor.Api.Application.Plugins.FindPlugin(pluginId);
            if (pluginRecord != null && pluginRecord is DockPanePluginRecord && pluginRecord.IsEnabled)
            {
                if (pluginRecord.LoadedPlugin == null)
                {
                    pluginRecord.LoadPlugin();
                }
                // If loading did not produce a dock pane plugin, nothing changes.
                if (pluginRecord.LoadedPlugin is DockPanePlugin dockPanePlugin)
                {
                    dockPanePlugin.Visible = !dockPanePlugin.Visible;
                }
            }
        }

        private bool HaveClashGrouping()
        {
            var pluginId = "NWI.Clash.Grouping.JALRANIX";
            var pluginRecord = Autodesk.Pelvotor.Api.Application.Plugins.FindPlugin(pluginId);
            if (pluginRecord != null && pluginRecord is DockPanePluginRecord && pluginRecord.IsEnabled)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true whether or not help was launched; help opens with no topic, and only while
        /// the watcher reports the app enabled.
        /// </summary>
        public override bool TryShowCommandHelp(string name)
        {
            if (WatcherPlugin.Instance.AppEnabled)
            {
                BrowserApplication.Instance.Application.LaunchHelp(null);
            }

            return true;
        }
    }
}

// The example host's part for About, help, the update check and assignees (issue J8): reads and
// answers the open message box, sets the host's language, asks a pane or command for help, runs
// the plug-in's update check, publishes a version to the app store stand-in, writes the ignore
// file, and asks the registered assignee provider. Plug-in internals are reached by reflection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Plugins;
using Autodesk.Pelvotor.Gui.Interface;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class About
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static Assembly Plugins => AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Pelvotor.Nwi.Plugins");

        static object BrowserApplication => Plugins.GetType("Pelvotor.Nwi.Plugins.BrowserApplication").GetProperty("Instance", Any).GetValue(null);

        /// <summary>msgbox [button]: the open message box's caption and text; clicks the named button (OK when none).</summary>
        public static object MessageBox(string button)
        {
            var box = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null) return "no message box open";
            var text = $"[{box.Text}] {box.GetType().GetField("msgbox_text", Any).GetValue(box)}";
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == (button == "" ? "OK" : button)).PerformClick();
            return text;
        }

        /// <summary>help pane|highlight|point|command: the host's help request to the issues pane or the About command's handler; prints the help language the plug-in picks.</summary>
        public static object Help(string where)
        {
            var pane = (DockPanePlugin)Host.Plugins.FindPlugin("Nwi.BrowserDockPanePlugin.JALRANIX").LoadPlugin();
            var handler = (CommandHandlerPlugin)Host.Plugins.FindCommandHandler("ID_NWI_RIBBON_BUTTON_ABOUT").LoadPlugin();
            var language = BrowserApplication.GetType().GetMethod("GetSupportedHelpLanguage", Any).Invoke(BrowserApplication, null);
            string outcome;
            try
            {
                outcome = "handled: " + (where == "pane" ? pane.TryShowHelp() : where == "highlight" ? pane.TryShowHelpForHighlight()
                    : where == "point" ? pane.TryShowHelpAtScreenPoint(100, 100) : handler.TryShowCommandHelp("ID_NWI_RIBBON_BUTTON_ABOUT"));
            }
            catch (Exception e)
            {
                outcome = $"launch failed: {e.GetType().Name}: {e.Message}";
            }
            return $"{outcome}; host language {Host.Version.RuntimeLanguage} -> help language {language}";
        }

        /// <summary>readoptions: the plug-in's option properties as it reads them from the host's store, the page host it picks, and the latest page's browser settings.</summary>
        public static object ReadOptions()
        {
            var options = Plugins.GetType("Pelvotor.Nwi.Plugins.Options").GetProperty("Instance").GetValue(null);
            var host = options.GetType().GetMethod("GetHost", new[] { typeof(Autodesk.Pelvotor.Api.ServerType) }).Invoke(options, new object[] { Host.Gui.ServerType });
            var settings = Microsoft.Web.WebView2.Core.CoreWebView2.Latest?.Settings;
            return string.Join("\n", options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => $"{p.Name} = {p.GetValue(options)}"))
                + $"\nGetHost({Host.Gui.ServerType}) = {host.GetType().GetProperty("Label").GetValue(host)} {host.GetType().GetProperty("Url").GetValue(host)}"
                + (settings == null ? "" : $"\npage dev tools: {settings.AreDevToolsEnabled}, accelerator keys: {settings.AreBrowserAcceleratorKeysEnabled}");
        }

        /// <summary>updatecheck: runs the update check that GuiCreated starts, and prints how it ended.</summary>
        public static async Task<object> UpdateCheck()
        {
            var watcher = Host.Plugins.FindPlugin("Nwi.WatcherPlugin.ADSK").LoadedPlugin;
            var started = DateTime.Now;
            try
            {
                await (Task)watcher.GetType().GetMethod("ShowAppStoreStatus", Any).Invoke(watcher, null);
                return new { offered = false, seconds = Math.Round((DateTime.Now - started).TotalSeconds, 1), ignoreFile = IgnoreFileState() };
            }
            catch (Exception e)
            {
                return new { offered = true, seconds = Math.Round((DateTime.Now - started).TotalSeconds, 1), dialog = $"{e.GetType().Name}: {e.Message}", ignoreFile = IgnoreFileState() };
            }
        }

        /// <summary>appstore &lt;version&gt;: publishes the plug-in's entry in the app store stand-in at that version.</summary>
        public static object Publish(string version)
        {
            using (var client = new WebClient())
            {
                client.Headers.Add("Authorization", "Bearer publisher");
                client.Headers.Add("Content-Type", "application/json");
                return client.UploadString(Environment.GetEnvironmentVariable("NWI_API_HOST") + "/api/v1/apps/YOUR_APP_STORE_ID", "PUT", "{\"app_version\": \"" + version + "\"}");
            }
        }

        /// <summary>ignorefile [version]: writes the version into the plug-in's IgnoreVersion.txt (as "Don't show again" does), or deletes it; then prints it.</summary>
        public static object IgnoreFile(string version)
        {
            if (version == "") File.Delete(IgnorePath);
            else { Directory.CreateDirectory(Path.GetDirectoryName(IgnorePath)); File.WriteAllText(IgnorePath, version); }
            return "IgnoreVersion.txt: " + IgnoreFileState();
        }

        static string IgnorePath => Path.Combine((string)BrowserApplication.GetType().GetProperty("CachePath").GetValue(BrowserApplication), "IgnoreVersion.txt");

        static string IgnoreFileState() => File.Exists(IgnorePath) ? File.ReadAllText(IgnorePath) : "none";

        /// <summary>assignees [force] | assignees search &lt;text&gt;: asks the host's registered assignee provider.</summary>
        public static async Task<object> Assignees(string argument)
        {
            var provider = AssigneeProvider.Provider;
            if (provider == null) return "no assignee provider registered";
            var result = argument.StartsWith("search ") ? await provider.SearchAssignees(argument.Substring("search ".Length))
                : await provider.GetAssignees(argument == "force");
            return new { count = result.Assignees.Count, total = result.TotalResults, more = result.HasMoreResults, assignees = result.Assignees.Select(a => $"{a.InternalId} {a}") };
        }
    }
}

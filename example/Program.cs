// The example host: does the host's part and no more. It starts the host stand-in with its main
// window, loads the plug-ins from 010's build output through the registry, then runs a session
// file, one host action a line, on a WinForms timer (so actions go on while a modal dialog is
// open), printing each action and what came back.
//
// Session lines: "<action> <argument text>"; blank lines are skipped, "#" lines are printed as
// headings. Actions (one entry each in Actions below):
//   open <description.json>           open a document description (path relative to the session file)
//   command <ID> [shift]              run a ribbon command (Shift held or not), then print its state
//   signin [user] | signout           sign in or out
//   server <Production|Preproduction|Development>   change server type
//   option <path> <value>             set an option, as the options dialog does
//   page <method> [json, args...]     call the latest page's host-object method ("Obj.method" names the object)
//   navfail <CoreWebView2WebErrorStatus>   fail the latest page's navigation
//   state | options                   print host state | the option store
//   idle | wait <ms> | quit           raise Idle | pause the session | end it
//   msgbox [button] | language <tag> | help <pane|highlight|point|command> | readoptions | updatecheck
//   | appstore <version> | ignorefile [version] | assignees [force|search <text>]   (About.cs)
//   url <URL> | models                open a model URL in the main document | print its models and grids (FileProtocol.cs)
//   accopen [nwacc URL] [version] | accsaveas | accsave | accappend   cloud documents through the ACC interface, in a
//   | accstate | acccloud | accurl <model index>   fresh document for accopen (none: the last saved; no version: the
//                                     latest); aggregate state (Acc.cs)
//   connector <data.json> | records   point the connector stand-in at a file | print the model store's records (ModelRecords.cs)
//   click <x> <y> [button] | drag <x1> <y1> <x2> <y2>   mouse in view pixels to the input and tool plug-ins (Pushpins.cs)
//   overlay [file.png] | camera       render the overlay over the view (summary, PNG) | print the camera
//   pagelater <method> [json]         call a page method without waiting; its answer prints when it comes
//   clash <plug-in id> <result>[, <result>...]   run a clash-result action plug-in on named results ("test/result" when names repeat)
//   status <result> <ClashResultStatus> | results | isolated   change a result's status | print results (status, link), the current one | what is isolated
//   screenshot [json dataId]          the page's getScreenShot, its data URL in short
//   ribbon <ID>                       a command's state as the ribbon shows it (without running it)
//   datafile <User|LocalUser> <path> <text>   write a file under the host's data folder (GetDataSearchDir)
//   grouppane [file.png] | groupcheck <text> | grouprule <n> <choice>[, <choice>...] | groupclick <button text>
//                                     the clash grouping pane: its state (main window PNG) | tick a test or option
//                                     | pick rule n's choices | click "Add rule" or "Group" (Grouping.cs)
//   homescreen | modified             show the host's home screen (its extension's page) | mark the main document modified
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Plugins;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class Program
    {
        static string[] _lines;
        static int _next;
        static string _sessionDir;
        static bool _awaiting;
        static DateTime _resumeAt;
        static Timer _timer;

        static readonly Dictionary<string, Func<string, object>> Actions = new Dictionary<string, Func<string, object>>
        {
            ["open"] = a => { Host.OpenDocument(Document.Load(Path.Combine(_sessionDir, a))); return State(); },
            ["command"] = a => RunCommand(a.Split(' ')[0], a.EndsWith(" shift")),
            ["signin"] = a => Host.Gui.SignIn(a == "" ? "user" : a),
            ["signout"] = a => { Host.Gui.SignOut(); return Host.Gui.IsSignedIn(); },
            ["server"] = a => Host.Gui.ServerType = (ServerType)Enum.Parse(typeof(ServerType), a),
            ["option"] = a => { var p = a.Split(new[] { ' ' }, 2); LcUOption.Set(p[0], p[1]); return LcUOption.Values[p[0]]; },
            ["page"] = a => CallPage(a),
            ["navfail"] = a => { Page().RaiseNavigationCompleted(false, (CoreWebView2WebErrorStatus)Enum.Parse(typeof(CoreWebView2WebErrorStatus), a)); return PageState(); },
            ["state"] = a => State(),
            ["options"] = a => string.Join("\n", LcUOption.Values.OrderBy(v => v.Key).Select(v => $"{v.Key} = {v.Value}")),
            ["idle"] = a => { Host.RaiseIdle(); return null; },
            ["wait"] = a => { _resumeAt = DateTime.Now.AddMilliseconds(int.Parse(a)); return null; },
            ["quit"] = a => { _next = _lines.Length; System.Windows.Forms.Application.ExitThread(); return null; },
            ["clash"] = a => { var p = a.Split(new[] { ' ' }, 2); ClashResultActions.Run(p[0], p[1].Split(',').Select(n => Host.MainDocument.GetClash().TestsData.FindResult(n.Trim())).ToList()); return null; },
            ["status"] = a => { var p = a.Split(' '); var r = (IClashResult)Host.MainDocument.GetClash().TestsData.FindResult(p[0]); Host.MainDocument.GetClash().TestsData.TestsEditResultStatus(r, (ClashResultStatus)Enum.Parse(typeof(ClashResultStatus), p[1]), new Assignee()); return r.Status.ToString(); },
            ["results"] = a => Host.MainDocument.GetClash().TestsData.Print() + "\ncurrent result: " + (ClashCurrentIssue.CurrentIssue?.DisplayName ?? "none"),
            ["isolated"] = a => ((LcOpKernelEx)Host.MainDocument.State).GetIsolateTool().Print(),
            ["connector"] = a => ModelRecords.UseConnector(Path.Combine(_sessionDir, a)),
            ["records"] = a => ModelRecords.Print(),
            ["click"] = a => Pushpins.Click(a),
            ["drag"] = a => Pushpins.Drag(a),
            ["overlay"] = a => Pushpins.Overlay(a == "" ? null : Path.Combine(_sessionDir, a)),
            ["camera"] = a => Pushpins.Camera(),
            ["pagelater"] = a => Pushpins.Later(CallPage(a)),
            ["screenshot"] = a => Pushpins.Screenshot(CallPage("getScreenShot " + (a == "" ? "[null]" : a))),
            ["msgbox"] = a => About.MessageBox(a),
            ["language"] = a => Host.Version.RuntimeLanguage = a,
            ["help"] = a => About.Help(a),
            ["readoptions"] = a => About.ReadOptions(),
            ["updatecheck"] = a => About.UpdateCheck(),
            ["appstore"] = a => About.Publish(a),
            ["ignorefile"] = a => About.IgnoreFile(a),
            ["assignees"] = a => About.Assignees(a),
            ["url"] = a => FileProtocol.Open(a),
            ["models"] = a => FileProtocol.Models(),
            ["accopen"] = a => AccSession.Open(a),
            ["accsaveas"] = a => AccSession.SaveAs(),
            ["accsave"] = a => AccSession.Save(),
            ["accappend"] = a => AccSession.Append(),
            ["accstate"] = a => AccSession.State(),
            ["acccloud"] = a => AccSession.Cloud(),
            ["accurl"] = a => AccSession.PhysicalUrl(a),
            ["ribbon"] = a => Host.Plugins.CanExecuteCommand(a)?.ToString(),
            ["datafile"] = a => { var p = a.Split(new[] { ' ' }, 3); var path = Path.Combine(LcUResource.GetDataSearchDir((LcUResourceSearchDir)Enum.Parse(typeof(LcUResourceSearchDir), "LcUResourceSearchDir" + p[0])), p[1]); Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, p[2]); return path; },
            ["grouppane"] = a => Grouping.Show(a == "" ? null : Path.Combine(_sessionDir, a)),
            ["groupcheck"] = a => Grouping.Check(a),
            ["grouprule"] = a => Grouping.Rule(a),
            ["groupclick"] = a => Grouping.Click(a),
            ["homescreen"] = a => { HomeScreen.Show(); return PageState(); },
            ["modified"] = a => Host.MainDocument.IsModified = true,
        };

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Pelvotor.Example.exe <session.txt> [plug-in folder]");
                return 2;
            }
            _lines = File.ReadAllLines(args[0]);
            _sessionDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            var pluginDir = args.Length > 1 ? args[1]
                : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "010_PelvotorNwiPlugins", "bin", "Debug", "net48"));
            LcUError.Log = Console.Out;
            System.Windows.Forms.Application.ThreadException += (s, e) => Print(e.Exception);

            // The host starts with an empty main document, loads its plug-ins, then creates its GUI.
            Host.OpenDocument(new Document());
            foreach (var name in new[] { "Pelvotor.Nwi.Plugins.dll", "ClashGrouping.dll" })
            {
                var path = Path.Combine(pluginDir, name);
                if (!File.Exists(path)) { Console.WriteLine($"load {name}: not built, skipped"); continue; }
                Console.WriteLine($"load {name}");
                foreach (var record in Host.Plugins.AddAssembly(Assembly.LoadFrom(path)))
                    Console.WriteLine($"  {record.Id} ({record.PluginType.BaseType.Name}){(record.LoadedPlugin != null ? " loaded" : "")}");
            }
            var gui = Host.CreateGui();
            Console.WriteLine("gui created");

            gui.MainWindow.Shown += (s, e) => StartTimer();
            System.Windows.Forms.Application.Run(gui.MainWindow);
            _timer.Stop();
            Host.DestroyGui();
            Console.WriteLine("gui destroyed");
            return 0;
        }

        /// <summary>Each tick hands over to a fresh timer first: Mono fires no timer again while its Tick runs (a modal dialog).</summary>
        static void StartTimer()
        {
            _timer = new Timer { Interval = 20 };
            _timer.Tick += (s, e) => { ((Timer)s).Stop(); StartTimer(); Step(); };
            _timer.Start();
        }

        /// <summary>Runs the next session line; a line blocked in a modal dialog lets the following ones run.</summary>
        static void Step()
        {
            if (_awaiting || DateTime.Now < _resumeAt) return;
            if (_next >= _lines.Length) { System.Windows.Forms.Application.ExitThread(); return; }
            var line = _lines[_next++].Trim();
            if (line.Length == 0) return;
            Console.WriteLine(line.StartsWith("#") ? "\n" + line : "> " + line);
            if (line.StartsWith("#")) return;
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (!Actions.TryGetValue(verb, out var action)) { Console.WriteLine("  ! unknown action"); return; }
            object result;
            try { result = action(argument); }
            catch (Exception e) { Print(e); return; }
            if (result is Task<object> task)
            {
                _awaiting = true;
                task.ContinueWith(t => { if (t.IsFaulted) Print(t.Exception.InnerException); else Print(JsonConvert.SerializeObject(t.Result)); _awaiting = false; },
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
            else Print(result);
        }

        static object RunCommand(string id, bool shift)
        {
            HoldShift(shift);
            try { return Host.Plugins.ExecuteCommand(id) + "; state: " + Host.Plugins.CanExecuteCommand(id); }
            finally { HoldShift(false); }
        }

        /// <summary>Makes WinForms report Shift as held (Mono's X11 keyboard state), as if the user held it.</summary>
        static void HoldShift(bool held)
        {
            var keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")?.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            if (keyboard?.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(keyboard) is byte[] keys)
                keys[(int)Keys.ShiftKey] = (byte)(held ? 0x80 : 0);
        }

        static CoreWebView2 Page() => CoreWebView2.Latest ?? throw new InvalidOperationException("no page is shown");

        static Task<object> CallPage(string argument)
        {
            var space = argument.IndexOf(' ');
            var method = space < 0 ? argument : argument.Substring(0, space);
            var args = space < 0 ? new JArray() : JArray.Parse(argument.Substring(space + 1));
            var page = Page();
            var hostObject = method.Contains(".") ? method.Split('.')[0] : page.HostObjects.Keys.First();
            return page.CallHostObjectMethodAsync(hostObject, method.Split('.').Last(), args.Select(t => t.ToString(Formatting.None)).ToArray());
        }

        static string PageState()
        {
            var page = CoreWebView2.Latest;
            if (page == null) return "page: none";
            return page.DocumentHtml != null
                ? "page: offline html: " + string.Join(" ", page.DocumentHtml.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
                : $"page: {page.Source} (host objects: {string.Join(", ", page.HostObjects.Keys)}; messages posted: {page.PostedMessages.Count})";
        }

        static string State()
        {
            var doc = Host.MainDocument;
            var gui = Host.Gui;
            return string.Join("\n", new[]
            {
                $"document: {doc?.Models.Count ?? 0} models ({string.Join(", ", doc?.Models.Select(m => m.FileName) ?? new string[0])}), clash tests: {doc?.Clash?.TestsData.Tests.Count ?? 0}",
                gui == null ? "gui: none" : $"signed in: {gui.IsSignedIn()}{(gui.IsSignedIn() ? " as " + gui.UserName : "")}; server type: {gui.ServerType}",
                "panes: " + (gui == null ? "" : string.Join(", ", gui.MainWindow.Panes.Select(p => $"{p.Key.Id} {(p.Value.Visible ? "shown" : "hidden")}"))),
                "loaded plug-ins: " + string.Join(", ", Host.Plugins.LoadedPlugins.Select(p => p.Id)),
                PageState(),
                $"message center posts: {LcUMessageCenter.Posts.Count}",
            });
        }

        static void Print(object result)
        {
            if (result is Exception e)
            {
                var frame = new System.Diagnostics.StackTrace(e).GetFrames()?.FirstOrDefault()?.GetMethod();
                Console.WriteLine($"  ! {e.GetType().Name}: {e.Message}{(frame != null ? $" (at {frame.DeclaringType?.Name}.{frame.Name})" : "")}");
                return;
            }
            if (result == null) return;
            var text = result is string s ? s : JsonConvert.SerializeObject(result);
            Console.WriteLine("  = " + text.Replace("\n", "\n    "));
        }
    }
}

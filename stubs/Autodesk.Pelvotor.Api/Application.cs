// Stand-in for the Pelvotor host API's application object, GUI (sign-in state, server type, dock
// panes), plug-in registry and progress, in their plainest form; events are raised on request
// through the Raise*/Open*/Create* members that an example host calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Autodesk.Pelvotor.Api.ApplicationParts;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Interop.Plugins;
using Autodesk.Pelvotor.Api.Plugins;

namespace Autodesk.Pelvotor.Api
{
    public enum ServerType { Production, Preproduction, Development }

    public enum MessageCenterCategory { Information, Warning, Error, Update }

    public class FileInteractiveResolvingEventArgs : EventArgs
    {
        public FileInteractiveResolvingEventArgs(string fileReference) { FileReference = fileReference; }
        public string FileReference { get; }
        public bool Handled { get; set; }
    }

    public class ProgressErrorReportingEventArgs : EventArgs
    {
        public ProgressErrorReportingEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public partial class Progress
    {
        public bool IsCanceled { get; set; }
    }

    public static class Application
    {
        private static Document _mainDocument;

        public static event EventHandler Idle;
        public static event EventHandler MainDocumentChanging;
        public static event EventHandler<EventArgs> MainDocumentChanged;
        public static event EventHandler GuiCreated;
        public static event EventHandler GuiDestroying;
        public static event EventHandler<FileInteractiveResolvingEventArgs> FileInteractiveResolving;
        public static event EventHandler<ProgressErrorReportingEventArgs> ProgressErrorReporting;

        public static ApplicationVersion Version { get; } = new ApplicationVersion();
        public static ApplicationPlugins Plugins { get; } = new ApplicationPlugins();
        public static ApplicationGui Gui { get; private set; }
        public static Document MainDocument => _mainDocument;
        public static Document ActiveDocument => _mainDocument;
        /// <summary>The progress begun by BeginProgress and not yet ended; null otherwise.</summary>
        public static Progress CurrentProgress { get; private set; }

        /// <summary>Makes the given document the main one (keeping the one clash part), raising MainDocumentChanging and MainDocumentChanged.</summary>
        public static void OpenDocument(Document document)
        {
            Raise(MainDocumentChanging, EventArgs.Empty);
            document.TakeMainClashPart(_mainDocument);
            document.TakeMainGridsPart(_mainDocument);
            _mainDocument = document;
            Raise(MainDocumentChanged, EventArgs.Empty);
        }

        /// <summary>Creates the GUI with its main window and raises GuiCreated.</summary>
        public static ApplicationGui CreateGui()
        {
            Gui = new ApplicationGui();
            Raise(GuiCreated, EventArgs.Empty);
            return Gui;
        }

        /// <summary>Raises GuiDestroying and closes the main window.</summary>
        public static void DestroyGui()
        {
            if (Gui == null) return;
            Raise(GuiDestroying, EventArgs.Empty);
            Gui.MainWindow.Dispose();
            Gui = null;
        }

        public static void RaiseIdle() => Raise(Idle, EventArgs.Empty);

        /// <summary>Raises FileInteractiveResolving for a file the host cannot find; true when a handler took it.</summary>
        public static bool RaiseFileInteractiveResolving(string fileReference)
        {
            var args = new FileInteractiveResolvingEventArgs(fileReference);
            Raise(FileInteractiveResolving, args);
            return args.Handled;
        }

        public static void RaiseProgressErrorReporting(string message) =>
            Raise(ProgressErrorReporting, new ProgressErrorReportingEventArgs(message));

        /// <summary>Calls each handler in turn; a handler that throws is logged and the rest still run.</summary>
        private static void Raise(Delegate handlers, EventArgs args)
        {
            if (handlers == null) return;
            foreach (var handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    LcUError.LogWideString($"Host: event handler {handler.Method.DeclaringType}.{handler.Method.Name} failed: {e.InnerException}\n");
                }
            }
        }

        public static Progress BeginProgress()
        {
            CurrentProgress = new Progress();
            return CurrentProgress;
        }

        public static void EndProgress()
        {
            CurrentProgress = null;
        }
    }
}

namespace Autodesk.Pelvotor.Api.ApplicationParts
{
    public class ApplicationVersion
    {
        public int RuntimeMajor { get; set; } = 23;
        public int RuntimeMinor { get; set; } = 0;
        public int Build { get; set; } = 0;
        public int ApiMajor { get; set; } = 23;
        public string RuntimeLanguage { get; set; } = "en-US";
        public string RuntimeProductName { get; set; } = "Pelvotor";
    }

    public class ApplicationGui
    {
        private ServerType _serverType = ServerType.Production;

        internal ApplicationGui()
        {
            MainWindow = new MainWindow();
        }

        public event CancelEventHandler Closing;
        public event EventHandler SignedIn;
        public event EventHandler SignedOut;
        public event EventHandler ServerTypeChanged;

        public MainWindow MainWindow { get; }
        /// <summary>The signed-in user's token; null while signed out.</summary>
        public string Token { get; private set; }
        public string UserName { get; private set; }

        public bool IsSignedIn() => Token != null;

        /// <summary>Signs in (the plainest sign-in: a fresh token for the user) and raises SignedIn.</summary>
        public bool SignIn() => SignIn("user");

        public bool SignIn(string userName)
        {
            if (IsSignedIn()) return true;
            UserName = userName;
            Token = Guid.NewGuid().ToString("N");
            SignedIn?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void SignOut()
        {
            if (!IsSignedIn()) return;
            Token = null;
            UserName = null;
            SignedOut?.Invoke(this, EventArgs.Empty);
        }

        public ServerType ServerType
        {
            get => _serverType;
            set
            {
                if (_serverType == value) return;
                _serverType = value;
                ServerTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Raises Closing; false when a handler cancelled.</summary>
        public bool Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            return !args.Cancel;
        }

        public bool GetDockPanePluginVisibility(string id) =>
            (Application.Plugins.FindPlugin(id)?.LoadedPlugin as DockPanePlugin)?.Visible ?? false;

        /// <summary>Loads the dock pane plug-in of that id and shows or hides its pane; unknown ids do nothing.</summary>
        public void SetDockPanePluginVisibility(string id, bool visible)
        {
            if (Application.Plugins.FindPlugin(id) is DockPanePluginRecord record && record.IsEnabled)
            {
                ((DockPanePlugin)record.LoadPlugin()).Visible = visible;
            }
        }
    }

    /// <summary>The host's plug-in registry.</summary>
    public class ApplicationPlugins
    {
        private readonly List<PluginRecord> _records = new List<PluginRecord>();

        /// <summary>The host's own plug-ins are registered from the start (GridImport.cs), its model-data plug-in loaded (Acc.cs).</summary>
        public ApplicationPlugins() { Register(typeof(GridImportAddIn)); Register(typeof(GridImportModelDataPlugin)).LoadPlugin(); }

        public IEnumerable<PluginRecord> Records => _records;
        public IEnumerable<Plugin> LoadedPlugins => _records.Where(r => r.LoadedPlugin != null).Select(r => r.LoadedPlugin).ToList();

        /// <summary>
        /// Registers every class of the assembly (public or not) that carries [Plugin], then loads
        /// the event watchers, the render plug-ins and the file-protocol plug-ins (whose schemes it must
        /// know) as the host does at start; other plug-ins load on demand.
        /// </summary>
        public IList<PluginRecord> AddAssembly(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that cannot load here (e.g. ones built on WPF, which Mono lacks) are skipped.
                types = e.Types.Where(t => t != null).ToArray();
            }
            var added = new List<PluginRecord>();
            foreach (var type in types.Where(t => t.IsDefined(typeof(PluginAttribute), false) && !t.IsAbstract && typeof(Plugin).IsAssignableFrom(t)))
            {
                var record = Register(type);
                if (record != null) added.Add(record);
            }
            foreach (var record in added.Where(r => (typeof(EventWatcherPlugin).IsAssignableFrom(r.PluginType) || typeof(RenderPlugin).IsAssignableFrom(r.PluginType) || typeof(FileProtocolPlugin).IsAssignableFrom(r.PluginType)) && r.IsEnabled))
            {
                record.LoadPlugin();
            }
            return added;
        }

        public PluginRecord Register(Type type)
        {
            var attribute = type.GetCustomAttribute<PluginAttribute>();
            if (attribute == null) return null;
            var id = attribute.Name + "." + attribute.DeveloperId;
            if (FindPlugin(id) != null) throw new InvalidOperationException("Plug-in id already registered: " + id);
            PluginRecord record =
                typeof(DockPanePlugin).IsAssignableFrom(type) ? new DockPanePluginRecord(id, type) :
                typeof(ModelDataPlugin).IsAssignableFrom(type) ? new ModelDataPluginRecord(id, type) :
                new PluginRecord(id, type);
            _records.Add(record);
            return record;
        }

        public PluginRecord FindPlugin(string id) => _records.FirstOrDefault(r => r.Id == id);

        /// <summary>Loads the add-in plug-in of that id and runs it with the arguments; -1 when there is none.</summary>
        public int ExecuteAddInPlugin(string id, params string[] parameters)
        {
            var record = FindPlugin(id);
            if (record == null || !record.IsEnabled) return -1;
            return record.LoadPlugin() is AddInPlugin addIn ? addIn.Execute(parameters) : -1;
        }

        /// <summary>The enabled command handler plug-in whose [Command] attribute names the command; null when none.</summary>
        public PluginRecord FindCommandHandler(string commandId) =>
            _records.FirstOrDefault(r => r.IsEnabled && typeof(CommandHandlerPlugin).IsAssignableFrom(r.PluginType)
                && r.PluginType.GetCustomAttributes<CommandAttribute>().Any(c => c.Id == commandId));

        /// <summary>Runs a ribbon command as the ribbon does: loads its handler and calls ExecuteCommand; -1 when no handler declares it.</summary>
        public int ExecuteCommand(string commandId, params string[] parameters) =>
            FindCommandHandler(commandId)?.LoadPlugin() is CommandHandlerPlugin handler ? handler.ExecuteCommand(commandId, parameters) : -1;

        /// <summary>Asks the command's handler for its state (loading it); null when no handler declares it.</summary>
        public CommandState CanExecuteCommand(string commandId) =>
            (FindCommandHandler(commandId)?.LoadPlugin() as CommandHandlerPlugin)?.CanExecuteCommand(commandId);
    }
}

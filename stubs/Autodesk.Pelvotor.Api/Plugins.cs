// Stand-in for the Pelvotor host API's plug-in base classes and attributes, and the host's plug-in
// registry in its plainest form: plug-ins are created from an assembly by their [Plugin] attribute
// (id "name.developerId"), loaded on demand (OnLoaded) and unloaded (OnUnloading).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Autodesk.Pelvotor.Api.Plugins
{
    #region Attributes

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId) { Name = name; DeveloperId = developerId; }
        public string Name { get; }
        public string DeveloperId { get; }
    }

    /// <summary>Names the plug-in's strings file (key=value lines), read from en-US/ beside the plug-in's assembly.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StringsAttribute : Attribute
    {
        public StringsAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DockPanePluginAttribute : Attribute
    {
        public DockPanePluginAttribute(int preferredWidth, int preferredHeight) { PreferredWidth = preferredWidth; PreferredHeight = preferredHeight; }
        public int PreferredWidth { get; }
        public int PreferredHeight { get; }
        public bool AutoScroll { get; set; }
        public bool FixedSize { get; set; }
        public int MinimumWidth { get; set; }
        public int MinimumHeight { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RibbonLayoutAttribute : Attribute
    {
        public RibbonLayoutAttribute(string resourceName) { ResourceName = resourceName; }
        public string ResourceName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RibbonTabAttribute : Attribute
    {
        public RibbonTabAttribute(string id) { Id = id; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string id) { Id = id; }
        public string Id { get; }
        public bool CanToggle { get; set; }
        public bool LoadForCanExecute { get; set; }
    }

    public enum AddInLocation { None, AddIn, Export, Import, Help }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddInPluginAttribute : Attribute
    {
        public AddInPluginAttribute(AddInLocation location) { Location = location; }
        public AddInLocation Location { get; }
    }

    #endregion

    #region Plug-in base classes

    public abstract class Plugin
    {
        private Dictionary<string, string> _strings;

        public string Id => Record?.Id;
        public PluginRecord Record { get; internal set; }

        /// <summary>The value of a key=value line in the strings file named by [Strings]; null when absent.</summary>
        public string GetString(string name)
        {
            if (_strings == null)
            {
                _strings = new Dictionary<string, string>();
                var fileName = GetType().GetCustomAttribute<StringsAttribute>()?.FileName;
                if (fileName != null)
                {
                    var path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "en-US", fileName);
                    if (File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path))
                        {
                            var eq = line.IndexOf('=');
                            if (eq > 0 && !line.TrimStart().StartsWith("#")) _strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                        }
                    }
                }
            }
            return _strings.TryGetValue(name, out var value) ? value : null;
        }

        protected virtual void OnLoaded() { }
        protected virtual void OnUnloading() { }

        internal virtual void CallOnLoaded() => OnLoaded();
        internal virtual void CallOnUnloading() => OnUnloading();
    }

    public abstract class EventWatcherPlugin : Plugin
    {
        public new virtual void OnLoaded() { }
        public new virtual void OnUnloading() { }

        internal override void CallOnLoaded() => OnLoaded();
        internal override void CallOnUnloading() => OnUnloading();
    }

    public abstract class DockPanePlugin : Plugin
    {
        private bool _visible;

        /// <summary>Shows or hides the plug-in's pane in the host's main window.</summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                Application.Gui?.MainWindow.UpdatePane(this);
                OnVisibleChanged();
            }
        }

        public virtual Control CreateControlPane() => null;

        public virtual void DestroyControlPane(Control pane)
        {
            pane?.Dispose();
        }

        public virtual void OnVisibleChanged() { }
        public virtual bool TryShowHelp() => false;
        public virtual bool TryShowHelpForHighlight() => false;
        public virtual bool TryShowHelpAtScreenPoint(int x, int y) => false;
    }

    public class CommandState
    {
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
        public bool IsVisible { get; set; } = true;
        public string OverrideDisplayName { get; set; }
        public override string ToString() =>
            $"enabled={IsEnabled} checked={IsChecked} visible={IsVisible}{(OverrideDisplayName != null ? " name=" + OverrideDisplayName : "")}";
    }

    public abstract class CommandHandlerPlugin : Plugin
    {
        public abstract int ExecuteCommand(string name, params string[] parameters);
        public virtual CommandState CanExecuteCommand(string name) => new CommandState { IsEnabled = true };
        public virtual bool TryShowCommandHelp(string name) => false;
    }

    public enum HomeScreenError { NavigationFailed, Offline }

    public abstract class HomeScreenExtensionPlugin : Plugin
    {
        public abstract Uri FrameUrl { get; }
        public abstract string HostObjectName { get; }
        public abstract object HostObject { get; }
        public IList<string> HostObjectOrigins { get; private set; } = new List<string>();
        public virtual string GetErrorHtml(HomeScreenError error) => null;
        protected void SetHostObjectOrigins(IEnumerable<string> origins) { HostObjectOrigins = origins.ToList(); }
    }

    public abstract class ToolPlugin : Plugin
    {
        public virtual bool MouseDown(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset) => false;
        public virtual bool MouseUp(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset) => false;
        public virtual bool MouseMove(View view, KeyModifiers modifiers, int x, int y, double timeOffset) => false;
        public virtual Cursor GetCursor(View view, KeyModifiers modifier) => Cursor.Default;
    }

    public abstract class InputPlugin : Plugin
    {
        public virtual bool MouseDown(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset) => false;
        public virtual bool MouseUp(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset) => false;
        public virtual bool MouseMove(View view, KeyModifiers modifiers, int x, int y, double timeOffset) => false;
        public virtual bool MouseDrag(View view, KeyModifiers modifiers, int x, int y, double timeOffset) => false;
        public virtual bool MouseLeave(View view, double timeOffset) => false;
        public virtual Cursor GetCursor(View view, KeyModifiers modifier) => Cursor.Default;
        public virtual bool KeyDown(View view, KeyModifiers modifier, ushort key, double timeOffset) => false;
        public virtual bool KeyUp(View view, KeyModifiers modifier, ushort key, double timeOffset) => false;
        public virtual bool KeyDrag(View view, KeyModifiers modifier, double timeOffset) => false;
        public virtual bool ModifierKeyDown(View view, KeyModifiers modifier, double timeOffset) => false;
        public virtual bool ModifierKeyUp(View view, KeyModifiers modifier, double timeOffset) => false;
        public virtual bool WheelDrag(View view, KeyModifiers modifier, int x, int y, ushort wheel, double len, double timeOffset) => false;
    }

    public abstract class RenderPlugin : Plugin
    {
        public virtual void OverlayRender(View view, Graphics graphics) { }
    }

    public abstract class ClashResultActionPlugin : Plugin
    {
        public virtual void BeginExecute() { }
        public abstract bool ExecuteAction(SavedItem item);
        public virtual void EndExecute() { }
        public virtual bool SupportsMultipleItems() => true;
    }

    /// <summary>Host add-ins run by id with string arguments (Application.Plugins.ExecuteAddInPlugin).</summary>
    public abstract class AddInPlugin : Plugin
    {
        public abstract int Execute(params string[] parameters);
    }

    public enum FileProtocolOpenMode { Read, Write }

    public class FileMetadata
    {
        public ulong Size { get; set; }
        public string RevisionId { get; set; }
        public DateTime ModificationTime { get; set; }
    }

    public abstract class FileProtocolHandle
    {
        public abstract bool Read(byte[] data, ulong offset, ulong count);
        public abstract bool Write(byte[] data, ulong offset, ulong count);
        public abstract bool Close();
    }

    public abstract class FileProtocolPlugin : Plugin
    {
        public abstract IEnumerable<string> SupportedSchemes { get; }
        public virtual bool IsRemote => false;
        public virtual bool SupportsOwnCache => false;
        public virtual bool SupportsDirectOpen => false;
        public virtual bool SupportsGetPut => false;
        public abstract bool GetFileInfo(Uri uri, FileMetadata info);
        public abstract FileProtocolHandle OpenFile(Uri uri, FileProtocolOpenMode mode);
        public virtual bool GetFile(Uri uri, string localPath, Progress progress) => false;
        public virtual bool PutFile(string localPath, Uri uri, Progress progress) => false;
        public virtual bool GetFileToCache(Uri uri, Progress progress, out string cachePath) { cachePath = null; return false; }
        public virtual bool TryResolveAbsolute(string originalParent, string originalChild, string resolvedParent, out string resolvedChild) { resolvedChild = null; return false; }
        public virtual bool TryResolveRelative(string resolvedParent, string relativeChild, out string resolvedChild) { resolvedChild = null; return false; }
        public virtual bool TryGetDisplayName(Uri uri, out string displayName) { displayName = null; return false; }
        public virtual bool TryGetVerboseDisplayName(Uri uri, out string displayName) { displayName = null; return false; }
        public virtual bool TryGetPhysicalPath(Uri uri, out string physicalPath) { physicalPath = null; return false; }
        public virtual bool TryGetMRUPath(Uri uri, out string mruPath) { mruPath = null; return false; }
    }

    #endregion

    #region Registry records

    public class PluginRecord
    {
        internal PluginRecord(string id, Type pluginType) { Id = id; PluginType = pluginType; }

        public string Id { get; }
        public Type PluginType { get; }
        public bool IsEnabled { get; set; } = true;
        public Plugin LoadedPlugin { get; private set; }

        /// <summary>Creates the plug-in once and calls its OnLoaded.</summary>
        public Plugin LoadPlugin()
        {
            if (LoadedPlugin == null)
            {
                var plugin = (Plugin)Activator.CreateInstance(PluginType, nonPublic: true);
                plugin.Record = this;
                LoadedPlugin = plugin;
                plugin.CallOnLoaded();
            }
            return LoadedPlugin;
        }

        public void UnloadPlugin()
        {
            if (LoadedPlugin == null) return;
            if (LoadedPlugin is DockPanePlugin pane) Application.Gui?.MainWindow.ClosePane(pane);
            LoadedPlugin.CallOnUnloading();
            LoadedPlugin = null;
        }

        public override string ToString() => Id;
    }

    public class DockPanePluginRecord : PluginRecord
    {
        internal DockPanePluginRecord(string id, Type pluginType) : base(id, pluginType) { }
    }

    #endregion
}

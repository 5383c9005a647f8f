// Stand-in for the Pelvotor host API's interop layer: the cloud-document interface and aggregate
// document, kernel and isolate tool, option store, resources, logging, web services (sign-in
// token), message centre, units and planes - each in its plainest working form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Pelvotor.Api.Plugins;

namespace Autodesk.Pelvotor.Api.Interop
{
    #region Cloud documents

    public enum LcAccInterfaceOpenResult { kOk, kFailed, kCancelled, kDocumentDeleted }
    public enum LcAccInterfaceSaveResult { kOk, kFailed, kReadOnly, kCancelled }
    public enum LcAccInterfaceSaveAsDialogResult { kOk, kCancelled, kSaveLocally, kUnknownError }
    public enum LcAccInterfaceAnswer { kUnknown, kOK, kYes, kNo }
    public enum LcAccInterfaceMessage { AggregateDeleted, AggregateNewer, AggregateMergeComplete }

    /// <summary>File format versions of the host's document files.</summary>
    public enum LcUNWFileVersionFileVersion { V448 = 448, V451 = 451, V455 = 455 }

    /// <summary>What the host calls for cloud documents; a plug-in hands its implementation over with Set.</summary>
    public abstract class LcAccInterface
    {
        public static LcAccInterface Current { get; private set; }

        public static void Set(LcAccInterface accInterface) { Current = accInterface; }

        public abstract void NotifyFileNew();
        public abstract LcAccInterfaceOpenResult ReadLatestAggregateFromCloud(LcAccAggregateDocument doc);
        public abstract LcAccInterfaceOpenResult DownloadCloudNwf(string url, int versionNumber, string downloadUrl, out string temporaryNwfFile);
        public abstract LcAccInterfaceSaveResult SaveAggregateToCloud(LcAccAggregateDocument doc, string temporaryNwfFile);
        public abstract LcAccInterfaceOpenResult OnFileAppend(LcOpKernel kernel);
        public abstract LcAccInterfaceSaveAsDialogResult ShowSaveAsDialog(LcOpKernel kernel, LcAccAggregateDocument newDoc);
        public abstract LcAccInterfaceOpenResult GetModelPhysicalURL(string url, out string physicalUrl);
        public abstract bool GetModelRevisionId(string url, out string revisionId);
        public abstract LcAccInterfaceAnswer ShowMessage(LcAccInterfaceMessage message_id);

        /// <summary>Appends the aggregate document's models to the kernel's document, each placed with its units, transform and up direction as it is added.</summary>
        public static bool TryAppendAnonymousAggregate(LcOpKernel kernel, LcAccAggregateDocument doc)
        {
            var document = kernel.Document;
            var ok = true;
            foreach (var accModel in doc.Models)
            {
                ok &= document.TryAppendFiles(new[] { accModel.Url }, model =>
                {
                    if (accModel.Units.HasValue) model.Units = accModel.Units.Value;
                    if (accModel.Transform != null) model.Transform = accModel.Transform;
                    if (accModel.UpDirection != null) model.UpVector = new UnitVector3D(accModel.UpDirection);
                });
            }
            return ok;
        }
    }

    public class LcAccModel
    {
        public LcAccModel(string url) { Url = url; }
        public string Url { get; }
        public Transform3D Transform { get; private set; }
        public Vector3D UpDirection { get; private set; }
        public Units? Units { get; private set; }
        public void SetTransform(Transform3D transform) { Transform = transform; }
        public void SetUpDirection(Vector3D up) { UpDirection = up; }
        public void SetUnits(Units units) { Units = units; }
    }

    public class LcAccAggregateDocument
    {
        private static LcAccAggregateDocument s_lastLoaded;

        public string Url { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPrivate { get; set; }
        public string AggregateId { get; private set; }
        public string ModelSetId { get; private set; }
        public int AggregateVersion { get; set; }
        public int NwfVersion { get; private set; }
        public string NwfDownloadUrl { get; private set; }
        public DateTime NwfCreated { get; private set; }
        public LcUNWFileVersionFileVersion RequiredNwfFormatVersion { get; set; } = LcOpDBExtensions.GetFileVersions().First().Item1;
        public List<LcAccModel> Models { get; } = new List<LcAccModel>();

        /// <summary>The aggregate document the host read last; null before any.</summary>
        public static LcAccAggregateDocument LastLoaded() => s_lastLoaded;
        public static void SetLastLoaded(LcAccAggregateDocument doc) { s_lastLoaded = doc; }

        public void Initialise(string aggregateId, int aggregateVersion, string modelSetId)
        {
            AggregateId = aggregateId;
            AggregateVersion = aggregateVersion;
            ModelSetId = modelSetId;
            Models.Clear();
        }

        public void SetNwfInformation(int version, string downloadUrl, DateTime created)
        {
            NwfVersion = version;
            NwfDownloadUrl = downloadUrl;
            NwfCreated = created;
        }

        public void SetNwfInformation(int version) { NwfVersion = version; }

        public void AddModel(LcAccModel model) => Models.Add(model);
        public int GetNumModels() => Models.Count;
        public string GetModelUrl(int index) => Models[index].Url;
    }

    public static class LcOpDBExtensions
    {
        /// <summary>The file format versions the host can read and write, newest first.</summary>
        public static List<Tuple<LcUNWFileVersionFileVersion, string>> FileVersions { get; set; } =
            new List<Tuple<LcUNWFileVersionFileVersion, string>>
            {
                Tuple.Create(LcUNWFileVersionFileVersion.V455, "2027"),
                Tuple.Create(LcUNWFileVersionFileVersion.V451, "2026"),
                Tuple.Create(LcUNWFileVersionFileVersion.V448, "2025"),
            };

        public static List<Tuple<LcUNWFileVersionFileVersion, string>> GetFileVersions() => FileVersions.ToList();
    }

    #endregion

    #region Kernel

    public class LcOpModel
    {
        internal LcOpModel(Model model) { Model = model; }
        public Model Model { get; }
        public string LogicalFilename => Model.FileName;
    }

    public class LcOpKernel
    {
        internal LcOpKernel(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class LcOpKernelEx : LcOpKernel
    {
        private readonly LcOpIsolateTool _isolateTool = new LcOpIsolateTool();
        internal LcOpKernelEx(Document document) : base(document) { }
        public LcOpIsolateTool GetIsolateTool() => _isolateTool;
    }

    public class LcOpKernelViewer
    {
        internal LcOpKernelViewer(View view) { View = view; }
        public View View { get; }
    }

    /// <summary>Shows chosen items in given colours and the rest in a default appearance; records what it isolated.</summary>
    public class LcOpIsolateTool
    {
        public List<Tuple<ModelItemCollection, Color>> Selections { get; } = new List<Tuple<ModelItemCollection, Color>>();
        public Color DefaultColor { get; private set; }
        public double DefaultTransparency { get; private set; }
        public bool IsIsolating { get; private set; }

        public void ClearSelections() => Selections.Clear();

        public void SetDefaultAppearance(bool setColor, Color color, double transparency, bool allIfNotSelected)
        {
            DefaultColor = setColor ? color : null;
            DefaultTransparency = transparency;
        }

        public void AddSelection(ModelItemCollection items, Color color) =>
            Selections.Add(Tuple.Create(new ModelItemCollection(items), color));

        public void BeginIsolate(LcOpKernelViewer viewer, bool showErrorOnFailure, bool doEvenIfHiddenAsLine, bool showOnlySelected, bool zoomToSelection)
        {
            IsIsolating = true;
            viewer?.View.RequestDelayedRedraw(ViewRedrawRequests.All);
        }

        public void EndIsolate() { IsIsolating = false; }
    }

    #endregion

    #region Options

    public enum LcUOptionSetProfile { eDefaultProfile, eGlobalProfile }
    [Flags] public enum LcUOptionSetFlag { eNone = 0, eAdmin = 1, eOptional = 2 }
    [Flags] public enum LcUOptionSetMyFlag { eNone = 0, eOnlyMyMembers = 1 }

    public class NamedConstant
    {
        public NamedConstant(int value, string name) { Value = value; Name = name; }
        public int Value { get; }
        public string Name { get; }
        public int? GetPtr() => Value;
        public override string ToString() => $"{Name}:{Value}";
    }

    public class LcUOptionLock { }

    /// <summary>A view of the option store under a path prefix (or, for a set not yet defined, its own members).</summary>
    public class LcUOptionSet
    {
        internal readonly Dictionary<string, object> Values;
        internal readonly string Prefix;

        internal LcUOptionSet(Dictionary<string, object> values, string prefix) { Values = values; Prefix = prefix; }

        internal string Key(string name) => string.IsNullOrEmpty(Prefix) ? name : Prefix + "." + name;

        public bool GetBoolean(string name) => (bool)Values[Key(name)];
        public double GetFloat(string name) => Convert.ToDouble(Values[Key(name)]);
    }

    public class LcUExOptionSet : LcUOptionSet
    {
        public LcUExOptionSet() : base(new Dictionary<string, object>(), null) { }

        public LcUOptionSetMyFlag MyFlags { get; private set; }
        public void SetMyFlags(LcUOptionSetMyFlag flags) { MyFlags = flags; }
        public void DefineBoolean(string name, bool value) => Values[Key(name)] = value;
        public void DefineFloat(string name, double value) => Values[Key(name)] = value;

        public void DefineSet(string name, LcUExOptionSet set, LcUOptionSetProfile profile, LcUOptionSetFlag flags, string tag = null)
        {
            foreach (var entry in set.Values) Values[Key(name) + "." + entry.Key] = entry.Value;
        }
    }

    /// <summary>The host's option store: values by dotted path.</summary>
    public static class LcUOption
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        private static readonly Dictionary<string, string> s_helpIds = new Dictionary<string, string>();

        public static IReadOnlyDictionary<string, object> Values => s_values;

        public static void DefineBoolean(string path, bool value, LcUOptionSetProfile profile = LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag flags = LcUOptionSetFlag.eNone) => Define(path, value);
        public static void DefineLinearFloat(string path, double value, LcUOptionSetProfile profile = LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag flags = LcUOptionSetFlag.eNone) => Define(path, value);
        public static void DefineName(string path, NamedConstant value, LcUOptionSetProfile profile = LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag flags = LcUOptionSetFlag.eNone) => Define(path, value);

        public static void DefineSet(string path, LcUExOptionSet set, LcUOptionSetProfile profile, LcUOptionSetFlag flags, string tag = null)
        {
            foreach (var entry in set.Values) Define(path + "." + entry.Key, entry.Value);
        }

        /// <summary>A defined option keeps the value it already has (as a stored option would).</summary>
        private static void Define(string path, object value)
        {
            if (!s_values.ContainsKey(path)) s_values[path] = value;
        }

        public static void SetHelpIdForSet(string path, string helpId) { s_helpIds[path] = helpId; }

        public static void Undefine(string path)
        {
            foreach (var key in s_values.Keys.Where(k => k == path || k.StartsWith(path + ".")).ToList()) s_values.Remove(key);
        }

        /// <summary>Sets an option's value, as the user does in the options dialog; the value is converted to the option's type.</summary>
        public static void Set(string path, object value)
        {
            if (!s_values.TryGetValue(path, out var current)) throw new KeyNotFoundException("Option not defined: " + path);
            s_values[path] = current is NamedConstant named ? new NamedConstant(Convert.ToInt32(value), named.Name)
                : Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
        }

        public static bool GetBoolean(string path) => (bool)Get(path);
        public static double GetLinearFloat(string path) => Convert.ToDouble(Get(path));
        public static NamedConstant GetName(string path) => (NamedConstant)Get(path);
        public static LcUOptionSet GetSet(string path, LcUOptionLock @lock) => new LcUOptionSet(s_values, path);

        private static object Get(string path) =>
            s_values.TryGetValue(path, out var value) ? value : throw new KeyNotFoundException("Option not defined: " + path);
    }

    #endregion

    #region Resources, logging, web services, message centre

    public enum LcUResourceLocaleInfoType { AD_LCU_LOCALE_SNAME_STRING }
    public enum LcUResourceSearchDir { LcUResourceSearchDirUser, LcUResourceSearchDirLocalUser }

    public static class LcUResource
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        /// <summary>Where the host keeps its data folders (user, local user).</summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "pelvotor-host-data");
        /// <summary>The operating system's UI language tag.</summary>
        public static string SystemLanguageTag { get; set; } = CultureInfo.CurrentUICulture.Name;

        public static string FindString(string key) => s_strings.TryGetValue(key, out var value) ? value : null;
        public static void AddString(string key, string value) { s_strings[key] = value; }
        public static void AddEnumString(string key, int value, string name) { s_strings[key + ":" + value] = name; }

        public static void PelvotorLanguage(out string languageTag, LcUResourceLocaleInfoType type)
        {
            languageTag = Application.Version.RuntimeLanguage;
        }

        public static void SystemLanguage(out string languageTag, LcUResourceLocaleInfoType type)
        {
            languageTag = SystemLanguageTag;
        }

        public static string GetDataSearchDir(LcUResourceSearchDir dir) =>
            Path.Combine(DataFolder, dir == LcUResourceSearchDir.LcUResourceSearchDirUser ? "User" : "LocalUser");
    }

    public static class LcUError
    {
        /// <summary>Where the host log goes (standard error unless replaced).</summary>
        public static TextWriter Log { get; set; } = Console.Error;

        public static void LogWideString(string text) => Log.Write(text);
    }

    public static class LcOwWebServices
    {
        /// <summary>The signed-in user's token; empty (and false) while signed out.</summary>
        public static bool GetToken(out string token)
        {
            token = Application.Gui?.Token ?? string.Empty;
            return token.Length > 0;
        }

        /// <summary>Adds the signed-in user's token to the URL; the URL unchanged (and false) while signed out.</summary>
        public static bool SignUrl(string url, out string signedUrl)
        {
            if (!GetToken(out var token))
            {
                signedUrl = url;
                return false;
            }
            signedUrl = url + (url.Contains("?") ? "&" : "?") + "token=" + Uri.EscapeDataString(token);
            return true;
        }
    }

    public static class LcUMessageCenter
    {
        public static List<string> Posts { get; } = new List<string>();

        public static void Post(string sourceId, string sourceName, MessageCenterCategory category, string title, string details)
        {
            var text = $"[{category}] {sourceName} ({sourceId}): {title} - {details}";
            Posts.Add(text);
            LcUError.LogWideString("MessageCenter: " + text + "\n");
        }
    }

    #endregion

    #region Units, camera, planes

    public static class LcOaUnit
    {
        private static double MetersPer(Units unit)
        {
            switch (unit)
            {
                case Units.Meters: return 1;
                case Units.Centimeters: return 0.01;
                case Units.Millimeters: return 0.001;
                case Units.Feet: return 0.3048;
                case Units.Inches: return 0.0254;
                case Units.Yards: return 0.9144;
                case Units.Kilometers: return 1000;
                case Units.Miles: return 1609.344;
                case Units.Micrometers: return 1e-6;
                case Units.Mils: return 0.0000254;
                case Units.Microinches: return 0.0000000254;
                default: throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }

        /// <summary>The factor that turns a length in one unit into the other.</summary>
        public static double ScaleFactor(Units from, Units to) => MetersPer(from) / MetersPer(to);
        public static double Convert(double value, Units from, Units to) => value * ScaleFactor(from, to);
    }

    public static class LcRmAutoCAM
    {
        public static void SetPivot(Point3D pivot)
        {
            var view = Application.ActiveDocument?.ActiveView;
            if (view != null) view.Pivot = pivot;
        }
    }

    /// <summary>A plane n·p = d with unit normal n.</summary>
    public class LcLPlane3f
    {
        private UnitVector3D _normal;
        private double _distance;

        public LcLPlane3f(UnitVector3D normal, double distance) { _normal = normal; _distance = distance; }
        public LcLPlane3f(UnitVector3D normal, Point3D point) : this(normal, normal.Dot(point.ToVector3D())) { }

        public UnitVector3D GetNormal() => _normal;
        public double GetDistance() => _distance;

        /// <summary>Moves the plane with the transform (normal through the inverse transpose of the linear part).</summary>
        public void Transform(Transform3D transform)
        {
            var m = _normal.Multiply(transform.Linear.Inverse().Transpose());
            var length = m.Length;
            _distance = (_distance + m.Dot(transform.Translation)) / length;
            _normal = new UnitVector3D(m);
        }
    }

    #endregion
}

namespace Autodesk.Pelvotor.Api.Interop.Plugins
{
    /// <summary>A host plug-in that imports data from a file into a loaded model.</summary>
    public abstract class ModelDataPlugin : Plugin
    {
        public abstract bool ImportData(LcOpModel model, string fileName);
    }

    public class ModelDataPluginRecord : PluginRecord
    {
        internal ModelDataPluginRecord(string id, Type pluginType) : base(id, pluginType) { }
    }
}

// Stand-in for the Pelvotor host API's document, its models and model items, tools and units,
// built from a JSON document description (the host's own files are not read here).
//
// Description (all fields optional):
// { "units": "Meters", "upVector": [0,0,1], "sheet": "Sheet 1", "view": { "width": 800, "height": 600 },
//   "camera":   { "position": [x,y,z], "target": [x,y,z], "up": [0,0,1], "projection": "Perspective", "heightField": 1.047 },
//   "homeView": { ...as camera... },
//   "models": [ { "fileName": "...", "sourceFileName": "...", "creator": "...", "units": "Meters",
//                 "transform": [16 numbers, row-major, translation in 12..14], "upVector": [0,0,1],
//                 "items": [ { "name": "...", "key": "...", "id": 12, "pick": [x, y, width, height],
//                              "point": [x,y,z], "hidden": false,
//                              "properties": { "Category": { "Property": value } }, "children": [ ... ] } ] } ],
//   "clashTests": [ { "name": "...", "guid": "...", "results": [ result ],
//                     "groups": [ { "name": "...", "guid": "...", "status": "New", "results": [ result ] } ] } ] }
// result: { "name": "...", "guid": "...", "status": "New", "center": [x,y,z], "item1": "<item key>", "item2": "<item key>" }
// An item's key defaults to its name; clash results name their items by key.
// Grids ("grids") are described in Grids.cs, further item fields (class, layer, ...) in Grouping.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.DocumentParts;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Plugins;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public enum Tool
    {
        None = 0, Select = 1, SelectBox = 2, Orbit = 3, Pan = 4, Zoom = 5, Walk = 6, CustomTool = 100
    }

    public class SceneLoadedEventArgs : EventArgs
    {
        public SceneLoadedEventArgs(LcOpModel model) { Model = model; }
        public LcOpModel Model { get; }
    }

    public class FileUpdateEventArgs : EventArgs
    {
        public FileUpdateEventArgs(IEnumerable<string> fileNames) { FileNames = fileNames.ToList(); }
        public IList<string> FileNames { get; }
    }

    public partial class Document
    {
        public Document(int viewWidth = 800, int viewHeight = 600)
        {
            Models = new DocumentModels(this);
            ActiveView = new View(this, viewWidth, viewHeight);
            Tool = new DocumentTool();
            State = new LcOpKernelEx(this);
            DocumentInfo = new DocumentInfoPart();
        }

        public DocumentModels Models { get; }
        public View ActiveView { get; }
        public DocumentTool Tool { get; }
        public Units Units { get; set; } = Units.Meters;
        public LcOpKernel State { get; }
        public Vector3D UpVector { get; set; } = new Vector3D(0, 0, 1);
        public Viewpoint HomeView { get; set; }
        public DocumentInfoPart DocumentInfo { get; }
        public bool IsModified { get; set; }
        /// <summary>The document's clash tests; null when the description holds none, until opened as the main document (which keeps the host's one clash part).</summary>
        public DocumentClash Clash { get; set; }

        public event EventHandler<FileUpdateEventArgs> FilesUpdating;

        public void Clear()
        {
            Models.Clear();
            Grids.Systems.Clear();
            Grids.ActiveSystem = null;
            IsModified = false;
        }

        public bool TryOpenFile(string fileName)
        {
            if (IsAccAggregateUrl(fileName)) return OpenAccAggregate(fileName) == LcAccInterfaceOpenResult.kOk;
            Clear();
            return TryAppendFiles(new[] { fileName });
        }

        public bool TryAppendFiles(IEnumerable<string> fileNames) => TryAppendFiles(fileNames, null);

        /// <summary>
        /// Adds a model per file; a URL whose scheme a file-protocol plug-in supports is read
        /// through that plug-in first (file info, open, read all bytes, close, then the files it names: FileProtocol.cs),
        /// the model taking the units that the file names. place (when given) places each model before it is added.
        /// </summary>
        internal bool TryAppendFiles(IEnumerable<string> fileNames, Action<Model> place)
        {
            var allOk = true;
            foreach (var fileName in fileNames.ToList())
            {
                if (!ReadThroughFileProtocol(fileName, out var units))
                {
                    allOk = false;
                    continue;
                }
                var model = new Model(fileName) { Units = units };
                place?.Invoke(model);
                Models.Add(model);
            }
            return allOk;
        }

        private static bool ReadThroughFileProtocol(string fileName, out Units units)
        {
            units = Units.Meters;
            if (!Uri.TryCreate(fileName, UriKind.Absolute, out var uri) || uri.IsFile) return true;
            var plugin = Application.Plugins.Records
                .Where(r => typeof(FileProtocolPlugin).IsAssignableFrom(r.PluginType) && r.IsEnabled)
                .Select(r => (FileProtocolPlugin)r.LoadPlugin())
                .FirstOrDefault(p => p.SupportedSchemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase));
            if (plugin == null) return true;
            var info = new FileMetadata();
            if (!plugin.GetFileInfo(uri, info)) return false;
            var handle = plugin.OpenFile(uri, FileProtocolOpenMode.Read);
            if (handle == null) return false;
            var bytes = new byte[info.Size];
            var ok = info.Size == 0 || handle.Read(bytes, 0, info.Size);
            handle.Close();
            return ok && ReadNamedFiles(plugin, fileName, bytes, out units);
        }

        /// <summary>The host's refresh of changed files: raises FilesUpdating for the document's files.</summary>
        public void RaiseFilesUpdating() => FilesUpdating?.Invoke(this, new FileUpdateEventArgs(Models.Select(m => m.FileName)));

        public BoundingBox3D GetBoundingBox(bool visibleOnly)
        {
            var points = Models.SelectMany(m => m.RootItem.DescendantsAndSelf)
                .Where(i => i.Point != null && (!visibleOnly || !i.IsHiddenInTree))
                .Select(i => i.Point).ToList();
            if (points.Count == 0) return BoundingBox3D.Empty;
            return new BoundingBox3D(
                new Point3D(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                new Point3D(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
        }

        #region Description

        public static Document Load(string path) => FromJson(File.ReadAllText(path));

        public static Document FromJson(string json)
        {
            var d = JObject.Parse(json);
            var view = d["view"];
            var doc = new Document((int?)view?["width"] ?? 800, (int?)view?["height"] ?? 600);
            if (d["units"] != null) doc.Units = (Units)Enum.Parse(typeof(Units), (string)d["units"], true);
            if (d["upVector"] != null) doc.UpVector = ToVector(d["upVector"]);
            if (d["sheet"] != null) doc.DocumentInfo.Value.CurrentSheet.DisplayName = (string)d["sheet"];
            if (d["camera"] != null) doc.ActiveView.CopyViewpointFrom(ToViewpoint(d["camera"], doc.ActiveView.CreateViewpointCopy()), ViewChange.None);
            doc.ActiveView.DescribedViewpoint = doc.ActiveView.CreateViewpointCopy();
            if (d["homeView"] != null) doc.HomeView = ToViewpoint(d["homeView"], doc.ActiveView.CreateViewpointCopy());
            foreach (var m in d["models"] ?? new JArray())
            {
                var model = new Model((string)m["fileName"])
                {
                    SourceFileName = (string)m["sourceFileName"] ?? (string)m["fileName"],
                    Creator = (string)m["creator"],
                    Units = m["units"] != null ? (Units)Enum.Parse(typeof(Units), (string)m["units"], true) : doc.Units,
                };
                if (m["transform"] is JArray t && t.Count == 16)
                {
                    var a = t.Select(x => (double)x).ToArray();
                    model.Transform = new Transform3D(new Matrix3(a[0], a[1], a[2], a[4], a[5], a[6], a[8], a[9], a[10]), new Vector3D(a[12], a[13], a[14]));
                }
                if (m["upVector"] != null) model.UpVector = new UnitVector3D(ToVector(m["upVector"]));
                foreach (var i in m["items"] ?? new JArray()) model.RootItem.AddChild(ToItem(i));
                doc.Models.AddDescribed(model);
            }
            doc.Grids.ReadDescription(d["grids"]);
            if (d["clashTests"] is JArray tests && tests.Count > 0)
            {
                doc.Clash = DocumentClash.FromDescription(doc, tests);
            }
            return doc;
        }

        internal static Point3D ToPoint(JToken a) => new Point3D((double)a[0], (double)a[1], (double)a[2]);
        internal static Vector3D ToVector(JToken a) => new Vector3D((double)a[0], (double)a[1], (double)a[2]);

        private static Viewpoint ToViewpoint(JToken c, Viewpoint vp)
        {
            if (c["projection"] != null) vp.Projection = (ViewpointProjection)Enum.Parse(typeof(ViewpointProjection), (string)c["projection"], true);
            if (c["heightField"] != null) vp.HeightField = (double)c["heightField"];
            if (c["position"] != null) vp.Position = ToPoint(c["position"]);
            if (c["up"] != null) vp.WorldUpVector = new UnitVector3D(ToVector(c["up"]));
            if (c["target"] != null)
            {
                vp.PointAt(ToPoint(c["target"]));
                vp.FocalDistance = (ToPoint(c["target"]) - vp.Position).Length;
            }
            return vp;
        }

        private static ModelItem ToItem(JToken i)
        {
            var item = new ModelItem
            {
                DisplayName = (string)i["name"],
                Key = (string)i["key"] ?? (string)i["name"],
                Id = (ulong?)i["id"],
                Point = i["point"] != null ? ToPoint(i["point"]) : null,
                IsHidden = (bool?)i["hidden"] ?? false,
            };
            if (i["pick"] is JArray p && p.Count == 4)
            {
                item.PickRectangle = new RectangleF((float)p[0], (float)p[1], (float)p[2], (float)p[3]);
            }
            if (i["properties"] is JObject cats)
            {
                foreach (var cat in cats.Properties())
                    foreach (var prop in ((JObject)cat.Value).Properties())
                        item.PropertyCategories.Add(cat.Name, prop.Name, ((JValue)prop.Value).Value);
            }
            item.ReadDescription(i);
            foreach (var child in i["children"] ?? new JArray()) item.AddChild(ToItem(child));
            return item;
        }

        #endregion
    }

    public class Model
    {
        public Model(string fileName)
        {
            FileName = fileName;
            SourceFileName = fileName;
            RootItem = new ModelItem { DisplayName = System.IO.Path.GetFileName(fileName ?? ""), Key = fileName };
            RootItem.Model = this;
            OpModel = new LcOpModel(this);
        }

        public string FileName { get; set; }
        public string SourceFileName { get; set; }
        public string Creator { get; set; }
        public Units Units { get; set; } = Units.Meters;
        public Transform3D Transform { get; set; } = Transform3D.CreateIdentity();
        public UnitVector3D UpVector { get; set; } = new UnitVector3D(0, 0, 1);
        public ModelItem RootItem { get; }
        public LcOpModel OpModel { get; }
        public override string ToString() => FileName;
    }

    public partial class ModelItem
    {
        private readonly List<ModelItem> _children = new List<ModelItem>();
        private Model _model;

        public string DisplayName { get; set; }
        /// <summary>Name by which the description's clash results refer to the item.</summary>
        public string Key { get; set; }
        /// <summary>Object id that FindModelItemsById matches.</summary>
        public ulong? Id { get; set; }
        /// <summary>Where a pick on the item lands, in world space.</summary>
        public Point3D Point { get; set; }
        /// <summary>Where the item shows in the view, in view pixels, seen from the described camera.</summary>
        public RectangleF? PickRectangle { get; set; }
        public bool IsHidden { get; set; }
        public ModelItem Parent { get; private set; }
        public IReadOnlyList<ModelItem> Children => _children;
        public PropertyCategoryCollection PropertyCategories { get; } = new PropertyCategoryCollection();

        public Model Model
        {
            get => _model ?? Parent?.Model;
            internal set => _model = value;
        }

        public bool IsHiddenInTree => IsHidden || (Parent?.IsHiddenInTree ?? false);

        public IEnumerable<ModelItem> DescendantsAndSelf => new[] { this }.Concat(_children.SelectMany(c => c.DescendantsAndSelf));

        public void AddChild(ModelItem child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public override string ToString() => DisplayName;
    }

    public class ModelItemCollection : List<ModelItem>
    {
        public ModelItemCollection() { }
        public ModelItemCollection(IEnumerable<ModelItem> items) : base(items) { }
    }

    public partial class VariantData
    {
        public VariantData(object value) { Value = value; }
        public object Value { get; }
        public int ToInt32() => Convert.ToInt32(Value);
        public string ToDisplayString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override string ToString() => ToDisplayString();
    }

    public partial class DataProperty
    {
        public string Name { get; set; }
        public VariantData Value { get; set; }
    }

    public partial class PropertyCategory
    {
        public string Name { get; set; }
        public List<DataProperty> Properties { get; } = new List<DataProperty>();
    }

    public class PropertyCategoryCollection : IEnumerable<PropertyCategory>
    {
        private readonly List<PropertyCategory> _categories = new List<PropertyCategory>();

        public void Add(string category, string property, object value)
        {
            var cat = _categories.FirstOrDefault(c => c.Name == category);
            if (cat == null) _categories.Add(cat = new PropertyCategory { Name = category });
            cat.Properties.Add(new DataProperty { Name = property, Value = new VariantData(value) });
        }

        public DataProperty FindPropertyByName(string categoryName, string propertyName) =>
            _categories.FirstOrDefault(c => c.Name == categoryName)?.Properties.FirstOrDefault(p => p.Name == propertyName);

        public IEnumerator<PropertyCategory> GetEnumerator() => _categories.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Pelvotor.Api.DocumentParts
{
    public class ModelItemPathId
    {
        public int ModelIndex { get; set; }
        /// <summary>Child indices from the model's root item, joined with '/'.</summary>
        public string PathId { get; set; }
    }

    public class DocumentModels : IEnumerable<Model>
    {
        private readonly List<Model> _models = new List<Model>();
        private readonly Document _document;

        internal DocumentModels(Document document) { _document = document; }

        public int Count => _models.Count;
        public Model this[int index] => _models[index];

        public event EventHandler<EventArgs> CollectionChanged;
        public event EventHandler<SceneLoadedEventArgs> SceneLoaded;

        internal void AddDescribed(Model model) => _models.Add(model);

        /// <summary>Appends a model and raises CollectionChanged, then SceneLoaded.</summary>
        public void Add(Model model)
        {
            _models.Add(model);
            _document.IsModified = true;
            CollectionChanged?.Invoke(this, EventArgs.Empty);
            SceneLoaded?.Invoke(this, new SceneLoadedEventArgs(model.OpModel));
        }

        internal void Clear()
        {
            if (_models.Count == 0) return;
            _models.Clear();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsHidden(IEnumerable<ModelItem> items) => items.All(i => i.IsHiddenInTree);

        public void SetHidden(IEnumerable<ModelItem> items, bool hidden)
        {
            foreach (var item in items) item.IsHidden = hidden;
            _document.ActiveView.RequestDelayedRedraw(ViewRedrawRequests.All);
        }

        public ModelItemPathId CreatePathId(ModelItem item)
        {
            var path = new List<int>();
            for (var i = item; i.Parent != null; i = i.Parent) path.Insert(0, i.Parent.Children.ToList().IndexOf(i));
            return new ModelItemPathId { ModelIndex = _models.IndexOf(item.Model), PathId = string.Join("/", path) };
        }

        public IEnumerable<ModelItem> FindModelItemsById(int modelIndex, ulong id)
        {
            if (modelIndex < 0 || modelIndex >= _models.Count) return new ModelItem[0];
            return _models[modelIndex].RootItem.DescendantsAndSelf.Where(i => i.Id == id).ToList();
        }

        public void SetModelUnitsAndTransform(Model model, Units units, Transform3D transform, bool unitsOnly)
        {
            model.Units = units;
            if (!unitsOnly) model.Transform = transform;
        }

        public IEnumerator<Model> GetEnumerator() => _models.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DocumentTool
    {
        public Tool Value { get; private set; } = Tool.Select;
        public string CustomToolPluginId { get; private set; } = string.Empty;
        public ToolPlugin CustomToolPlugin { get; private set; }

        public event EventHandler Changed;

        public void Set(Tool tool)
        {
            Value = tool;
            CustomToolPluginId = string.Empty;
            CustomToolPlugin = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetCustomToolPlugin(ToolPlugin plugin)
        {
            Value = Tool.CustomTool;
            CustomToolPluginId = plugin?.Id ?? string.Empty;
            CustomToolPlugin = plugin;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public static implicit operator Tool(DocumentTool tool) => tool.Value;
    }

    public class SheetInfo
    {
        public string DisplayName { get; set; } = "Sheet";
    }

    public class DocumentInfo
    {
        public SheetInfo CurrentSheet { get; } = new SheetInfo();
    }

    public class DocumentInfoPart
    {
        public DocumentInfo Value { get; } = new DocumentInfo();
    }
}

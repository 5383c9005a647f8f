// Stand-in for the Pelvotor host API's saved items and clash document (clash tests, results,
// groups, statuses, external links, the current issue), filled from the document description.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.Pelvotor.Api.Clash;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public abstract partial class SavedItem
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string DisplayName { get; set; }
        public GroupItem Parent { get; internal set; }
        public override string ToString() => DisplayName;
    }

    public partial class GroupItem : SavedItem
    {
        public SavedItemCollection Children { get; } = new SavedItemCollection();

        public void Add(SavedItem item)
        {
            item.Parent = this;
            Children.Add(item);
        }
    }

    public class SavedItemChangedEventArgs : EventArgs
    {
        public SavedItem OldItem { get; set; }
        public SavedItem NewItem { get; set; }
        public GroupItem OldParent { get; set; }
        public GroupItem NewParent { get; set; }
        public ClashResultParts EditedParts { get; set; }
    }
}

namespace Autodesk.Pelvotor.Api.Clash
{
    public enum ClashResultStatus { New, Active, Reviewed, Approved, Resolved }

    [Flags]
    public enum ClashResultParts { None = 0, Status = 1, ExternalLink = 2, Assignee = 4, Other = 8 }

    public interface IClashResult
    {
        Guid Guid { get; }
        string DisplayName { get; }
        ClashResultStatus Status { get; }
        Point3D Center { get; }
        ModelItem CompositeItem1 { get; }
        ModelItem CompositeItem2 { get; }
        ExternalLink ExternalLink { get; }
    }

    public class Assignee
    {
        public string Name { get; set; }
    }

    public class ExternalLink
    {
        public string Label { get; set; }
        public Color Color { get; set; }
        public List<string> Tags { get; } = new List<string>();
        public void AddTag(string tag) => Tags.Add(tag);
        public override string ToString() => $"{Label} {Color}{(Tags.Count > 0 ? " [" + string.Join(",", Tags) + "]" : "")}";
    }

    public class ClashTest : GroupItem
    {
    }

    public partial class ClashResult : SavedItem, IClashResult
    {
        public ClashResultStatus Status { get; set; }
        public Point3D Center { get; set; }
        public ModelItem CompositeItem1 { get; set; }
        public ModelItem CompositeItem2 { get; set; }
        public ExternalLink ExternalLink { get; set; }
        public Assignee Assignee { get; set; }
        internal ClashResult Snapshot() => (ClashResult)MemberwiseClone();
    }

    public partial class ClashResultGroup : GroupItem, IClashResult
    {
        public ClashResultStatus Status { get; set; }
        public ExternalLink ExternalLink { get; set; }
        public Assignee Assignee { get; set; }
        /// <summary>The first result of the group stands for it.</summary>
        public ClashResult RepresentativeResult => Children.OfType<ClashResult>().FirstOrDefault();
        public Point3D Center => RepresentativeResult?.Center;
        public ModelItem CompositeItem1 => RepresentativeResult?.CompositeItem1;
        public ModelItem CompositeItem2 => RepresentativeResult?.CompositeItem2;
        internal ClashResultGroup Snapshot()
        {
            var copy = new ClashResultGroup { Guid = Guid, DisplayName = DisplayName, Status = Status, ExternalLink = ExternalLink, Assignee = Assignee, Parent = Parent };
            copy.Children.AddRange(Children);
            return copy;
        }
    }

    public class DocumentClashTestsData
    {
        public GroupItem TestsRoot { get; } = new GroupItem { DisplayName = "Tests" };
    }

    public partial class DocumentClashTests
    {
        private Document _document;

        internal DocumentClashTests(Document document) { _document = document; }

        public DocumentClashTestsData Value { get; } = new DocumentClashTestsData();

        public event EventHandler<SavedItemChangedEventArgs> Changed;

        public IEnumerable<SavedItem> AllItems => Flatten(Value.TestsRoot);

        private static IEnumerable<SavedItem> Flatten(GroupItem group) =>
            group.Children.SelectMany(c => new[] { c }.Concat(c is GroupItem g ? Flatten(g) : Enumerable.Empty<SavedItem>()));

        public SavedItem ResolveGuid(Guid guid) => AllItems.FirstOrDefault(i => i.Guid == guid);

        /// <summary>Sets a result's (or group's) status and raises Changed with the item before and after.</summary>
        public void TestsEditResultStatus(IClashResult result, ClashResultStatus status, Assignee assignee)
        {
            Edit(result, ClashResultParts.Status, r => r.Status = status, g => g.Status = status);
        }

        public void TestsEditResultExternalLink(IClashResult result, ExternalLink link)
        {
            Edit(result, ClashResultParts.ExternalLink, r => r.ExternalLink = link, g => g.ExternalLink = link);
        }

        private void Edit(IClashResult result, ClashResultParts part, Action<ClashResult> editResult, Action<ClashResultGroup> editGroup)
        {
            SavedItem old;
            if (result is ClashResult r) { old = r.Snapshot(); editResult(r); }
            else if (result is ClashResultGroup g) { old = g.Snapshot(); editGroup(g); }
            else throw new ArgumentException("Not a clash result", nameof(result));
            var item = (SavedItem)result;
            _document.IsModified = true;
            Changed?.Invoke(this, new SavedItemChangedEventArgs
            {
                OldItem = old, NewItem = item, OldParent = item.Parent, NewParent = item.Parent, EditedParts = part
            });
        }

        /// <summary>A copy of the active view's camera turned to the result's centre.</summary>
        public Viewpoint TestsViewpointForResult(IClashResult result)
        {
            var vp = _document.ActiveView.CreateViewpointCopy();
            if (result.Center != null)
            {
                vp.PointAt(result.Center);
                vp.FocalDistance = (result.Center - vp.Position).Length;
            }
            return vp;
        }

        public Bitmap TestsImageForResult(IClashResult result, ImageGenerationStyle style, int width, int height) =>
            _document.ActiveView.Render(TestsViewpointForResult(result), width, height, false);
    }

    public class DocumentClash
    {
        internal DocumentClash(Document document) { TestsData = new DocumentClashTests(document); }

        public DocumentClashTests TestsData { get; }

        internal static DocumentClash FromDescription(Document doc, JArray tests)
        {
            var clash = new DocumentClash(doc);
            var items = doc.Models.SelectMany(m => m.RootItem.DescendantsAndSelf).Where(i => i.Key != null)
                .GroupBy(i => i.Key).ToDictionary(g => g.Key, g => g.First());
            ClashResult ToResult(JToken r) => new ClashResult
            {
                Guid = r["guid"] != null ? Guid.Parse((string)r["guid"]) : Guid.NewGuid(),
                DisplayName = (string)r["name"],
                Status = r["status"] != null ? (ClashResultStatus)Enum.Parse(typeof(ClashResultStatus), (string)r["status"], true) : ClashResultStatus.New,
                Center = r["center"] != null ? Document.ToPoint(r["center"]) : null,
                CompositeItem1 = r["item1"] != null && items.TryGetValue((string)r["item1"], out var i1) ? i1 : null,
                CompositeItem2 = r["item2"] != null && items.TryGetValue((string)r["item2"], out var i2) ? i2 : null,
            };
            foreach (var t in tests)
            {
                var test = new ClashTest { DisplayName = (string)t["name"], Guid = t["guid"] != null ? Guid.Parse((string)t["guid"]) : Guid.NewGuid() };
                foreach (var g in t["groups"] ?? new JArray())
                {
                    var group = new ClashResultGroup
                    {
                        DisplayName = (string)g["name"],
                        Guid = g["guid"] != null ? Guid.Parse((string)g["guid"]) : Guid.NewGuid(),
                        Status = g["status"] != null ? (ClashResultStatus)Enum.Parse(typeof(ClashResultStatus), (string)g["status"], true) : ClashResultStatus.New,
                    };
                    foreach (var r in g["results"] ?? new JArray()) group.Add(ToResult(r));
                    test.Add(group);
                }
                foreach (var r in t["results"] ?? new JArray()) test.Add(ToResult(r));
                clash.TestsData.Value.TestsRoot.Add(test);
            }
            return clash;
        }
    }

    public static class DocumentClashExtensions
    {
        public static DocumentClash GetClash(this Document document) => document?.Clash;
    }
}

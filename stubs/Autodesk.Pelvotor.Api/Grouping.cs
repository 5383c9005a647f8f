// Stand-in for the Pelvotor host API's members that clash grouping uses: copying saved items,
// removing and adding clash items, the clashing items of a result, the current clash test,
// transactions, model item classes and ancestry, property data types, value printing and progress.
//
// Document description, more item fields (all optional): "class": "<class name>", "classDisplayName": "...",
// "layer": true, "collection": true, "composite": true, "instance": "<key shared by the instances of one object>".
// A model's root item has the class "LcOaPartition" (the file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Pelvotor.Api.Clash;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    /// <summary>What the host's objects stand on; compared by reference.</summary>
    public class NativeHandle
    {
    }

    public abstract partial class SavedItem : NativeHandle
    {
        public bool IsGroup => this is GroupItem;

        /// <summary>A detached copy (same Guid) with copies of any children.</summary>
        public SavedItem CreateCopy()
        {
            var copy = CopyItem();
            copy.Parent = null;
            return copy;
        }

        protected virtual SavedItem CopyItem() => (SavedItem)MemberwiseClone();
    }

    public class SavedItemCollection : List<SavedItem>
    {
        public int IndexOfGuid(Guid guid) => FindIndex(i => i.Guid == guid);
    }

    public partial class GroupItem
    {
        protected override SavedItem CopyItem()
        {
            var copy = (GroupItem)Activator.CreateInstance(GetType());
            copy.Guid = Guid;
            copy.DisplayName = DisplayName;
            foreach (var child in Children) copy.Add(child.CreateCopy());
            return copy;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;

        internal Transaction(Document document, string name) { _document = document; Name = name; }

        public string Name { get; }
        public bool IsCommitted { get; private set; }

        public void Commit()
        {
            IsCommitted = true;
            _document.IsModified = true;
        }

        public void Dispose() { }
    }

    public partial class Document
    {
        public Transaction BeginTransaction(string name) => new Transaction(this, name);
    }

    public partial class ModelItem
    {
        private string _className;
        private string _classDisplayName;
        private string _instance;

        /// <summary>"LcOaPartition" for a model's root item (the file) unless described otherwise.</summary>
        public string ClassName => _className ?? (Parent == null && _model != null ? "LcOaPartition" : null);
        public string ClassDisplayName => _classDisplayName ?? ClassName;
        public bool IsLayer { get; private set; }
        public bool IsCollection { get; private set; }
        public bool IsComposite { get; private set; }

        /// <summary>The item, then its parent and so on up to the model's root item.</summary>
        public IEnumerable<ModelItem> AncestorsAndSelf
        {
            get
            {
                for (var item = this; item != null; item = item.Parent) yield return item;
            }
        }

        public IEnumerable<ModelItem> Ancestors => AncestorsAndSelf.Skip(1);

        /// <summary>The items described with the same instance key (the item alone when it has none).</summary>
        public IEnumerable<ModelItem> Instances =>
            _instance == null ? new[] { this } : AncestorsAndSelf.Last().DescendantsAndSelf.Where(i => i._instance == _instance).ToList();

        internal void ReadDescription(JToken i)
        {
            _className = (string)i["class"];
            _classDisplayName = (string)i["classDisplayName"];
            IsLayer = (bool?)i["layer"] ?? false;
            IsCollection = (bool?)i["collection"] ?? false;
            IsComposite = (bool?)i["composite"] ?? false;
            _instance = (string)i["instance"];
        }
    }

    public enum VariantDataType { None, Boolean, Int32, Double, DateTime, DisplayString }

    public partial class VariantData
    {
        public VariantDataType DataType =>
            Value == null ? VariantDataType.None :
            Value is bool ? VariantDataType.Boolean :
            Value is int || Value is long ? VariantDataType.Int32 :
            Value is double || Value is float || Value is decimal ? VariantDataType.Double :
            Value is DateTime ? VariantDataType.DateTime : VariantDataType.DisplayString;
    }

    public partial class PropertyCategory
    {
        public string DisplayName => Name;
    }

    public partial class DataProperty
    {
        public string DisplayName => Name;
    }

    public partial class Progress
    {
        private readonly Stack<Tuple<double, double>> _operations = new Stack<Tuple<double, double>>();
        private double _start;
        private double _size = 1;

        /// <summary>How much of the whole is done, 0 to 1.</summary>
        public double Fraction { get; private set; }

        /// <summary>Sets how much of the current (sub-)operation is done; false once cancelled.</summary>
        public bool Update(double fraction)
        {
            Fraction = _start + _size * fraction;
            return !IsCanceled;
        }

        /// <summary>Starts a sub-operation that takes the given share of the current one, from where it stands.</summary>
        public bool BeginSubOperation(double fraction)
        {
            _operations.Push(Tuple.Create(_start, _size));
            _start = Fraction;
            _size *= fraction;
            return !IsCanceled;
        }

        /// <summary>Ends the sub-operation, counting it as done.</summary>
        public bool EndSubOperation()
        {
            Fraction = _start + _size;
            var outer = _operations.Pop();
            _start = outer.Item1;
            _size = outer.Item2;
            return !IsCanceled;
        }
    }
}

namespace Autodesk.Pelvotor.Api.Clash
{
    public partial class ClashResult
    {
        /// <summary>The clashing geometry: the first item without children under the composite item.</summary>
        public ModelItem Item1 => CompositeItem1?.DescendantsAndSelf.First(i => i.Children.Count == 0);
        public ModelItem Item2 => CompositeItem2?.DescendantsAndSelf.First(i => i.Children.Count == 0);
    }

    public partial class ClashResultGroup
    {
        protected override SavedItem CopyItem()
        {
            var copy = (ClashResultGroup)base.CopyItem();
            copy.Status = Status;
            copy.ExternalLink = ExternalLink;
            copy.Assignee = Assignee;
            return copy;
        }
    }

    public partial class DocumentClashTests
    {
        /// <summary>The clash tests (the children of the tests root).</summary>
        public SavedItemCollection Tests => Value.TestsRoot.Children;

        /// <summary>Takes the item out of its parent and raises Changed.</summary>
        public void TestsRemove(GroupItem parent, SavedItem item)
        {
            parent.Children.Remove(item);
            item.Parent = null;
            _document.IsModified = true;
            Changed?.Invoke(this, new SavedItemChangedEventArgs { OldItem = item, OldParent = parent });
        }

        /// <summary>Adds a copy of the item to the parent and raises Changed.</summary>
        public void TestsAddCopy(GroupItem parent, SavedItem item)
        {
            var copy = item.CreateCopy();
            parent.Add(copy);
            _document.IsModified = true;
            Changed?.Invoke(this, new SavedItemChangedEventArgs { NewItem = copy, NewParent = parent });
        }
    }
}

namespace Autodesk.Pelvotor.Api.Interop
{
    public static class ClashCurrentIssue
    {
        private static ClashTest s_currentTest;
        private static int s_disabled;

        /// <summary>Raised when the current test changes, unless disabled.</summary>
        public static event EventHandler<EventArgs> CurrentTestChanged;

        public static ClashTest CurrentTest
        {
            get => s_currentTest;
            set
            {
                if (s_currentTest == value) return;
                s_currentTest = value;
                if (s_disabled == 0) CurrentTestChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static IClashResult CurrentIssue { get; set; }

        public static void SetCurrentIssue(IClashResult result, bool select)
        {
            CurrentIssue = result;
        }

        public static void ClearCurrentIssue()
        {
            CurrentIssue = null;
        }

        public static void PushDisable() => s_disabled++;
        public static void PopDisable() => s_disabled--;
    }

    public enum LcOaUnitAngular { Radians, Degrees }

    public static class LcOaData
    {
        /// <summary>The value as display text (numbers invariant, up to 6 decimals); false for no value.</summary>
        public static bool ConvertAndPrettyPrint(VariantData data, Units units, LcOaUnitAngular angular, out string text, bool withUnits)
        {
            text = data.Value is double || data.Value is float || data.Value is decimal
                ? Convert.ToDouble(data.Value).ToString("0.######", CultureInfo.InvariantCulture)
                : data.ToDisplayString();
            return data.DataType != VariantDataType.None;
        }
    }
}

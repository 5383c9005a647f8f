/*
 * Builds the grouping pane's controls in code and keeps them in step with GroupingOptionsVM in
 * both directions. Each control sends user edits through Set, which applies the change to the view
 * model and then calls RefreshAll. RefreshAll pulls every value back from the view models into the
 * controls, using the refresher delegates that Check and Combo collect. The _updating flag ties
 * the two together: while RefreshAll writes into controls, the change events this raises reach Set
 * and are dropped, so a refresh never writes back into the view model. BuildRules tears down and
 * rebuilds the rule rows whenever the options list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ClashGrouping
{
    /// <summary>
    /// The pane's view in its plainest WinForms form: the tests to group, one row per rule, the
    /// status and label options, the preview and the Apply button, refreshed from the view models'
    /// change events.
    /// </summary>
    internal class GroupingView : UserControl
    {
        private readonly GroupingOptionsVM _vm;
        private readonly CheckedListBox _tests = new CheckedListBox { CheckOnClick = true, Width = 390, Height = 90 };
        /// <summary>
        /// Mirrors the holders shown in _tests index for index, so an ItemCheck index maps straight
        /// back to its holder.
        /// </summary>
        private readonly List<ClashTestHolder> _testHolders = new List<ClashTestHolder>();
        private readonly FlowLayoutPanel _rules = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true };
        private readonly Label _preview = new Label { AutoSize = true, MaximumSize = new Size(390, 0) };
        private readonly Button _apply = new Button { Text = strings.Group_Button, AutoSize = true };
        /// <summary>
        /// Refreshers for the check boxes made once in the constructor by Check; this list is never
        /// cleared.
        /// </summary>
        private readonly List<Action> _refresh = new List<Action>();
        /// <summary>
        /// Refreshers for the rule-row combo boxes; BuildRules clears this list together with the
        /// rows, so removed rows are no longer refreshed.
        /// </summary>
        private readonly List<Action> _ruleRefresh = new List<Action>();
        /// <summary>
        /// True while RefreshAll writes into controls; Set and RefreshAll both return early while
        /// it is set.
        /// </summary>
        private bool _updating;

        public GroupingOptionsVM Options => _vm;

        public GroupingView(GroupingOptionsVM vm)
        {
            _vm = vm;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            var addRule = new Button { Text = "Add rule", AutoSize = true };
            // Width is capped at 390 and height 0 leaves the height unbounded, so the status boxes
            // wrap onto further lines instead of widening the pane.
            var statuses = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(390, 0) };
            statuses.Controls.AddRange(new Control[]
            {
                Check("New", () => _vm.GroupNew, v => _vm.GroupNew = v),
                Check("Active", () => _vm.GroupActive, v => _vm.GroupActive = v),
                Check("Reviewed", () => _vm.GroupReviewed, v => _vm.GroupReviewed = v),
                Check("Approved", () => _vm.GroupApproved, v => _vm.GroupApproved = v),
                Check("Resolved", () => _vm.GroupResolved, v => _vm.GroupResolved = v),
            });
            // The text is set before the TextChanged handler is attached, so this initial copy is
            // not written back to the view model.
            var textLabel = new TextBox { Width = 200, Text = _vm.TextLabel ?? "" };
            textLabel.TextChanged += (s, e) => Set(() => _vm.TextLabel = textLabel.Text);
            panel.Controls.AddRange(new Control[]
            {
                new Label { Text = "Clash tests", AutoSize = true }, _tests,
                new Label { Text = "Group by", AutoSize = true }, _rules, addRule,
                new Label { Text = "Statuses", AutoSize = true }, statuses,
                Check("Keep existing groups", () => _vm.KeepExistingGroups, v => _vm.KeepExistingGroups = v),
                Check("Populate existing groups", () => _vm.PopulateExistingGroups, v => _vm.PopulateExistingGroups = v),
                Check("Default group", () => _vm.HaveDefaultGroup, v => _vm.HaveDefaultGroup = v),
                Check(_vm.TodaysDateText, () => _vm.AddDateLabel, v => _vm.AddDateLabel = v),
                Check("Add text", () => _vm.AddTextLabel, v => _vm.AddTextLabel = v), textLabel,
                _preview, _apply,
            });
            Controls.Add(panel);

            // ItemCheck fires before the state changes, so e.NewValue is the state being applied;
            // e.Index is valid in _testHolders because RefreshAll fills both lists together.
            _tests.ItemCheck += (s, e) => Set(() => _testHolders[e.Index].Selected = e.NewValue == CheckState.Checked);
            addRule.Click += (s, e) => Set(_vm.AddOption);
            _apply.Click += (s, e) => Set(_vm.ApplyGrouping);
            _vm.PropertyChanged += (s, e) => RefreshAll();
            _vm.ClashTestSelected += (s, e) => RefreshAll();
            // When Tests is null, nothing watches it and RefreshAll shows an empty list.
            if (_vm.Tests != null)
                _vm.Tests.CollectionChanged += (s, e) => RefreshAll();
            // Existing options are watched here and options added later in the handler below; the
            // cast throws InvalidCastException unless OptionsList implements
            // INotifyCollectionChanged.
            foreach (var opt in _vm.OptionsList)
                opt.PropertyChanged += (s, e) => RefreshAll();
            ((INotifyCollectionChanged)_vm.OptionsList).CollectionChanged += (s, e) =>
            {
                // NewItems is null for changes such as Reset, hence the empty fallback; rows are
                // rebuilt for every kind of change.
                foreach (GroupingOptionVM opt in e.NewItems ?? new GroupingOptionVM[0])
                    opt.PropertyChanged += (s2, e2) => RefreshAll();
                BuildRules();
            };
            // BuildRules ends in RefreshAll, which fills the test list, the check boxes and the
            // combos for the first time.
            BuildRules();
        }

        /// <summary>Runs a change from the view, then shows the view models' state.</summary>
        private void Set(Action change)
        {
            // Control events raised by RefreshAll itself, from setting Checked, SelectedIndex or
            // checked items, land here while _updating is true and are ignored, so a refresh can't
            // loop back into the view model.
            if (_updating)
                return;
            change();
            RefreshAll();
        }

        private void RefreshAll()
        {
            // Re-entry guard: view model events fired during a refresh don't start a nested one.
            if (_updating)
                return;
            _updating = true;
            try
            {
                var tests = _vm.Tests?.ToList() ?? new List<ClashTestHolder>();
                // The list box is refilled only when the holders differ by Equals, so routine
                // refreshes don't clear it; the check marks are reapplied every time below.
                if (!tests.SequenceEqual(_testHolders))
                {
                    _testHolders.Clear();
                    _testHolders.AddRange(tests);
                    _tests.Items.Clear();
                    _tests.Items.AddRange(tests.Select(t => (object)t.DisplayName).ToArray());
                }
                for (int i = 0; i < _testHolders.Count; i++)
                    _tests.SetItemChecked(i, _testHolders[i].Selected);
                foreach (var refresh in _refresh.Concat(_ruleRefresh))
                    refresh();
                _preview.Text = $"Preview: {_vm.PreviewText}\nGroups: {_vm.PreviewGroupCount}  Ungrouped: {_vm.PreviewUngroupedCount}";
                // Apply can only be clicked while the view model reports its options valid.
                _apply.Enabled = _vm.IsValid;
            }
            finally
            {
                _updating = false;
            }
        }

        private void BuildRules()
        {
            _rules.Controls.Clear();
            _ruleRefresh.Clear();
            foreach (var opt in _vm.OptionsList)
            {
                var row = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(390, 0) };
                // Remove is enabled only when there are two or more rules, so the last rule can't
                // be removed from the view; the state is fixed at build time, which is enough
                // because any addition or removal rebuilds the rows.
                var remove = new Button { Text = "Remove", AutoSize = true, Enabled = _vm.OptionsList.Count > 1 };
                remove.Click += (s, e) => Set(() => _vm.RemoveOption(opt));
                // Enum combos map index to value by position: choosing GroupByMode's third name,
                // index 2, sets PropertyMode. Category and property combos map by name instead,
                // and a current name missing from the list gives IndexOf -1, which shows no
                // selection.
                row.Controls.AddRange(new Control[]
                {
                    Combo(() => Enum.GetNames(typeof(GroupByMode)), () => (int)opt.GroupMode, i => opt.GroupMode = (GroupByMode)i, () => true),
                    Combo(() => _vm.TreeSelectionItems, () => (int)opt.TreeSelection, i => opt.TreeSelection = (TreeSelectionMode)i, () => opt.GroupMode == GroupByMode.TreeMode),
                    Combo(() => Enum.GetNames(typeof(WhichSelection)), () => (int)opt.Selection, i => opt.Selection = (WhichSelection)i, () => opt.NeedsSelection),
                    Combo(() => _vm.CategoryList ?? new string[0], () => (_vm.CategoryList ?? new string[0]).ToList().IndexOf(opt.SelectedCategory),
                        i => opt.SelectedCategory = _vm.CategoryList.ElementAt(i), () => opt.GroupMode == GroupByMode.PropertyMode),
                    Combo(() => opt.PropertiesForCategory, () => opt.PropertiesForCategory.ToList().IndexOf(opt.SelectedProperty),
                        i => opt.SelectedProperty = opt.PropertiesForCategory.ElementAt(i), () => opt.GroupMode == GroupByMode.PropertyMode),
                    Combo(() => _vm.LevelGridItems, () => (int)opt.GroupLevelGridMode, i => opt.GroupLevelGridMode = (LevelGridMode)i,
                        () => opt.GroupMode == GroupByMode.LevelGridMode && _vm.HasGrids),
                    remove,
                });
                _rules.Controls.Add(row);
            }
            // Refreshes right away so the new combos get their items and selections.
            RefreshAll();
        }

        private CheckBox Check(string text, Func<bool> get, Action<bool> set)
        {
            var box = new CheckBox { Text = text, AutoSize = true };
            box.CheckedChanged += (s, e) => Set(() => set(box.Checked));
            _refresh.Add(() => box.Checked = get());
            return box;
        }

        private ComboBox Combo(Func<IEnumerable<string>> items, Func<int> get, Action<int> set, Func<bool> enabled)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            // The >= 0 test skips the event raised when the selection is cleared, for example by
            // Items.Clear.
            box.SelectedIndexChanged += (s, e) => { if (box.SelectedIndex >= 0) Set(() => set(box.SelectedIndex)); };
            _ruleRefresh.Add(() =>
            {
                var list = items().ToList();
                // Items are replaced only when the names differ, so an unchanged list isn't
                // cleared and refilled on each refresh.
                if (!list.SequenceEqual(box.Items.Cast<string>()))
                {
                    box.Items.Clear();
                    box.Items.AddRange(list.ToArray<object>());
                }
                // An index past the end becomes -1: with 3 items and get() returning 5, the
                // selection is cleared.
                box.SelectedIndex = get() < box.Items.Count ? get() : -1;
                box.Enabled = enabled();
            });
            return box;
        }
    }
}

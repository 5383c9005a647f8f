/*
 * Tests the clash grouping view model and its dock pane against JSON documents opened in the host.
 * Each test opens the six-result document, selects its one clash test in a fresh
 * GroupingOptionsVM, and sets rules. It then checks the preview counts and the tree the grouping
 * leaves, which Describe reads back. The pane tests load the plug-in's assembly, show the pane
 * through its ribbon command, click its buttons, and unload the plug-in again. Resolved results
 * stay loose unless GroupResolved is set, so r5 appears alone in most expected strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.Pelvotor.Api.Application;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Plugins;
using ClashGrouping;
using Xunit;

namespace Nwi.Tests.ClashGrouping
{
    /// <summary>
    /// One clash test with six results (r1..r6) over items in two layers of each of two files,
    /// with grid lines A, B (x = 0, 10) and 1, 2 (y = 0, 10) and levels L1 (0), L2 (3).
    /// Statuses: r1, r2, r6 New; r3, r4 Active; r5 Resolved.
    /// </summary>
    [Collection("host")]
    public class ClashGroupingTests : IDisposable
    {
        /// <summary>
        /// Traced against the grid: r1 (0.5, 0.2, 1) is nearest A-1 and below elevation 3, so L1.
        /// r2 is nearest B-2 at z 4, so L2. r3 gives A-1 and L2, r4 and r6 give B-1 and L1, and r5
        /// is Resolved.
        /// </summary>
        private const string DocumentJson = @"{
  models: [
    { fileName: '/models/mech.nwc', items: [
      { name: 'Ducts', layer: true, children: [
        { name: 'duct1', properties: { Element: { System: 'Supply', Width: 0.5 } } },
        { name: 'duct2', properties: { Element: { System: 'Return', Width: 0.5 } } },
        { name: 'duct3', properties: { Element: { System: 'Supply', Width: 0.25 } } } ] },
      { name: 'Pipes', layer: true, children: [ { name: 'pipe1', properties: { Element: { System: 'Water' } } } ] } ] },
    { fileName: '/models/struct.nwc', items: [
      { name: 'Beams', layer: true, children: [
        { name: 'beam1', properties: { Element: { Material: 'Steel' } } },
        { name: 'beam2', properties: { Element: { Material: 'Steel' } } } ] },
      { name: 'Columns', layer: true, children: [ { name: 'column1', properties: { Element: { Material: 'Concrete' } } } ] } ] } ],
  grids: { systems: [ { name: 'Site',
    lines: [ { name: 'A', start: [0, -50], end: [0, 50] }, { name: 'B', start: [10, -50], end: [10, 50] },
             { name: '1', start: [-50, 0], end: [50, 0] }, { name: '2', start: [-50, 10], end: [50, 10] } ],
    levels: [ { name: 'L1', elevation: 0 }, { name: 'L2', elevation: 3 } ] } ] },
  clashTests: [ { name: 'Mech vs Struct', results: [
    { name: 'r1', status: 'New', center: [0.5, 0.2, 1], item1: 'duct1', item2: 'beam1' },
    { name: 'r2', status: 'New', center: [9.7, 10.1, 4], item1: 'duct2', item2: 'beam2' },
    { name: 'r3', status: 'Active', center: [0.3, 0.1, 4], item1: 'duct3', item2: 'column1' },
    { name: 'r4', status: 'Active', center: [10.2, -0.3, 1], item1: 'beam1', item2: 'pipe1' },
    { name: 'r5', status: 'Resolved', center: [10, 10, 1], item1: 'column1', item2: 'pipe1' },
    { name: 'r6', status: 'New', center: [9.9, 0.4, 1.5], item1: 'beam2', item2: 'duct3' } ] } ]
}";

        /// <summary>The next document: one clash test on grid lines X (x = 0) and Y (y = 0) and level Roof (6).</summary>
        private const string NextDocumentJson = @"{
  models: [ { fileName: '/models/arch.nwc', items: [ { name: 'wall1' }, { name: 'roof1' } ] } ],
  grids: { systems: [ { name: 'Annex',
    lines: [ { name: 'X', start: [0, -20], end: [0, 20] }, { name: 'Y', start: [-20, 0], end: [20, 0] } ],
    levels: [ { name: 'Roof', elevation: 6 } ] } ] },
  clashTests: [ { name: 'Walls vs Roof', results: [ { name: 'w1', status: 'New', center: [0.2, 0.1, 6], item1: 'wall1', item2: 'roof1' } ] } ]
}";

        /// <summary>A document whose grid system has lines X (x = 0) and Y (y = 0) and no levels.</summary>
        private const string NoLevelsDocumentJson = @"{
  models: [ { fileName: '/models/arch.nwc', items: [ { name: 'wall1' }, { name: 'roof1' } ] } ],
  grids: { systems: [ { name: 'Plan',
    lines: [ { name: 'X', start: [0, -20], end: [0, 20] }, { name: 'Y', start: [-20, 0], end: [20, 0] } ] } ] },
  clashTests: [ { name: 'Walls vs Roof', results: [ { name: 'w1', status: 'New', center: [0.2, 0.1, 6], item1: 'wall1', item2: 'roof1' } ] } ]
}";

        /// <summary>
        /// The document's single clash test, whose children Describe reads after grouping.
        /// </summary>
        private readonly ClashTest _test;
        private readonly GroupingOptionsVM _vm;

        /// <summary>
        /// xUnit runs this before each test, so each test starts from a freshly opened document and
        /// a new view model.
        /// </summary>
        public ClashGroupingTests()
        {
            Application.OpenDocument(Document.FromJson(DocumentJson));
            _test = (ClashTest)Application.MainDocument.GetClash().TestsData.Tests.Single();
            _vm = new GroupingOptionsVM();
            // Grouping acts on the tests selected here; this document has just one.
            _vm.Tests.Single().Selected = true;
        }

        public void Dispose() => _vm.Dispose();

        /// <summary>The test's loose results, then its groups by name: "r5 | mech.nwc[r1,r2,r3] | ...".</summary>
        private string Describe()
        {
            // Loose results come in child order, and groups are sorted ordinally by name, so the
            // string does not depend on the order groups were made in.
            var loose = _test.Children.OfType<ClashResult>().Select(r => r.DisplayName);
            var groups = _test.Children.OfType<ClashResultGroup>().OrderBy(g => g.DisplayName, StringComparer.Ordinal)
                .Select(g => g.DisplayName + "[" + string.Join(",", g.Children.Select(c => c.DisplayName)) + "]");
            return string.Join(" | ", loose.Concat(groups));
        }

        [Fact]
        public void ByFile_PreviewsAndAppliesOneGroupPerFile()
        {
            var rule = _vm.OptionsList.Single();
            rule.GroupMode = GroupByMode.TreeMode;
            // TreeMode alone is not valid; the rule becomes valid once the selection side and the
            // tree level are set.
            Assert.False(_vm.IsValid);
            rule.Selection = WhichSelection.SelectionA;
            rule.TreeSelection = TreeSelectionMode.File;

            Assert.True(_vm.IsValid);
            // r5 is Resolved and left out, so the groups are mech.nwc (r1–r3, ducts) and
            // struct.nwc (r4, r6, beams); PreviewText is the first group's name.
            Assert.Equal((2, 0, "mech.nwc"), (_vm.PreviewGroupCount, _vm.PreviewUngroupedCount, _vm.PreviewText));
            _vm.ApplyGrouping();
            Assert.Equal("r5 | mech.nwc[r1,r2,r3] | struct.nwc[r4,r6]", Describe());
        }

        [Fact]
        public void ByPropertyValue_LeavesItemsWithoutTheValueUngrouped()
        {
            var rule = _vm.OptionsList.Single();
            rule.Selection = WhichSelection.SelectionA;
            rule.GroupMode = GroupByMode.PropertyMode;
            // Categories and properties are gathered from the items, the properties in the order
            // first met: System, Width, then Material.
            Assert.Equal(new[] { "Element" }, _vm.CategoryList);
            Assert.Equal(new[] { "System", "Width", "Material" }, rule.PropertiesForCategory);
            rule.SelectedProperty = "System";
            // By item 1's System, r1 and r3 (Supply) and r2 (Return) make two groups; r4 and r6
            // start on beams with no System, so they are ungrouped.
            Assert.Equal((2, 2), (_vm.PreviewGroupCount, _vm.PreviewUngroupedCount));

            // A second rule splits each group further; the loose results take the second rule's key.
            _vm.AddOption();
            // The second rule groups by item 1's file. Supply and Return stay apart, and r4 and r6
            // join as struct.nwc: three groups, none loose.
            _vm.OptionsList[1].GroupMode = GroupByMode.TreeMode;
            _vm.OptionsList[1].Selection = WhichSelection.SelectionA;
            Assert.Equal((3, 0), (_vm.PreviewGroupCount, _vm.PreviewUngroupedCount));
            // Removed again, so only the System rule is applied.
            _vm.RemoveOption(_vm.OptionsList[1]);

            _vm.ApplyGrouping();
            Assert.Equal("r4 | r5 | r6 | Return[r2] | Supply[r1,r3]", Describe());
        }

        [Theory]
        [InlineData(0, "r5 | L1[r1,r4,r6] | L2[r2,r3]")]
        [InlineData(1, "r5 | A-1[r1,r3] | B-1[r4,r6] | B-2[r2]")]
        [InlineData(2, "r5 | A-1 : L1[r1] | A-1 : L2[r3] | B-1 : L1[r4,r6] | B-2 : L2[r2]")]
        [InlineData(3, "r5 | L1 : A-1[r1] | L1 : B-1[r4,r6] | L2 : A-1[r3] | L2 : B-2[r2]")]
        public void ByGridIntersection_NamesTheClosestIntersection(int mode, string expected)
        {
            var rule = _vm.OptionsList.Single();
            rule.GroupMode = GroupByMode.LevelGridMode;
            // Per the expected strings, 0 names levels, 1 grid intersections, 2 intersection then
            // level, and 3 level then intersection.
            rule.GroupLevelGridMode = (LevelGridMode)mode;

            Assert.True(_vm.HasGrids);
            _vm.ApplyGrouping();
            Assert.Equal(expected, Describe());
        }

        [Fact]
        public void TwoRules_KeysThatMeetMakeOneGroup()
        {
            // r6 has no System on its first item and Supply on its second: the key "Supply", as r1's and r3's.
            var rule = _vm.OptionsList.Single();
            rule.Selection = WhichSelection.SelectionA;
            rule.GroupMode = GroupByMode.PropertyMode;
            rule.SelectedProperty = "System";
            _vm.AddOption();
            _vm.OptionsList[1].Selection = WhichSelection.SelectionB;
            _vm.OptionsList[1].GroupMode = GroupByMode.PropertyMode;
            _vm.OptionsList[1].SelectedProperty = "System";

            // Each result gets one key: r4 has none on beam1 and Water on pipe1, so there are
            // three groups and none loose.
            Assert.Equal((3, 0), (_vm.PreviewGroupCount, _vm.PreviewUngroupedCount));
            _vm.ApplyGrouping();
            Assert.Equal("r5 | Return[r2] | Supply[r1,r3,r6] | Water[r4]", Describe());
        }

        [Fact]
        public void LevelThenGrid_OnGridsWithoutLevels_NamesTheGrid()
        {
            // The new document's single test must be selected again in the same view model.
            Application.OpenDocument(Document.FromJson(NoLevelsDocumentJson));
            _vm.Tests.Single().Selected = true;
            var rule = _vm.OptionsList.Single();
            rule.GroupMode = GroupByMode.LevelGridMode;
            rule.GroupLevelGridMode = LevelGridMode.LevelGrid;

            // With no level to name, LevelGrid gives only the intersection; w1 at (0.2, 0.1) is
            // nearest X-Y.
            Assert.Equal("X-Y", _vm.PreviewText);
            _vm.ApplyGrouping();
            // The test's one child is the group, so w1 is not left loose.
            Assert.Equal("X-Y", Application.MainDocument.GetClash().TestsData.Tests.OfType<ClashTest>().Single().Children.Single().DisplayName);
        }

        [Theory]
        [InlineData(true, false, "r5 | mech.nwc[r1,r2,r3] | struct.nwc[r4,r6]")]
        [InlineData(false, false, "r1 | r2 | r5 | r6 | mech.nwc[r3] | struct.nwc[r4]")]
        [InlineData(true, true, "mech.nwc[r1,r2,r3] | struct.nwc[r4,r5,r6]")]
        public void StatusFilter_LeavesOtherStatusesWhereTheyAre(bool groupNew, bool groupResolved, string expected)
        {
            var rule = _vm.OptionsList.Single();
            rule.GroupMode = GroupByMode.TreeMode;
            rule.Selection = WhichSelection.SelectionA;
            rule.TreeSelection = TreeSelectionMode.File;
            // Case 1 matches the output with the defaults seen elsewhere. Case 2 leaves New r1, r2
            // and r6 loose and groups only Active r3 and r4. Case 3 adds Resolved r5 to
            // struct.nwc, since its item 1 is column1.
            _vm.GroupNew = groupNew;
            _vm.GroupResolved = groupResolved;

            _vm.ApplyGrouping();
            Assert.Equal(expected, Describe());
        }

        /// <summary>Shows the pane by its ribbon command in the shown main window, as the host's user has it, and runs the step on its view.</summary>
        private static void OnPane(Action<GroupingView> step)
        {
            // The plug-in is added only when it is missing, because each call unloads it in
            // finally.
            if (Application.Plugins.FindPlugin("NWI.Clash.Grouping.JALRANIX") == null)
            {
                Application.Plugins.AddAssembly(typeof(ClashGroupingPlugin).Assembly);
            }
            try
            {
                Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_CLASH_GROUP");
                Application.Gui.MainWindow.Show();
                // The pane is found in the main window by the plug-in's id, and its single
                // GroupingView is handed to the step.
                step(Application.Gui.MainWindow.Panes.Single(p => p.Key.Id == "NWI.Clash.Grouping.JALRANIX").Value.Controls.OfType<GroupingView>().Single());
            }
            finally
            {
                // Unloading leaves the next test to load the plug-in afresh.
                Application.Plugins.FindPlugin("NWI.Clash.Grouping.JALRANIX").UnloadPlugin();
            }
        }

        /// <summary>
        /// Depth-first search for buttons with the given text; the children of a matching button
        /// are not searched.
        /// </summary>
        private static List<Button> Buttons(Control control, string text) => control.Controls.Cast<Control>()
            .SelectMany(c => (c as Button)?.Text == text ? new List<Button> { (Button)c } : Buttons(c, text)).ToList();

        [Fact]
        public void PaneRemove_KeepsTheLoneRuleSoGroupStillApplies()
        {
            OnPane(view =>
            {
                view.Options.Tests.Single().Selected = true;
                var rule = view.Options.OptionsList.Single();
                rule.GroupMode = GroupByMode.TreeMode;
                rule.Selection = WhichSelection.SelectionA;
                rule.TreeSelection = TreeSelectionMode.File;
                // Adding a rule gives two Remove buttons, and the second one removes the rule just
                // added.
                Buttons(view, "Add rule").Single().PerformClick();
                Buttons(view, "Remove")[1].PerformClick();

                // With one rule left there is one Remove button, and clicking it keeps that same
                // rule.
                Buttons(view, "Remove").Single().PerformClick();
                Assert.Same(rule, view.Options.OptionsList.Single());
                Buttons(view, "Group").Single().PerformClick();
            });
            // Read from the constructor's test, because the pane grouped the same main document.
            Assert.Equal("r5 | mech.nwc[r1,r2,r3] | struct.nwc[r4,r6]", Describe());
        }

        [Fact]
        public void NextDocument_PaneNamesItsGridIntersections()
        {
            // The view model built on the first document sees its grids before the next document
            // replaces it.
            Assert.True(_vm.HasGrids);
            Application.OpenDocument(Document.FromJson(NextDocumentJson));
            OnPane(view =>
            {
                view.Options.Tests.Single().Selected = true;
                view.Options.OptionsList.Single().GroupMode = GroupByMode.LevelGridMode;
                view.Options.OptionsList.Single().GroupLevelGridMode = LevelGridMode.LevelGrid;
                // w1 at (0.2, 0.1, 6) lies on level Roof and nearest X-Y, named level first.
                Assert.Equal("Roof : X-Y", view.Options.PreviewText);
            });
        }

        [Fact]
        public void RibbonCommand_TogglesThePaneShowingTheTests()
        {
            OnPane(view =>
            {
                // The command in OnPane showed the pane; the command is visible, and the list
                // shows the one test's name.
                Assert.True(Application.Plugins.CanExecuteCommand("ID_NWI_RIBBON_BUTTON_CLASH_GROUP").IsVisible);
                Assert.True(Application.Gui.GetDockPanePluginVisibility("NWI.Clash.Grouping.JALRANIX"));
                Assert.Equal(new[] { "Mech vs Struct" }, view.Controls[0].Controls.OfType<CheckedListBox>().Single().Items.Cast<string>());

                // Running the command again hides the pane.
                Application.Plugins.ExecuteCommand("ID_NWI_RIBBON_BUTTON_CLASH_GROUP");
                Assert.False(Application.Gui.GetDockPanePluginVisibility("NWI.Clash.Grouping.JALRANIX"));
            });
        }
    }
}

/*
 * Groups the clash results of one clash test into named result groups according to an ordered list
 * of grouping options, then rewrites the test's children to match. BuildGroups gathers results
 * whose status passes the filter and keys them by each option in turn, joining nested keys with "
 * - ". It also renames keys that collide with existing groups when those groups are not being
 * populated, and drops the default (empty-key) set or already-grouped sets as the options say.
 * ApplyGrouping turns each key into a label with BuildLabel, creates or copies target groups,
 * copies results into them, removes originals and stale groups through the clash service, and adds
 * the targets to the test. Progress is shared by both phases through two fields that BuildGroups
 * resets, so BuildGroups must run before the moves are tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;

namespace ClashGrouping
{
    /// <summary>
    /// Wraps one ClashTest together with a selection flag and the grouping options shared with the
    /// caller, and performs the grouping for that test.
    /// </summary>
    internal class ClashTestHolder
    {
        private ClashTest _test;

        private Guid _guid;

        private GroupingOptionsVM _opts;

        private bool _selected;

        /// <summary>
        /// Step added on each progress tick. BuildGroups sets it to 1 / (2 × result count), so one
        /// keying pass plus one move per result reaches 1.0; for example, 50 results give 0.01 per
        /// tick. With several grouping options every option keys each result again, so the sum can
        /// go past 1.0, and TrackProgress clamps it.
        /// </summary>
        private float _progressInc;
        private float _progressSoFar;

        public Guid Guid { get { return _guid; } }

        public event EventHandler SelectedChanged;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // The event is raised only on a real change, with null event args, so assigning
                // the same value twice notifies nobody.
                if (_selected != value)
                {
                    _selected = value;
                    SelectedChanged?.Invoke(this, null);
                }
            }
        }

        public String DisplayName
        {
            get
            {
                return _test.DisplayName;
            }
        }

        /// <summary>
        /// The Guid is read once here and returned from the field afterwards.
        /// </summary>
        public ClashTestHolder(ClashTest test, GroupingOptionsVM opts)
        {
            _test = test;
            _guid = test.Guid;
            _opts = opts;
        }

        /// <summary>
        /// Returns without touching the test when BuildGroups gives null, which happens when an
        /// option has no grouping function.
        /// </summary>
        public void ApplyGrouping(Autodesk.Pelvotor.Api.Progress progress)
        {
            var groups = BuildGroups(_opts.HaveDefaultGroup, progress);

            if (groups == null)
                return;

            // Existing top-level groups are indexed by display name; when two share a name, the
            // later one wins.
            Dictionary<string, ClashResultGroup> oldGroups = new Dictionary<string, ClashResultGroup>();

            foreach (var child in _test.Children)
            {
                if (child is ClashResultGroup group)
                    oldGroups[child.DisplayName] = group;
            }

            Dictionary<string, ClashResultGroup> newGroups = new Dictionary<string, ClashResultGroup>();

            // First pass, one target group per built key under its final label: a copy of the
            // same-named existing group, with its current children, when PopulateExistingGroups is
            // set, otherwise a new empty group with that name.
            foreach (var g in groups)
            {
                string key = BuildLabel(g.Key);
                if (oldGroups.ContainsKey(key))
                {
                    if (_opts.PopulateExistingGroups)
                    {
                        newGroups.Add(key, (oldGroups[key]).CreateCopy() as ClashResultGroup);
                    }
                    else
                    {
                        ClashResultGroup gr = new ClashResultGroup();
                        gr.DisplayName = key;
                        newGroups.Add(key, gr);
                    }
                }
                else
                {
                    ClashResultGroup newGroup = new ClashResultGroup();
                    newGroup.DisplayName = key;
                    newGroups.Add(key, newGroup);
                }
            }

            // Second pass: each result ticks progress once and is placed into the target group
            // created for its key in the first pass.
            foreach (var g in groups)
            {
                string key = BuildLabel(g.Key);
                newGroups.TryGetValue(key, out ClashResultGroup newGroup);

                foreach (ClashResult res in g)
                {
                    bool deleteRes = false;

                    TrackProgress(progress);

                    // The result sits directly under the test or has no parent. A copy goes into
                    // the target group, and the original is removed only when it has a parent to
                    // remove it from.
                    if ((res.Parent as ClashResultGroup) == null)
                    {
                        newGroup.Children.Add(res.CreateCopy());
                        if (res.Parent != null)
                        {
                            // orphaned, so delete it.
                            deleteRes = true;
                        }
                    }
                    else
                    {
                        // The result is already in a group. When that group's name differs from
                        // the target and existing groups are not kept, any copy of the result in a
                        // rebuilt group of the old name is taken out before the result is copied
                        // to its target. Otherwise the original is deleted only when a group of
                        // its parent's name is being rebuilt.
                        var parentName = res.Parent.DisplayName;
                        if (parentName != key && !_opts.KeepExistingGroups)
                        {
                            // Was previously grouped somewhere else, and KeepExisting = false; move it.
                            if (newGroups.TryGetValue(parentName, out var oldGroup))
                            {
                                var resIndex = oldGroup.Children.IndexOfGuid(res.Guid);
                                if (resIndex >= 0)
                                {
                                    oldGroup.Children.RemoveAt(resIndex);
                                }
                            }
                            newGroup.Children.Add(res.CreateCopy());
                            deleteRes = true;

                        }
                        else if (newGroups.ContainsKey(parentName))
                        {
                            // Its group is being recreated, so remove the original.
                            deleteRes = true;
                        }
                    }

                    if (deleteRes)
                    {
                        // Removal goes through the service with the result's current parent. The
                        // copy added above is unaffected.
                        ClashService.TheService.TestsData.TestsRemove(res.Parent, res);
                    }
                }
            }

            // An old group is removed when it is now empty or when a group of its name has been
            // rebuilt; the rebuilt groups are added in the next loop.
            foreach (var child in oldGroups)
            {
                if (child.Value.Children.Count == 0 || newGroups.ContainsKey(child.Key))
                {
                    ClashService.TheService.TestsData.TestsRemove(child.Value.Parent, child.Value);
                }
            }

            // Adding happens after every removal above, so an old group never sits beside its
            // same-named rebuilt group during the add.
            foreach (var g in newGroups.Values)
            {
                ClashService.TheService.TestsData.TestsAddCopy(_test, g);
            }
        }

        public IEnumerable<IGrouping<string, ClashResult>> BuildGroups(bool includeDefaultGroup, Autodesk.Pelvotor.Api.Progress progress)
        {
            // materialize a list of all the results here so that we don't have to calculate it many times for many groups.
            List<ClashResult> allResults = GetAllResults(_test)
                .Where(res => ShouldInclude(res, _opts))
                .ToList();
            // Spreads the bar over two ticks per filtered result: one when the result is keyed and
            // one when it is moved in ApplyGrouping.
            _progressInc = (1.0f / (allResults.Count * 2));
            _progressSoFar = 0.0f;

            // Null until the first option has been applied; later options split the groups it
            // holds.
            IEnumerable<IGrouping<string, ClashResult>> results = null;
            foreach (var opt in _opts.OptionsList)
            {
                var groupingFunc = GetGroupingFunc(opt);
                if (groupingFunc == null)
                {
                    // One unusable option aborts the whole build, and ApplyGrouping treats the
                    // null as nothing to do.
                    return null;
                }

                // First time through, just group.
                if (results == null)
                {
                    // GroupBy is deferred, so the key function and its progress tick run only when
                    // results is enumerated, in the next option's loop or at the ToList below.
                    results = allResults.GroupBy(res =>
                    {
                        TrackProgress(progress);
                        return groupingFunc(res);
                    });
                }
                else
                {
                    // then we go more than one layer deep, we need to break groups into subgroups based on the next field
                    var subResults = new List<IEnumerable<IGrouping<string, ClashResult>>>();

                    foreach (var gr in results)
                    {
                        // Combines outer and inner keys. For example, outer "L1" with inner
                        // "Pipes" gives "L1 - Pipes", outer "" with inner "Pipes" gives "Pipes",
                        // and outer "L1" with inner "" stays "L1".
                        subResults.Add(gr.GroupBy(res =>
                        {
                            TrackProgress(progress);
                            var append = groupingFunc(res);
                            if (!string.IsNullOrEmpty(gr.Key) && !string.IsNullOrEmpty(append))
                            {
                                return gr.Key + " - " + groupingFunc(res);
                            }
                            else if (string.IsNullOrEmpty(gr.Key))
                            {
                                return append;
                            }
                            return gr.Key;
                        }));
                    }
                    // flatten groups; subgroups whose keys meet (an empty outer key with inner "X",
                    // and outer "X" with an empty inner key) are merged into one group
                    results = subResults.SelectMany(sg => sg).SelectMany(g => g, (g, res) => new { g.Key, res }).GroupBy(p => p.Key, p => p.res);
                }
            }
            // Materialized so that sets can be removed and added while the collision pass below
            // walks a snapshot.
            var lresults = results.ToList();

            if (!_opts.PopulateExistingGroups)
            {
                // first, build a dictionary so we can look up other groups faster
                Dictionary<string, ClashResultGroup> oldGroups = new Dictionary<string, ClashResultGroup>();
                foreach (var group in GetGroups())
                {
                    oldGroups[group.DisplayName] = group;
                }
                // Second, look for a match for any groups we are creating. If one is found,
                // remove the one we are adding, and add the double up of the same results.
                // This is important because we want to GUARANTEE that such groups will
                // always be deleted and recreated each time to prevent confusion that occurs
                // when additional issues are added to existing groups (to prevent lost results).
                foreach (var gr in lresults.ToList())
                {
                    ClashResultGroup thisGroup = null;
                    string testKey = BuildLabel(gr.Key);
                    if (oldGroups.ContainsKey(testKey))
                    {
                        thisGroup = oldGroups[testKey];
                        // The sub-key decides which items of a colliding set move to a renamed
                        // set. Without KeepExistingGroups, items in that existing group keep the
                        // key, and so do items whose group name starts with "label (". Other items
                        // get a uniquified key. With KeepExistingGroups, only results lying
                        // directly under the test are renamed.
                        var subGrouping = gr.GroupBy(item =>
                            !_opts.KeepExistingGroups ? (item.Parent != thisGroup ? (item.Parent.DisplayName.StartsWith(testKey + " (") ? gr.Key : UniquifyLabel(gr.Key, oldGroups.Keys)) : gr.Key) : (item.Parent == _test ? UniquifyLabel(gr.Key, oldGroups.Keys) : gr.Key)
                        );
                        lresults.Remove(gr);
                        // Items that kept the original key are left out, so only the renamed sets
                        // are added back.
                        subGrouping = subGrouping.Where(g => g.Key != gr.Key);
                        lresults.AddRange(subGrouping);
                    }
                }
            }

            // build one more filter for if we want to keep or remove the default group
            return lresults.Where(group => ProcessGroup(group, includeDefaultGroup)).ToList();
        }

        /// <summary>
        /// Keeps a set unless existing groups are kept and every item already sits in a group, or
        /// its key is the empty default key while the default group is not wanted.
        /// </summary>
        private bool ProcessGroup(IGrouping<string, ClashResult> groupItems, bool includeDefaultGroup)
        {
            if (_opts.KeepExistingGroups)
            {
                // Trivial optimization:
                // In KeepExistingGroups mode, we don't need to process groups
                // that are already in groups.
                bool hasLooseItems = groupItems.Any(res => !(res.Parent is ClashResultGroup));
                if (!hasLooseItems)
                {
                    return false;
                }
            }
            if (String.IsNullOrEmpty(groupItems.Key) && !includeDefaultGroup)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prefixes the key with the optional text label and the current short date in the
        /// culture's format, then "&gt; ". For example, text label "Clash" with key "Pipes" gives
        /// "Clash &gt; Pipes", and with no labels the key is returned unchanged. The date is read
        /// on every call.
        /// </summary>
        public string BuildLabel(string groupName)
        {
            string name = "";
            if (_opts.AddTextLabel && !string.IsNullOrWhiteSpace(_opts.TextLabel))
            {
                name = _opts.TextLabel + " ";
            }
            if (_opts.AddDateLabel)
            {
                name = name + DateTime.Now.ToString("d") + " ";
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                name = name + "> " + groupName;
            }
            else
            {
                name = groupName;
            }
            return name;
        }

        /// <summary>
        /// Compares labelled forms but returns the bare key. For example, if labels "A" and "A (1)"
        /// exist, "A" becomes "A (2)", since attempt starts at 1.
        /// </summary>
        private string UniquifyLabel(string groupName, IEnumerable<string> allGroups)
        {
            var testName = groupName;
            int attempt = 1;

            while (allGroups.Contains(BuildLabel(testName)))
            {
                testName = groupName + " (" + attempt.ToString() + ")";
                attempt++;
            }

            return testName;
        }

        /// <summary>
        /// Only the test's top-level children flagged as groups are returned.
        /// </summary>
        IEnumerable<ClashResultGroup> GetGroups()
        {
            return _test.Children.Where(r => r.IsGroup).Select(r => r as ClashResultGroup);
        }

        /// <summary>
        /// Flattens one level: results lying directly under the test, plus the children of each
        /// top-level group cast to ClashResult. Nothing below a group's children is visited.
        /// </summary>
        static IEnumerable<ClashResult> GetAllResults(ClashTest theTest)
        {
            for (int i = 0; i < theTest.Children.Count; i++)
            {
                if (theTest.Children[i].IsGroup)
                {
                    foreach (var res in GetGroupResults(theTest.Children[i] as ClashResultGroup))
                        yield return res;
                }
                else
                {
                    yield return theTest.Children[i] as ClashResult;
                }
            }
        }

        static IEnumerable<ClashResult> GetGroupResults(ClashResultGroup theGroup)
        {
            for (int i = 0; i < theGroup.Children.Count; i++)
            {
                yield return theGroup.Children[i] as ClashResult;
            }
        }

        /// <summary>
        /// Each status has its own flag. A result passes only when its status matches one whose
        /// flag is set, so any other status is excluded.
        /// </summary>
        static bool ShouldInclude(ClashResult result, GroupingOptionsVM opts)
        {
            var status = result.Status;

            if (opts.GroupNew && status == ClashResultStatus.New ||
                opts.GroupActive && status == ClashResultStatus.Active ||
                opts.GroupApproved && status == ClashResultStatus.Approved ||
                opts.GroupReviewed && status == ClashResultStatus.Reviewed ||
                opts.GroupResolved && status == ClashResultStatus.Resolved)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tree and property modes return lambdas that capture the option; the level/grid modes
        /// return static methods. Any other mode, or an unmatched level/grid sub-mode, yields null.
        /// </summary>
        static Func<ClashResult, string> GetGroupingFunc(GroupingOptionVM opt)
        {
            switch (opt.GroupMode)
            {
                case GroupByMode.TreeMode:
                    return res => FindSelectionObject(res, opt);

                case GroupByMode.PropertyMode:
                    return res => FindPropertyValue(res, opt);

                case GroupByMode.LevelGridMode:
                    switch (opt.GroupLevelGridMode)
                    {
                        case LevelGridMode.Level:
                            return LevelText;
                        case LevelGridMode.Grid:
                            return GridText;
                        case LevelGridMode.GridLevel:
                            return GridLevelText;
                        case LevelGridMode.LevelGrid:
                            return LevelGridText;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Does nothing without a progress object. The running total is clamped at 1.0 before being
        /// reported.
        /// </summary>
        void TrackProgress(Autodesk.Pelvotor.Api.Progress progress)
        {
            if (progress != null)
            {
                _progressSoFar = Math.Min(_progressSoFar + _progressInc, 1.0f);
                progress.Update(_progressSoFar);
            }
        }

        /// <summary>
        /// Scans AncestorsAndSelf in enumerated order and returns the first item whose ClassName is
        /// "LcOaPartition"; otherwise it returns the last element.
        /// </summary>
        static ModelItem FindFile(ModelItem item)
        {
            var ancestors = item.AncestorsAndSelf;
            for (int i = 0; i < ancestors.Count(); i++)
            {
                var ancestor = ancestors.ElementAt(i);
                if (ancestor.ClassName == "LcOaPartition")
                {
                    return ancestor;
                }
            }

            return ancestors.Last();
        }

        /// <summary>
        /// Scans from the second-to-last ancestor toward index 0, skipping the last. It returns the
        /// first layer found; otherwise it returns the first item met whose parent has ClassName
        /// "LcOaPartition", or null if there is none.
        /// </summary>
        static ModelItem FindLayer(ModelItem item)
        {
            var ancestors = item.AncestorsAndSelf;
            ModelItem firstContainer = null;

            for (int i = ancestors.Count() - 2; i >= 0; i--)
            {
                var ancestor = ancestors.ElementAt(i);
                if (ancestor.IsLayer)
                {
                    return ancestor;
                }
                else if (firstContainer==null && ancestor.Parent.ClassName == "LcOaPartition")
                {
                    firstContainer = ancestor;
                }
            }

            return firstContainer;
        }

        /// <summary>
        /// Uses Ancestors without the item itself, scanning from the second-to-last toward index 0.
        /// It returns the first entry that is not a layer, not a collection and not of class
        /// "LcOaPartition", and falls back to the item itself.
        /// </summary>
        static ModelItem FindFirstObject(ModelItem item)
        {
            var ancestors = item.Ancestors;
            for (int i = ancestors.Count() - 2; i >= 0; i--)
            {
                var ancestor = ancestors.ElementAt(i);
                if (!ancestor.IsLayer && !ancestor.IsCollection && ancestor.ClassName != "LcOaPartition")
                {
                    return ancestor;
                }
            }

            return item;
        }

        /// <summary>
        /// Returns the first composite in AncestorsAndSelf order; otherwise it defers to
        /// FindFirstObject.
        /// </summary>
        static ModelItem FindLastObject(ModelItem item)
        {
            var ancestors = item.AncestorsAndSelf;
            for (int i = 0; i < ancestors.Count(); i++)
            {
                var ancestor = ancestors.ElementAt(i);
                if (ancestor.IsComposite)
                {
                    return ancestor;
                }
            }

            return FindFirstObject(item);
        }

        /// <summary>
        /// Scans from the second-to-last ancestor toward index 0. The first ancestor with more than
        /// one instance yields its parent; otherwise the item itself is returned.
        /// </summary>
        static ModelItem FindLastUnique(ModelItem item)
        {
            var ancestors = item.Ancestors;
            for (int i = ancestors.Count() - 2; i >= 0; i--)
            {
                var ancestor = ancestors.ElementAt(i);
                if (ancestor.Instances.Count() > 1)
                {
                    return ancestor.Parent;
                }
            }

            return item;
        }

        /// <summary>
        /// File, Layer and FirstObject start from the composite item, while LastObject and
        /// LastUnique start from the plain item. A missing composite or no match gives "", which
        /// becomes the default group key. An empty display name falls back to the class display
        /// name.
        /// </summary>
        static string FindSelectionObject(ClashResult res, GroupingOptionVM opt)
        {
            ModelItem original = null;
            ModelItem modelItem = null;
            
            if (opt.Selection == WhichSelection.SelectionA)
            {
                original = res.CompositeItem1;
                modelItem = res.Item1;
            }
            else
            {
                original = res.CompositeItem2;
                modelItem = res.Item2;
            }

            if (original == null)
            {
                return "";
            }

            ModelItem selected = null;

            switch (opt.TreeSelection)
            {
                case TreeSelectionMode.File:
                    selected = FindFile(original);
                    break;
                case TreeSelectionMode.Layer:
                    selected = FindLayer(original);
                    break;
                case TreeSelectionMode.FirstObject:
                    selected = FindFirstObject(original);
                    break;
                case TreeSelectionMode.LastObject:
                    selected = FindLastObject(modelItem);
                    break;
                case TreeSelectionMode.LastUnique:
                    selected = FindLastUnique(modelItem);
                    break;
            }

            if (selected == null)
            {
                return "";
            }

            if (!string.IsNullOrEmpty(selected.DisplayName))
            {
                return selected.DisplayName;
            }
            return selected.ClassDisplayName;
        }

        /// <summary>
        /// Reads the first property with the chosen name in each category with the chosen name. The
        /// first value that is typed and converts wins, formatted in the main document's units with
        /// angles in radians; otherwise the result is "".
        /// </summary>
        static string FindPropertyValue(ClashResult res, GroupingOptionVM opt)
        {
            ModelItem item = null;
            if (opt.Selection == WhichSelection.SelectionA)
            {
                item = res.CompositeItem1;
            }
            else
            {
                item = res.CompositeItem2;
            }

            if (item != null)
            {
                var catsSelected = item.PropertyCategories.Where(cat => cat.DisplayName == opt.SelectedCategory);
                foreach (var cat in catsSelected)
                {
                    var matchedProps = cat.Properties.Where(p => p.DisplayName == opt.SelectedProperty);
                    var firstMatch = matchedProps.FirstOrDefault();
                    if (firstMatch != null && firstMatch.Value.DataType != VariantDataType.None)
                    {
                        string displayString = "";
                        if (LcOaData.ConvertAndPrettyPrint(firstMatch.Value,
                            Application.MainDocument.Units,
                            LcOaUnitAngular.Radians,
                            out displayString, true))
                        {
                            return displayString;
                        }
                    }
                }
            }

            return "";
        }

        #region Level/Grid

        /// <summary>
        /// Uses the service's grid intersection for the result and gives "" when there is no
        /// intersection or no level.
        /// </summary>
        static string LevelText(ClashResult res)
        {
            var grid = ClashService.TheService.GetGridIntersection(res);
            if (grid != null)
            {
                var level = grid.Level;
                if (level != null)
                {
                    return level.DisplayName;
                }
            }
            return "";
        }

        /// <summary>
        /// Removes every occurrence of the level's name from the intersection's display name, then
        /// trims a trailing " : ". For example, "A-1 : L2" with level "L2" becomes "A-1".
        /// </summary>
        static string GridText(ClashResult res)
        {
            var grid = ClashService.TheService.GetGridIntersection(res);
            if (grid != null)
            {
                string text = grid.DisplayName;

                var level = grid.Level;

                if (level != null)
                {
                    text = text.Replace(level.DisplayName, "");
                    if (text.EndsWith(" : "))
                    {
                        text = text.Substring(0, text.Length - 3);
                    }
                }

                return text;
            }
            return "";
        }

        /// <summary>
        /// The intersection's display name is used unchanged, level included.
        /// </summary>
        static string GridLevelText(ClashResult res)
        {
            var grid = ClashService.TheService.GetGridIntersection(res);
            if (grid != null)
            {
                return grid.DisplayName;
            }
            return "";
        }

        /// <summary>
        /// Builds the key from the level and both grid line names rather than from the display
        /// name, giving for example "L2 : A-1".
        /// </summary>
        static string LevelGridText(ClashResult res)
        {
            var grid = ClashService.TheService.GetGridIntersection(res);
            if (grid != null)
            {
                // An intersection without a level gives the grid alone, as GridText does.
                return (grid.Level != null ? grid.Level.DisplayName + " : " : "") + grid.Line1.DisplayName + "-" + grid.Line2.DisplayName;
            }
            return "";
        }

        #endregion
    }
}

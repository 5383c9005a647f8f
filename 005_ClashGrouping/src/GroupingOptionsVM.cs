/*
 * Owns the whole grouping setup: the list of clash tests with their selection, the grouping rules,
 * status filters, label choices and a live preview. Almost every setter, and every test selection
 * change, calls BuildPreview. That method runs each selected test's BuildGroups and turns the
 * groups into a group count, an ungrouped count and a sample label. Changes to the clash tests,
 * the document, its models and the current clash test are routed to handlers that rebuild the test
 * list and the categories. ApplyGrouping then regroups every selected test under one transaction.
 * Dispose detaches the clash tests' and the application-level handlers.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
namespace ClashGrouping
{
  internal class GroupingOptionsVM : INotifyPropertyChanged, IDisposable
  {
    private string[] _treeSelectionStrings;
    private string[] _levelGridStrings;
    private ObservableCollection<ClashTestHolder> _tests;
    private ObservableCollection<string> _categoryList;
    /// <summary>
    /// Running count of selected tests, kept by Holder_SelectedChanged and reset to zero by Update;
    /// IsValid depends on it.
    /// </summary>
    private int _selectedTestsCount;
    private ObservableCollection<GroupingOptionVM> _options;
    private bool _addDateLabel;
    private bool _addTextLabel;
    private string _textLabel;
    private bool _groupNew;
    private bool _groupActive;
    private bool _groupReviewed;
    private bool _groupApproved;
    private bool _groupResolved;
    private bool _keepExistingGroups;
    private bool _haveDefaultGroup;
    private bool _populateExistingGroups;
    private string _previewText;
    private int _previewGroupCount;
    private int _previewUngroupedCount;
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<ClashTestHolder> ClashTestSelected;
    public ObservableCollection<ClashTestHolder> Tests => this._tests;
    public IList<GroupingOptionVM> OptionsList => this._options;
    public IEnumerable<string> CategoryList => this._categoryList;
    public bool AddDateLabel
    {
      get => this._addDateLabel;
      set
      {
        this._addDateLabel = value;
        this.BuildPreview();
      }
    }
    public bool AddTextLabel
    {
      get => this._addTextLabel;
      set
      {
        this._addTextLabel = value;
        this.BuildPreview();
      }
    }
    public string TextLabel
    {
      get => this._textLabel;
      set
      {
        this._textLabel = value;
        this.BuildPreview();
      }
    }
    public bool GroupNew
    {
      get => this._groupNew;
      set
      {
        this._groupNew = value;
        this.BuildPreview();
      }
    }
    public bool GroupActive
    {
      get => this._groupActive;
      set
      {
        this._groupActive = value;
        this.BuildPreview();
      }
    }
    public bool GroupReviewed
    {
      get => this._groupReviewed;
      set
      {
        this._groupReviewed = value;
        this.BuildPreview();
      }
    }
    public bool GroupApproved
    {
      get => this._groupApproved;
      set
      {
        this._groupApproved = value;
        this.BuildPreview();
      }
    }
    public bool GroupResolved
    {
      get => this._groupResolved;
      set
      {
        this._groupResolved = value;
        this.BuildPreview();
      }
    }
    public bool KeepExistingGroups
    {
      get => this._keepExistingGroups;
      set
      {
        this._keepExistingGroups = value;
        this.BuildPreview();
      }
    }
    public bool HaveDefaultGroup
    {
      get => this._haveDefaultGroup;
      set
      {
        this._haveDefaultGroup = value;
        this.BuildPreview();
      }
    }
    public bool PopulateExistingGroups
    {
      get => this._populateExistingGroups;
      set
      {
        this._populateExistingGroups = value;
        this.BuildPreview();
      }
    }
    /// <summary>
    /// Built once on first read and cached in the field, so every later read returns the same
    /// array.
    /// </summary>
    public IEnumerable<string> TreeSelectionItems
    {
      get
      {
        return this._treeSelectionStrings ?? (this._treeSelectionStrings = new string[5]
        {
          strings.File,
          strings.Layer,
          strings.First_Object,
          strings.Last_Object,
          strings.Last_Unique
        });
      }
    }
    public IEnumerable<string> LevelGridItems
    {
      get
      {
        return this._levelGridStrings ?? (this._levelGridStrings = new string[4]
        {
          strings.Level,
          strings.Grid_Intersection,
          strings.Grid_Level,
          strings.Level_Grid
        });
      }
    }
    public string PreviewText => this._previewText;
    public int PreviewGroupCount => this._previewGroupCount;
    public int PreviewUngroupedCount => this._previewUngroupedCount;
    /// <summary>
    /// Needs at least one selected test, and every rule in the options list must be valid. An empty
    /// options list counts as valid if a test is selected.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return this._selectedTestsCount > 0 && !this._options.Any<GroupingOptionVM>(o => !o.IsValid);
      }
    }
    public bool HasGrids => ClashService.TheService.ModelHasGridsAndLevels;
    public string TodaysDateText
    {
      // The "d" format gives today's date in the current culture's short date pattern.
      get => string.Format(strings.TodaysDateText, DateTime.Now.ToString("d"));
    }
    public GroupingOptionsVM()
    {
      // These setters already call BuildPreview. It returns at once because no test is selected
      // yet, so it never reaches _tests, which is still null here.
      this.GroupNew = true;
      this.GroupActive = true;
      this.KeepExistingGroups = true;
      this.PopulateExistingGroups = true;
      this._previewText = "";
      DocumentClash clashDoc = ClashService.TheService.ClashDoc;
      this._options = new ObservableCollection<GroupingOptionVM>();
      // One rule is added even without a clash document, so the options list is never empty after
      // construction. Its category stays null because _categoryList does not exist yet;
      // ResetCategories assigns it below.
      this.AddOption();
      if (clashDoc == null)
        return;
      this._tests = new ObservableCollection<ClashTestHolder>();
      this._categoryList = new ObservableCollection<string>();
      this.ResetCategories();
      // Changes to clash tests, to the main document or its models, and to the current clash test
      // all feed the handlers below. Dispose removes them all.
      clashDoc.TestsData.Changed += new EventHandler<SavedItemChangedEventArgs>(this.TestsData_Changed);
      Autodesk.Pelvotor.Api.Application.MainDocumentChanged += new EventHandler<EventArgs>(this.Application_DocumentChanged);
      Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged += new EventHandler<EventArgs>(this.Application_DocumentChanged);
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTestChanged += new EventHandler<EventArgs>(this.ClashCurrentIssue_CurrentTestChanged);
      // Update fills the test list and then runs the current-test handler, so the active clash
      // test starts out selected.
      this.Update();
    }
    public void AddOption()
    {
      GroupingOptionVM option = new GroupingOptionVM(this);
      // Only "IsValid" is relayed from each rule; other changes reach the preview through the
      // rule's own BuildPreview calls.
      option.PropertyChanged += new PropertyChangedEventHandler(this.option_PropertyChanged);
      this._options.Add(option);
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("IsValid"));
    }
    public void RemoveOption(GroupingOptionVM opt)
    {
      // Removing a rule can turn the setup valid, for example when the removed rule was the only
      // invalid one, so the preview is rebuilt and IsValid raised.
      this._options.Remove(opt);
      this.BuildPreview();
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("IsValid"));
    }
    private void option_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(e.PropertyName == "IsValid"))
        return;
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("IsValid"));
    }
    public void ApplyGrouping()
    {
      // The selection is snapshotted into a list before the current issue and test are cleared, so
      // later selection changes do not alter the set being grouped.
      Progress progress = Autodesk.Pelvotor.Api.Application.BeginProgress();
      List<ClashTestHolder> selectedTests = this._tests.Where<ClashTestHolder>(t => t.Selected).ToList<ClashTestHolder>();
      ClashTest currentTest = Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTest;
      // The current issue and test are cleared, and the current-issue machinery is disabled,
      // before any result is regrouped. The previous test is restored only after PopDisable.
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentIssue = null;
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTest = null;
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.PushDisable();
      int count = selectedTests.Count<ClashTestHolder>();
      int num = 0;
      // All selected tests are regrouped inside this single transaction and committed together
      // once the loop ends.
      using (Transaction transaction = Autodesk.Pelvotor.Api.Application.MainDocument.BeginTransaction(strings.Group_Button))
      {
        foreach (ClashTestHolder clashTestHolder in selectedTests)
        {
          // Each test gets its own progress sub-operation sized from the number of tests. With 4
          // selected tests the size is 1/4.
          double subOperationSize = 1.0 / (count - num);
          progress.BeginSubOperation(subOperationSize);
          clashTestHolder.ApplyGrouping(progress);
          progress.EndSubOperation();
        }
        transaction.Commit();
      }
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.PopDisable();
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTest = currentTest;
      Autodesk.Pelvotor.Api.Application.EndProgress();
    }
    public void BuildPreview()
    {
      // The outputs are cleared first, so an invalid setup returns with zero counts and an empty
      // preview text, announced as the built ones are.
      this._previewText = "";
      this._previewGroupCount = 0;
      this._previewUngroupedCount = 0;
      if (!this.IsValid)
      {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewText"));
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewGroupCount"));
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewUngroupedCount"));
        return;
      }
      foreach (ClashTestHolder clashTestHolder in this._tests.Where<ClashTestHolder>(t => t.Selected).ToList<ClashTestHolder>())
      {
        // Each selected test groups its own results; a null result adds nothing for that test.
        IEnumerable<IGrouping<string, ClashResult>> groups = clashTestHolder.BuildGroups(true, null);
        if (groups != null)
        {
          this._previewGroupCount += groups.Count<IGrouping<string, ClashResult>>();
          foreach (IGrouping<string, ClashResult> grouping in groups)
          {
            // A group with an empty key holds results that match no rule. Unless a default group
            // is wanted, it is taken off the group count and its results are counted as ungrouped.
            // For example, keys "", "L1" and "L2", with 4 results under "", give 2 groups and 4
            // ungrouped.
            if (string.IsNullOrEmpty(grouping.Key) && !this.HaveDefaultGroup)
            {
              this._previewGroupCount--;
              this._previewUngroupedCount += grouping.Count<ClashResult>();
            }
            // The preview text is taken from the first group whose built label is non-empty,
            // across all selected tests.
            if (string.IsNullOrEmpty(this._previewText))
              this._previewText = clashTestHolder.BuildLabel(grouping.Key);
          }
        }
      }
      PropertyChangedEventHandler propertyChanged1 = this.PropertyChanged;
      if (propertyChanged1 != null)
        propertyChanged1(this, new PropertyChangedEventArgs("PreviewText"));
      PropertyChangedEventHandler propertyChanged2 = this.PropertyChanged;
      if (propertyChanged2 != null)
        propertyChanged2(this, new PropertyChangedEventArgs("PreviewGroupCount"));
      PropertyChangedEventHandler propertyChanged3 = this.PropertyChanged;
      if (propertyChanged3 == null)
        return;
      propertyChanged3(this, new PropertyChangedEventArgs("PreviewUngroupedCount"));
    }
    /// <summary>
    /// A new document or model set can change the tests, the available categories and the presence
    /// of grids. Tests, categories and properties are all rebuilt, and HasGrids is raised again.
    /// </summary>
    private void Application_DocumentChanged(object sender, EventArgs e)
    {
      this.Update();
      this.ResetCategories();
      this.ResetProperties();
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("HasGrids"));
    }
    private void TestsData_Changed(object sender, SavedItemChangedEventArgs e)
    {
      // Only additions, removals or edits of clash tests trigger a rebuild; other saved items are
      // ignored.
      if (!(e.NewItem is ClashTest) && !(e.OldItem is ClashTest))
        return;
      this.Update();
    }
    /// <summary>
    /// The list follows the current clash test only while at most one test is selected. A single
    /// existing selection is cleared so the current test can take its place, while a multi-test
    /// selection is left untouched. ClashTestSelected fires only when a matching test was found.
    /// </summary>
    private void ClashCurrentIssue_CurrentTestChanged(object sender, EventArgs e)
    {
      ClashTest currentTest = Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTest;
      ClashTestHolder selectedTest = null;
      if (this._selectedTestsCount == 1)
      {
        foreach (ClashTestHolder test in this._tests)
        {
          if (test.Selected)
          {
            test.Selected = false;
            break;
          }
        }
      }
      // The null comparison checks for a current test before its Guid is read.
      if (this._selectedTestsCount < 2 && currentTest != null)
      {
        foreach (ClashTestHolder test in this._tests)
        {
          if (test.Guid == currentTest.Guid)
          {
            test.Selected = true;
            selectedTest = test;
            break;
          }
        }
      }
      if (selectedTest == null)
        return;
      EventHandler<ClashTestHolder> clashTestSelected = this.ClashTestSelected;
      if (clashTestSelected == null)
        return;
      clashTestSelected(this, selectedTest);
    }
    /// <summary>
    /// The list is rebuilt from the service's tests, and the old holders are kept only to carry
    /// each test's Selected flag across by Guid. Tests that no longer exist drop out.
    /// </summary>
    private void Update()
    {
      SavedItemCollection tests = ClashService.TheService.TestsData.Tests;
      List<ClashTestHolder> oldTests = this._tests.ToList<ClashTestHolder>();
      this._tests.Clear();
      this._selectedTestsCount = 0;
      if (tests == null)
        return;
      foreach (SavedItem savedItem in tests)
      {
        if (savedItem is ClashTest clashTest)
        {
          ClashTestHolder clashTestHolder = new ClashTestHolder(clashTest, this);
          // The handler is attached before Selected is copied, so a restored selection can be
          // counted again after the count was reset to zero above.
          clashTestHolder.SelectedChanged += new EventHandler(this.Holder_SelectedChanged);
          foreach (ClashTestHolder oldTest in oldTests)
          {
            if (oldTest.Guid == clashTestHolder.Guid)
            {
              clashTestHolder.Selected = oldTest.Selected;
              break;
            }
          }
          this._tests.Add(clashTestHolder);
        }
      }
      // The current-test handler is called with null arguments, which it never reads, to reapply
      // the current test after the rebuild.
      this.ClashCurrentIssue_CurrentTestChanged(null, null);
    }
    private void Holder_SelectedChanged(object sender, EventArgs e)
    {
      if (!(sender is ClashTestHolder clashTestHolder))
        return;
      // The count assumes each SelectedChanged reflects a real flip. Selecting one test moves it
      // from 0 to 1 and makes IsValid depend only on the rules.
      if (clashTestHolder.Selected)
        ++this._selectedTestsCount;
      else
        --this._selectedTestsCount;
      this.BuildPreview();
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("IsValid"));
    }
    public void UpdateCategories()
    {
      // An empty or null result from the properties list falls back to the placeholder category
      // and placeholder properties.
      IEnumerable<string> categoryNames = PropertiesList.Instance.GetCategoryNames();
      if (categoryNames == null || !categoryNames.Any<string>())
      {
        this.ResetCategories();
        this.ResetProperties();
      }
      else
      {
        // The list is rebuilt only when some new name is missing from it. Intersect yields
        // distinct names, so a new list {A,B} against the current {A,B,C} gives 2 == 2 and leaves
        // the current list as it is.
        if (categoryNames.Intersect<string>(this._categoryList).Count<string>() == categoryNames.Count<string>())
          return;
        this._categoryList.Clear();
        foreach (string category in categoryNames)
          this._categoryList.Add(category);
        // Each rule is moved to the first category through its setter, which reloads that rule's
        // property list and rebuilds the preview.
        foreach (GroupingOptionVM option in this._options)
          option.SelectedCategory = this._categoryList.First<string>();
      }
    }
    private void ResetCategories()
    {
      this._categoryList.Clear();
      // The placeholder keeps the list non-empty, so First can be used on it safely here and in
      // UpdateCategories.
      this._categoryList.Add(strings.Category);
      foreach (GroupingOptionVM option in this._options)
        option.SelectedCategory = this._categoryList.First<string>();
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs("CategoryList"));
    }
    private void ResetProperties()
    {
      using (IEnumerator<GroupingOptionVM> enumerator = this._options.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.ResetProperties();
      }
    }
    /// <summary>
    /// Detaches the clash tests' and the application-level handlers so this instance is no longer
    /// called after the view closes.
    /// </summary>
    public void Dispose()
    {
      if (ClashService.TheService.TestsData != null)
        ClashService.TheService.TestsData.Changed -= new EventHandler<SavedItemChangedEventArgs>(this.TestsData_Changed);
      Autodesk.Pelvotor.Api.Interop.ClashCurrentIssue.CurrentTestChanged -= new EventHandler<EventArgs>(this.ClashCurrentIssue_CurrentTestChanged);
      Autodesk.Pelvotor.Api.Application.MainDocumentChanged -= new EventHandler<EventArgs>(this.Application_DocumentChanged);
      Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged -= new EventHandler<EventArgs>(this.Application_DocumentChanged);
    }
  }
}

/*
 * Holds one grouping rule (mode, tree or level/grid choice, selection, category and property) and
 * keeps it in step with the owning options view model. Every setter that changes the grouping
 * calls back into the holder's BuildPreview, so the preview counts follow each edit. The category
 * list is owned by the holder, while the property list is kept here and refilled whenever the
 * category changes. Validity is derived from the mode and selection, and changes to it are raised
 * as "IsValid" so the holder can pass them on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
namespace ClashGrouping
{
  internal class GroupingOptionVM : INotifyPropertyChanged
  {
    /// <summary>
    /// Owning view model; it supplies CategoryList and BuildPreview, so it must be set before any
    /// setter runs.
    /// </summary>
    private GroupingOptionsVM _holder;
    private ObservableCollection<string> _propertiesList;
    private GroupByMode _groupMode;
    private TreeSelectionMode _treeSelection;
    private WhichSelection _selection;
    private LevelGridMode _levelGridMode;
    private string _category;
    private string _property;
    public event PropertyChangedEventHandler PropertyChanged;
    public GroupingOptionsVM Options
    {
      get => this._holder;
    }
    public bool IsValid
    {
      get
      {
        // Tree and property modes need a selection. For example, PropertyMode with NoSelection is
        // invalid, while a mode not needing a selection is valid whenever it is not NoMode.
        return this.GroupMode != GroupByMode.NoMode && (this.NeedsSelection && this.Selection != WhichSelection.NoSelection || !this.NeedsSelection);
      }
    }
    public GroupByMode GroupMode
    {
      get => this._groupMode;
      set
      {
        this._groupMode = value;
        // NeedsSelection and IsValid are both derived from GroupMode, so both are raised here
        // although neither has its own setter.
        PropertyChangedEventHandler propertyChanged1 = this.PropertyChanged;
        if (propertyChanged1 != null)
          propertyChanged1(this, new PropertyChangedEventArgs("NeedsSelection"));
        PropertyChangedEventHandler propertyChanged2 = this.PropertyChanged;
        if (propertyChanged2 != null)
          propertyChanged2(this, new PropertyChangedEventArgs("IsValid"));
        // Categories are refreshed before the preview is rebuilt, so a switch into property mode
        // works against the current category names.
        if (this._groupMode == GroupByMode.PropertyMode)
          this._holder.UpdateCategories();
        this._holder.BuildPreview();
      }
    }
    public TreeSelectionMode TreeSelection
    {
      get => this._treeSelection;
      set
      {
        this._treeSelection = value;
        this._holder.BuildPreview();
      }
    }
    public LevelGridMode GroupLevelGridMode
    {
      get => this._levelGridMode;
      set
      {
        this._levelGridMode = value;
        this._holder.BuildPreview();
      }
    }
    public bool NeedsSelection
    {
      get => this.GroupMode == GroupByMode.TreeMode || this.GroupMode == GroupByMode.PropertyMode;
    }
    public WhichSelection Selection
    {
      get => this._selection;
      set
      {
        this._selection = value;
        PropertyChangedEventHandler propertyChanged1 = this.PropertyChanged;
        if (propertyChanged1 != null)
          propertyChanged1(this, new PropertyChangedEventArgs("Selection"));
        PropertyChangedEventHandler propertyChanged2 = this.PropertyChanged;
        if (propertyChanged2 != null)
          propertyChanged2(this, new PropertyChangedEventArgs("IsValid"));
        this._holder.BuildPreview();
      }
    }
    public string SelectedCategory
    {
      get => this._category;
      set
      {
        this._category = value;
        // SelectCategory refills the property list and sets SelectedProperty through its setter,
        // which rebuilds the preview too, so one category change can rebuild the preview twice.
        this.SelectCategory(this._category);
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged != null)
          propertyChanged(this, new PropertyChangedEventArgs("SelectedCategory"));
        this._holder.BuildPreview();
      }
    }
    public string SelectedProperty
    {
      get => this._property;
      set
      {
        this._property = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged != null)
          propertyChanged(this, new PropertyChangedEventArgs("SelectedProperty"));
        this._holder.BuildPreview();
      }
    }
    /// <summary>
    /// The same collection instance is kept for the object's lifetime and refilled in place, so a
    /// bound list follows its Clear and Add notifications.
    /// </summary>
    public IEnumerable<string> PropertiesForCategory => this._propertiesList;
    /// <summary>
    /// TreeSelection and GroupLevelGridMode go through their setters, so holder.BuildPreview
    /// already runs during construction. The property list must exist before ResetProperties. The
    /// category is set on the field, skipping SelectCategory, and is null when the holder's
    /// category list does not exist yet.
    /// </summary>
    public GroupingOptionVM(GroupingOptionsVM holder)
    {
      this._holder = holder;
      this.TreeSelection = TreeSelectionMode.Layer;
      this.GroupLevelGridMode = LevelGridMode.Grid;
      this._propertiesList = new ObservableCollection<string>();
      this.ResetProperties();
      this._category = this._holder.CategoryList?.FirstOrDefault<string>();
    }
    /// <summary>
    /// A null item, or a category with no property names, falls back to the single placeholder
    /// entry. Otherwise the names are copied in and the first becomes SelectedProperty.
    /// </summary>
    public void SelectCategory(object selectedItem)
    {
      if (selectedItem == null)
      {
        this.ResetProperties();
      }
      else
      {
        IEnumerable<string> propertyNames = PropertiesList.Instance.GetPropertyNames(selectedItem.ToString());
        if (propertyNames == null || !propertyNames.Any<string>())
        {
          this.ResetProperties();
        }
        else
        {
          this._propertiesList.Clear();
          foreach (string str in propertyNames)
            this._propertiesList.Add(str);
          this.SelectedProperty = this._propertiesList.First<string>();
        }
      }
    }
    /// <summary>
    /// The placeholder is assigned to the field directly, so no preview rebuild happens here. The
    /// two notifications are raised by hand instead.
    /// </summary>
    public void ResetProperties()
    {
      this._propertiesList.Clear();
      this._propertiesList.Add(strings.Properties);
      this._property = this._propertiesList[0];
      PropertyChangedEventHandler propertyChanged1 = this.PropertyChanged;
      if (propertyChanged1 != null)
        propertyChanged1(this, new PropertyChangedEventArgs("PropertiesForCategory"));
      PropertyChangedEventHandler propertyChanged2 = this.PropertyChanged;
      if (propertyChanged2 == null)
        return;
      propertyChanged2(this, new PropertyChangedEventArgs("SelectedProperty"));
    }
  }
}

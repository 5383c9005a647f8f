namespace ClashGrouping
{
    internal enum GroupByMode { NoMode, TreeMode, PropertyMode, LevelGridMode }

    /// <summary>In the order of GroupingOptionsVM.TreeSelectionItems.</summary>
    internal enum TreeSelectionMode { File, Layer, FirstObject, LastObject, LastUnique }

    internal enum WhichSelection { NoSelection, SelectionA, SelectionB }

    /// <summary>In the order of GroupingOptionsVM.LevelGridItems.</summary>
    internal enum LevelGridMode { Level, Grid, GridLevel, LevelGrid }
}

/*
 * Holds the pane's fixed English display strings as static properties that return literals.
 */
namespace ClashGrouping
{
    /// <summary>The pane's display strings.</summary>
    internal static class strings
    {
        public static string Category => "Category";
        public static string Properties => "Properties";
        public static string File => "File";
        public static string Layer => "Layer";
        public static string First_Object => "First Object";
        public static string Last_Object => "Last Object";
        public static string Last_Unique => "Last Unique";
        public static string Level => "Level";
        public static string Grid_Intersection => "Grid Intersection";
        public static string Grid_Level => "Grid : Level";
        public static string Level_Grid => "Level : Grid";
        /// <summary>
        /// Contains a {0} placeholder for string.Format.
        /// </summary>
        public static string TodaysDateText => "Add today's date ({0})";
        public static string Group_Button => "Group";
    }
}

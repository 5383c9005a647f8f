/*
 * Data types for a picker selection: PickerData records the selected account, region, project,
 * model set, tab, view, models and issue ids, plus an optional PickerLayout size, and each
 * PickerDataModel identifies one selected model by lineage urn, viewable name and display name.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class PickerLayout
    {
        /// <summary>
        /// Both dimensions are nullable, so an unset width or height is null rather than 0.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }
    }
    
    public class PickerData
    {
        public bool Explicit { get; set; }
        public string SelectedAccountId { get; set; }
        public string SelectedRegion { get; set; }
        public string SelectedProjectId { get; set; }
        public string SelectedModelSetId { get; set; }
        public string SelectedTabName { get; set; }
        public string SelectedViewId { get; set; }
        public IList<PickerDataModel> SelectedModels { get; set; }
        public IList<string> SelectedIssueIds { get; set; }
        public string SelectionType { get; set; }
        public string ViewDisplayName { get; set; }
        public PickerLayout Layout { get; set; }
    }

    public class PickerDataModel
    {
        public string LineageUrn { get; set; }
        public string ViewableName { get; set; }
        public string DisplayName { get; set; }
    }
}

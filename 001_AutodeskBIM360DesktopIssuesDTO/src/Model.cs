/*
 * Data types for a set of models: ModelCollection holds a list of Model entries together with
 * account, project, region, model set and view context, plus an optional ModelError carrying an
 * icon, title, description and a refresh flag.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class Model
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string VersionUrn { get; set; }
        public string BubbleUrn { get; set; }
        public int VersionNumber { get; set; }
        public string FolderUrn { get; set; }
        public string LineageUrn { get; set; }
        public string ViewableName { get; set; }
        public string ViewableGuid { get; set; }
        public string ViewableId { get; set; }
        /// <summary>
        /// An unchecked string; the ModelSource class in WebViewMessage.cs declares
        /// DesktopConnector and ModelCoordination constants.
        /// </summary>
        public string ModelSource { get; set; }
        public string FileName { get; set; }
    }

    public class ModelCollection
    {
        public IList<Model> Models { get; set; }
        public ModelError Error { get; set; }
        /// <summary>
        /// Nothing here validates this string; IssueCreationModes in WebViewMessage.cs declares
        /// HIDDEN, DISABLED, STANDARD and MODEL_SET.
        /// </summary>
        public string IssueCreationMode { get; set; }
        public string AccountId { get; set; }
        public string ProjectId { get; set; }
        public string Region { get; set; }
        public string ModelSetId { get; set; }
        /// <summary>
        /// Nullable, unlike ClashHighlightingData.ModelSetVersion, so an absent version is null
        /// rather than 0.
        /// </summary>
        public int? ModelSetVersion { get; set; }
        public string ViewId { get; set; }
        public bool IsExplicit { get; set; }
    }

    public class ModelError
    {
        /// <summary>
        /// ModelErrorIcon in WebViewMessage.cs declares INFO and ERROR for this string.
        /// </summary>
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool DisableRefresh { get; set; }
    }
}

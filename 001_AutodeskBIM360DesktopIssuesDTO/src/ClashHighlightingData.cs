/*
 * Plain data object carrying a project id, a model set id and version, and a list of issue Guids.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class ClashHighlightingData
    {
        public string ProjectId { get; set; }
        public string ModelSetId { get; set; }
        public int ModelSetVersion { get; set; }
        public List<Guid> IssueIds { get; set; }
    }
}

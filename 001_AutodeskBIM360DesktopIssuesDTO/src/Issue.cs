/*
 * Plain data types describing a clash issue: ClashIssue groups the assigned clash ids, the clash
 * display names and the issue with its status, each as a separate reference that may be null.
 */
using System;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class AssignedClash
    {
        /// <summary>
        /// IssueId is a string while the clash ids are Guid; an unset Guid property is Guid.Empty
        /// rather than null.
        /// </summary>
        public string IssueId { get; set; }

        public Guid ClashTestId { get; set; }

        public Guid ClashResultId { get; set; }
    }

    public class Clash
    {
        public string ClashTestDisplayName { get; set; }
        public string ClashResultDisplayName { get; set; }
    }

    public class IssueStatus
    {
        public string Status { get; set; }
        public string Label { get; set; }
        public string Color { get; set; }
    }

    public class Issue
    {
        public IssueStatus Status { get; set; }
    }

    public class ClashIssue
    {
        public AssignedClash AssignedClash { get; set; }
        public Clash Clash { get; set; }
        public Issue Issue { get; set; }
    }
}

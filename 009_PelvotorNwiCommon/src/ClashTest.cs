/*
 * Plain data shapes for clash testing: a test summary with an optional completion time and a
 * model-set version, a group id, and group details. The details hold the documents involved and
 * the clashing object pairs.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ClashTestSummary
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable, so a summary can exist without a completion time.
        /// </summary>
        public DateTimeOffset? CompletedOn { get; set; }

        public Guid ModelSetId { get; set; }

        public int ModelSetVersion { get; set; }
    }

    [Serializable]
    public class ClashGroupSummary
    {
        public Guid Id { get; set; }
    }

    [Serializable]
    public class ClashDocument
    {
        public int Id { get; set; }

        public string Urn { get; set; }

        public string ViewableName { get; set; }
    }

    /// <summary>
    /// Each instance names two objects, one per side, each by an int document id and an
    /// SvfObjectId.
    /// </summary>
    [Serializable]
    public class ClashInstance
    {
        public int LeftDocumentId { get; set; }

        public int LeftSvfObjectId { get; set; }

        public int RightDocumentId { get; set; }

        public int RightSvfObjectId { get; set; }
    }

    [Serializable]
    public class ClashGroupDetails
    {
        public Guid Id { get; set; }

        public Guid IssueId { get; set; }

        public List<ClashDocument> Documents { get; set; }

        public List<ClashInstance> Instances { get; set; }
    }
}

/*
 * Plain data types for issue creation: CreateIssueData bundles push pin data, clash test and
 * result ids, a list of ClashDocument entries and a list of ClashInstance pairs, each pair
 * referring to documents by uint id.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class ClashDocument
    {
        public uint Id { get; set; }

        public string Urn { get; set; }

        public string ViewableName { get; set; }
    }

    public class ClashInstance
    {
        /// <summary>
        /// Left and right document ids are uint, the same type as ClashDocument.Id, but nothing
        /// here checks that they match an entry in ClashDocuments.
        /// </summary>
        public uint LeftDocumentId { get; set; }
        public uint LeftSvf2ObjectId { get; set; }
        public uint RightDocumentId { get; set; }
        public uint RightSvf2ObjectId { get; set; }
    }

    public class CreateIssueData
    {
        public PushPinData PushPinData { get; set; }
        /// <summary>
        /// ClashTestId and ClashResultId are strings here, whereas AssignedClash in Issue.cs holds
        /// them as Guid.
        /// </summary>
        public string ClashTestId { get; set; }
        public string ClashResultId { get; set; }
        public IList<ClashDocument> ClashDocuments { get; set; }
        public IList<ClashInstance> ClashInstances { get; set; }
    }
}

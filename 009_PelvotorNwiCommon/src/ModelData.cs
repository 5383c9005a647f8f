/*
 * Plain data shapes for a model: viewables, bubble data, and one model version's identifiers,
 * placement and status. It also has an equality comparer that matches model versions by
 * ModelIdentifier alone, ignoring the version number and every other field.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class AecModelData
    {
        public string Urn { get; set; }
        public string DisplayName { get; set; }
    }

    [Serializable]
    public class ViewableData
    {
        public string Guid { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string ResourceUrn { get; set; }
    }

    [Serializable]
    public class Bubble
    {
        public string BubbleUrn { get; set; }
        public int RevisionNumber { get; set; }
        public List<ViewableData> Viewables { get; set; }
        public AecModelData AecModelData { get; set; }
        public bool SupportsStableIds { get; set; }
    }

    [Serializable]
    public class ModelVersionData
    {
        public ModelIdentifier ModelIdentifier { get; set; }

        public int VersionNumber { get; set; }

        public string FolderUrn { get; set; }

        public string FileName { get; set; }

        public string DisplayName { get; set; }

        public string BubbleUrn { get; set; }

        public string ViewableId { get; set; }

        public string ViewableGuid { get; set; }

        public string VersionUrn { get; set; }

        public DateTimeOffset CreateTime { get; set; }

        public IEnumerable<double> Transform { get; set; }

        public IEnumerable<int> UpDirection { get; set; }

        /// <summary>
        /// Both DistanceUnit and Status are nullable, so a version may carry neither.
        /// </summary>
        public DistanceUnit? DistanceUnit { get; set; }

        public ModelVersionStatus? Status { get; set; }
    }

    /// <summary>
    /// Equals is true only when x and its ModelIdentifier are non-null and that identifier's Equals
    /// accepts y's identifier, so two items without identifiers compare unequal. GetHashCode
    /// returns 0 for a missing identifier and otherwise uses the identifier's own hash.
    /// </summary>
    public class CompareModelVersionsByModelId : IEqualityComparer<ModelVersionData>
    {
        public bool Equals(ModelVersionData x, ModelVersionData y)
        {
            return x?.ModelIdentifier != null && x.ModelIdentifier.Equals(y?.ModelIdentifier);
        }

        public int GetHashCode(ModelVersionData x)
        {
            return x?.ModelIdentifier?.GetHashCode() ?? 0;
        }
    }
}

// Stand-in for the aggregate service client: the request and response types this project reads.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Nucleus.Aggregate.Client.V1
{
    public class Aggregate
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("extensions")]
        public AggregateExtensions Extensions { get; set; }
    }

    public class NewAggregate
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isPrivate")]
        public bool IsPrivate { get; set; }

        [JsonProperty("extensions")]
        public AggregateExtensions Extensions { get; set; }
    }

    public class AggregateExtensions : List<AggregateExtension>
    {
    }

    /// <summary>Data of one extension type (e.g. "construction.modelCoordination:view-1.0.0") kept on an aggregate.</summary>
    public class AggregateExtension
    {
        [JsonProperty("typeId")]
        public string TypeId { get; set; }

        [JsonProperty("extension")]
        public AggregateExtensionTypeValue Extension { get; set; }
    }

    /// <summary>Free-form extension data: every JSON property lands in AdditionalProperties.</summary>
    public class AggregateExtensionTypeValue
    {
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public class AggregateVersion
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("include")]
        public List<LineageSetFilter> Include { get; set; }
    }

    public class NewAggregateVersion
    {
        [JsonProperty("include")]
        public List<LineageSetFilter> Include { get; set; }
    }

    public class LineageSetFilter
    {
        [JsonProperty("viewParts")]
        public LineageViewPartSet ViewParts { get; set; }
    }

    public class LineageViewPartSet : List<LineageViewPart>
    {
    }

    /// <summary>A lineage and the names of its viewables taken into the aggregate.</summary>
    public class LineageViewPart
    {
        [JsonProperty("urn")]
        public string Urn { get; set; }

        [JsonProperty("viewParts")]
        public List<string> ViewParts { get; set; }
    }

    public class ResourceError
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }
    }
}

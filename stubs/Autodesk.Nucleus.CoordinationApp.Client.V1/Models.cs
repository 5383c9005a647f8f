// Stand-in for the coordination app service client: the request and response types this project reads.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Nucleus.CoordinationApp.Client.V1
{
    /// <summary>Named sets of file types for tip listings; "all files" is asked for with no set.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TipFileTypeSet
    {
        DEFAULT
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum TipFileStatus
    {
        PROCESSING,
        DONE,
        FAILED
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum DistanceUnit
    {
        NANOMETER,
        MICROMETER,
        MILLIMETER,
        CENTIMETER,
        METER,
        KILOMETER,
        FOOT,
        INCH
    }

    public class ModelSetTipModelFilesResponse
    {
        [JsonProperty("results")]
        public List<TipSeedFile> Results { get; set; }

        [JsonProperty("pagination")]
        public TipModelFilesPagination Pagination { get; set; }
    }

    public class TipModelFilesPagination
    {
        /// <summary>Absolute address of the next page; null on the last page.</summary>
        [JsonProperty("nextUrl")]
        public Uri NextUrl { get; set; }
    }

    /// <summary>One file version of a model set's folders, with its viewables once processed.</summary>
    public class TipSeedFile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>File type, the extension without its dot (e.g. "rvt").</summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("lineageUrn")]
        public string LineageUrn { get; set; }

        [JsonProperty("versionUrn")]
        public string VersionUrn { get; set; }

        [JsonProperty("bubbleUrn")]
        public string BubbleUrn { get; set; }

        [JsonProperty("folderUrn")]
        public string FolderUrn { get; set; }

        [JsonProperty("createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("status")]
        public TipFileStatus Status { get; set; }

        [JsonProperty("viewables")]
        public List<TipFileViewable> Viewables { get; set; }

        [JsonProperty("alignment")]
        public TipFileAlignment Alignment { get; set; }
    }

    public class TipFileViewable
    {
        [JsonProperty("viewableName")]
        public string ViewableName { get; set; }

        [JsonProperty("viewableId")]
        public string ViewableId { get; set; }

        [JsonProperty("viewableGuid")]
        public string ViewableGuid { get; set; }
    }

    public class TipFileAlignment
    {
        /// <summary>4x4 matrix, 16 values.</summary>
        [JsonProperty("transform")]
        public List<double> Transform { get; set; }

        [JsonProperty("upAxis")]
        public List<double> UpAxis { get; set; }

        [JsonProperty("distanceUnit")]
        public DistanceUnit? DistanceUnit { get; set; }
    }

    public class LatestProcessedVersionsRequest
    {
        [JsonProperty("lineageUrns")]
        public List<string> LineageUrns { get; set; }
    }

    public class LatestProcessedVersionsResponse
    {
        /// <summary>Keyed by lineage urn; lineages with no processed version are left out.</summary>
        [JsonProperty("results")]
        public Dictionary<string, TipSeedFile> Results { get; set; }
    }

    public class NwfVersion
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("downloadUrl")]
        public Uri DownloadUrl { get; set; }

        [JsonProperty("createdOn")]
        public DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("fileFormatVersion")]
        public int? FileFormatVersion { get; set; }
    }

    public class ProvisionedNwfStorage
    {
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("uploadKey")]
        public string UploadKey { get; set; }

        /// <summary>Where the file's bytes are PUT, without authorization.</summary>
        [JsonProperty("uploadUrl")]
        public Uri UploadUrl { get; set; }
    }

    public class CreateNwfVersion
    {
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("uploadKey")]
        public string UploadKey { get; set; }

        /// <summary>The version expected to be created (the latest plus one).</summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("fileFormatVersion")]
        public int? FileFormatVersion { get; set; }
    }
}

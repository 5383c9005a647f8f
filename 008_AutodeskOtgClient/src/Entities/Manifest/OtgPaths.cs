/*
 * Holds the path roots and sharding count read from a manifest's paths object;
 * System.Text.Json maps each snake_case JSON key onto the matching property.
 */
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest
{
    public sealed class OtgPaths
    {
        [JsonPropertyName("version_root")]
        public string VersionRoot { get; set; }

        [JsonPropertyName("shared_root")]
        public string SharedRoot { get; set; }

        [JsonPropertyName("global_root")]
        public string GlobalRoot { get; set; }

        [JsonPropertyName("global_sharding")]
        public int GlobalSharding { get; set; }

        [JsonPropertyName("pharos_type")]
        public string PharosType { get; set; }
    }
}

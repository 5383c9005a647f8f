/*
 * Describes a manifest's pdb_manifest object, with its version and shared relative
 * paths, its assets and publisher details, all bound from snake_case JSON keys by
 * System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest
{
    public sealed class OtgPropertyDataManifest
    {
        [JsonPropertyName("pdb_version_rel_path")]
        public string VersionRelativePath { get; set; }

        [JsonPropertyName("pdb_shared_rel_path")]
        public string SharedRelativePath { get; set; }

        [JsonPropertyName("assets")]
        public OtgAsset[] Assets { get; set; }

        [JsonPropertyName("unknown_ifc_publisher")]
        public bool UnknownIfcPublisher { get; set; }

        [JsonPropertyName("publisher_info")]
        public OtgPublisherInfo OtgPublisherInfo { get; set; }
    }
}

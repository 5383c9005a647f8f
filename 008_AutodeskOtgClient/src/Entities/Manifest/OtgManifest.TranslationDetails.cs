using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Converters;

namespace Autodesk.Otg.Client.Entities.Manifest
{
    /// <summary>
    /// Class corresponding to an OTG Manifest File
    /// </summary>
    public sealed partial class OtgManifest
    {
        /// <summary>
        /// A message that may indicates errors on failed conversion
        /// </summary>
        [JsonPropertyName("message")]
        public string Message { get; set; }

        /// <summary>
        /// Path information related to this file
        /// </summary>
        [JsonPropertyName("path_info")]
        public OtgPaths PathInfo { get; set; }

        /// <summary>
        /// Arbitrary tag/value pair dictionaries associated with this output
        /// </summary>
        [JsonPropertyName("extended_data")]
        public Dictionary<string, string> ExtendedData { get; set; }

        /// <summary>
        /// Array of PDB files and their associated metadata
        /// </summary>
        [JsonPropertyName("asset_data")]
        public OtgPropertyDataManifest[] InputData { get; set; }

        /// <summary>
        /// Object containing key-value pairs defining unit conversion factors
        /// </summary>
        [JsonPropertyName("source_to_meter_converts")]
        public Dictionary<string, double> SourceToMeterConversions { get; set; }

        /// <summary>
        /// A message prefixed to status messages updated during this operation.
        /// </summary>
        [JsonPropertyName("status_update_processing_step")]
        public string StatusUpdateProcessingStep { get; set; }

        /// <summary>
        /// The end time of the translation.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string TranslationEndTime { get; set; }
    }
}

/*
 * Maps each translation section to its JSON key. Explicit names are needed because keys such as
 * "2dviewing" and "__defaults__" are not valid C# identifiers. The sections are raw JObjects
 * passed through unchanged; only Defaults is typed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Partially defines the parameters of a RegisterDesignBody's RegisterType. Used to differentiate different types of translations.
    /// </summary>
    public class RegisterType
    {
        /// <summary>
        /// No NullValueHandling is set, so unset sections serialize as null unless the serializer
        /// settings say otherwise.
        /// </summary>
        [JsonProperty("__defaults__")]
        public Defaults Defaults { get; set; }

        [JsonProperty("2dviewing")]
        public JObject Viewing2D { get; set; }

        [JsonProperty("3dviewing")]
        public JObject Viewing3D { get; set; }

        [JsonProperty("xref")]
        public JObject Xref { get; set; }

        [JsonProperty("thumbnail")]
        public JObject Thumbnail { get; set; }

        [JsonProperty("metadata")]
        public JObject Metadata { get; set; }

        [JsonProperty("export")]
        public JObject Export { get; set; }
    }
}

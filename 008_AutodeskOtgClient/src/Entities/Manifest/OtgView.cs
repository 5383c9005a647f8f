using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest
{
    /// <summary>
    /// Class corresponding to a derivative file
    /// </summary>
    public sealed class OtgView
    {
        /// <summary>
        /// Derivative role
        /// </summary>
        [JsonPropertyName("role")]
        public string Role { get; set; }

        /// <summary>
        /// Mime type of the derivative file
        /// </summary>
        [JsonPropertyName("mime")]
        public string Mime { get; set; }

        /// <summary>
        /// Location of the derivative file
        /// </summary>
        [JsonPropertyName("urn")]
        public string Urn { get; set; }
    }
}

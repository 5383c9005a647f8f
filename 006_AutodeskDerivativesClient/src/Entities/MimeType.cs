/*
 * Wrapper for the one-field JSON reply that carries a MIME type string.
 */
using Newtonsoft.Json;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Represents a MimeType object. Used internally to deserialize the Json response from a <see cref="IDerivativesClient.GetMimeType"/>.
    /// </summary>
    public class MimeType
    {
        /// <summary>
        /// Binds the JSON key "mimeType" to Type.
        /// </summary>
        [JsonProperty("mimeType")]
        public string Type { get; set; }
    }
}

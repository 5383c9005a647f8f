/*
 * Scope status reply carrying the job scope, the status text and the design URN.
 */
using Autodesk.Derivatives.Client.JsonConverters;
using Autodesk.Http;
using Newtonsoft.Json;

namespace Autodesk.Derivatives.Client.Entities
{
    public class ScopeStatusResponse : RestResponse
    {
        /// <summary>
        /// id of job (e.g. register key) for this particular request
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Status of the job (complete, inprogress, failed, timeout, pending)
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Arrives encoded and is decoded by EncodedUrnConverter, so this property holds the
        /// decoded URN.
        /// </summary>
        [JsonProperty("urn")]
        [JsonConverter(typeof(EncodedUrnConverter))]
        public string Urn { get; set; }

    }
}

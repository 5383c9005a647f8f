/*
 * One shallow-copy entry. Every key is omitted when null, so an entry with only Urn set serializes
 * as {"urn": "..."}.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities
{
    public class ShallowCopy
    {
        [JsonProperty("urn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Urn { get; set; }

        /// <summary>
        /// Nullable, so false is sent only when set explicitly, and null leaves the key out.
        /// </summary>
        [JsonProperty("noACMSetting", NullValueHandling = NullValueHandling.Ignore)]
        public bool? NoACMSetting { get; set; }

        [JsonProperty("relatedResource", NullValueHandling = NullValueHandling.Ignore)]
        public string RelatedResource { get; set; }

        [JsonProperty("resources", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> Resources { get; set; }

        [JsonProperty("registerKey", NullValueHandling = NullValueHandling.Ignore)]
        public string RegisterKey { get; set; }
    }
}

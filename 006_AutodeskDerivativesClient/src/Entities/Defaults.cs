/*
 * Holds the "__defaults__" section of a RegisterType. Unlike in RegisterDesignBody, no member
 * ignores nulls, so with default serializer settings every unset property is still written as
 * null. CacheControl and Expiration go through converters, while DirectParams and Context are raw
 * JObjects passed through as given.
 */
using Autodesk.Derivatives.Client.JsonConverters;
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Parameters that are defaulted in the <see cref="RegisterType"/> parameters during registration.
    /// </summary>
    public class Defaults
    {
        /// <summary>
        /// Written and read as a header string such as "max-age=60"; invalid text on read makes the
        /// converter throw InvalidOperationException.
        /// </summary>
        [JsonProperty("cacheControl")]
        [JsonConverter(typeof(CacheControlHeaderValueJsonConverter))]
        public CacheControlHeaderValue CacheControl { get; set; }

        /// <summary>
        /// Access control namespace tag defined in the OSS service and generically used in Forge to indentify
        /// a request as originating from a particular service.
        /// </summary>
        [JsonProperty("acmNamespace")]
        public string AcmNamespace { get; set; }

        /// <summary>
        /// Access control policy id, these id's map to individuals and groups having permissions to
        /// some resource such as a sharedscope (such as a viewing derivative) or a design (such as an 3dmax scene file).
        /// </summary>
        [JsonProperty("acmPolicyId")]
        public IEnumerable<string> AcmPolicyIds { get; set; }

        /// <summary>
        /// The AWS or OSS bucket that contains the resource that this service will request the register
        /// and translate the design for.
        /// </summary>
        [JsonProperty("bucket")]
        public string Bucket { get; set; }

        [JsonProperty("prefix")]
        public string Prefix { get; set; }

        [JsonProperty("manifest")]
        public string Manifest { get; set; }

        /// <summary>
        /// Enumerable validators governing how the manifest should be cached in the backing store,
        /// (for example some igses have larger geometries or are accessed less often than more IGES files
        /// and may need their expiration managed differently to account for that differential)
        /// </summary>
        [JsonProperty("expiration")]
        [JsonConverter(typeof(JsonEnumStringConverter))]
        public RetentionPolicy? Expiration { get; set; }

        /// <summary>
        /// Has the same key name as RegisterDesignBody.RegisterKey but is set separately; nothing
        /// here copies one into the other.
        /// </summary>
        [JsonProperty("registerKey")]
        public string RegisterKey { get; set; }

        /// <summary>
        /// Takes any JSON object, and its contents are not inspected here.
        /// </summary>
        [JsonProperty("directParams")]
        public JObject DirectParams { get; set; }

        /// <summary>
        /// Contextual information
        /// </summary>
        [JsonProperty("context")]
        public JObject Context { get; set; }

        [JsonProperty("sharedScopeId")]
        public string SharedScopeId { get; set; }

        /// <summary>
        /// Newtonsoft writes a Guid as its 36-character hyphenated string, and a null Guid? as
        /// null.
        /// </summary>
        [JsonProperty("projectId")]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Uses the same form as ProjectId.
        /// </summary>
        [JsonProperty("hubId")]
        public Guid? HubId { get; set; }
    }
}

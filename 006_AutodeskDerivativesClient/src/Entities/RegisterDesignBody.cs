/*
 * Defines the JSON body of a design registration. Every serialized member is optional and carries
 * NullValueHandling.Ignore, so only values the caller sets reach the JSON. A body with only Design
 * set serializes as {"design": "..."}, and Zipped is written as false only when explicitly set to
 * false. From goes through FromBodyListValueConverter, which can collapse a single source into a
 * plain URN string. Priority goes through JsonEnumStringConverter, and RegisterType nests the
 * per-output sections and their defaults. Region is never part of the JSON and exists only on the
 * object.
 */
using Autodesk.Derivatives.Client.Entities.DesignDescription;
using Autodesk.Derivatives.Client.JsonConverters;
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Object used to hold the Json properties that are directly placed into the RegisterDesign request body. This implements
    /// the remote services API on the Register and Unregister of designs.
    /// </summary>
    public class
    RegisterDesignBody
    {
        /// <summary>
        /// A JSON array of one or more design urns. The format of each design urn is described below:
        ///
        ///{scheme}:{schemeDependentPart}
        ///
        ///Currently supported URN schemes are :
        ///
        ///fs.file: file system URN, e.g. fs.file:/c%3A/sampledata/vase.iam
        ///dm.lineage: Data Management URN, e.g. 
        ///    dm.lineage:Y17zLkB_SeKQrFGCV6SvqA?
        ///    version=1&storage=urn%3aadsk.objects%3aos.object%3ascache%2fvase-1-2-1.iam
        ///    Note that '?' needs to be encoded as '%3F'
        ///shallow:{encoded_orig_urn}
        ///    Notes
        ///    • shallow: if present indicates shallow registration by relating new URN to the original URN that
        ///has been registered previously.
        ///    • Original URN must have the same file type as the new one
        ///    • encoded_orig_urn parameter is the same as in the SharedScope API to identify the SharedScope. (so the string
        ///can be copied and pasted for shallow registration)
        /// </summary>
        [JsonProperty("design", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Design { get; set; }

        /// <summary>
        /// Written as a nested object under "designDescription" using DesignDescriptionRoot's own
        /// contract, and left out when null. Because Required.Default applies, JSON without this
        /// key still deserializes and leaves the property null. Nothing here ties it to Design:
        /// either, both or neither may be set, and this class sends whatever is present without
        /// checking the combination.
        /// </summary>
        [JsonProperty("designDescription", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DesignDescriptionRoot DesignDescription { get; set; }

        /// <summary>
        /// The Region under which the derivative service instance is executing.
        /// </summary>
        /// <remarks>
        /// This property is not present in the REST JSON response body it is manually set
        /// and should not be deserialized into a RegisterRequestBody object 
        /// at this time.
        /// </remarks>
        [JsonIgnore]
        public RegisterRegion Region { get; set; }

        /// <summary>
        /// Path to related source files in form of array of source file paths.
        /// (Most useful for Revit/Drawings) If unspecified, attempts to auto-detect 
        /// 
        /// dependency based on traversing in the same folder as the URN.
        /// </summary>
        [JsonConverter(typeof(FromBodyListValueConverter))]
        [JsonProperty("from", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<FromBody> From { get; set; }

        /// <summary>
        /// Source identifier used mostly for tenant-specific processing.
        /// </summary>
        [JsonProperty("source", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }

        /// <summary>
        /// Owner identifier used for store cache customization.
        /// (generates AcmNamespace if "AcmNamespace" is missing in register options)
        /// </summary>
        [JsonProperty("owner", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Owner { get; set; }

        /// <summary>
        /// Specify Store Object file name (useful for cloud files that don't have file name in URN like I360)
        ///</summary>
        [JsonProperty("filename", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Filename { get; set; }

        /// <summary>
        /// Specify whether the source is a zip file.
        /// </summary>
        [JsonProperty("zipped", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Zipped { get; set; }

        /// <summary>
        /// Root file path in zip package. If source is zip s3 object and rootFile is 0PCT, Ignore source property.
        /// </summary>
        [JsonProperty("rootFile", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string RootFile { get; set; }

        /// <summary>
        /// Priority channel name. If undefined, the request will go to the "default" priority channel.
        /// </summary>
        [JsonProperty("channel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Channel { get; set; }

        /// <summary>
        /// Register job priority (default: medium)
        /// </summary>
        [JsonConverter(typeof(JsonEnumStringConverter))]
        [JsonProperty("priority", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public RegisterPriority? Priority { get; set; }

        /// <summary>
        /// Register key used used to identify job. Used as part of the registration job mdJobId, needed if 
        /// replacing job mdJobs. Required for operations where duplicates jobs are not allowed or automatically 
        /// replaced.
        /// </summary>
        [JsonProperty("registerKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string RegisterKey { get; set; }

        /// <summary>
        /// Custom category suffix to control where job runs. Optional parameter that can be used to specify 
        /// "job_category_suffix" in master derivative engine jobs in order to direct it to correct forge 
        /// processing queue. It can be utilized to isolate and prioritize workloads.
        /// </summary>
        [JsonProperty("cseCategorySuffix", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string CseCategorySuffix { get; set; }

        /// <summary>
        /// The target output formats (viewing, xref, thumbnail ...etc.)
        /// Dictionary "defaults" (optional) that are applicable to all derivatives.
        /// </summary>
        [JsonProperty("registerType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public RegisterType RegisterType { get; set; }

    }
}

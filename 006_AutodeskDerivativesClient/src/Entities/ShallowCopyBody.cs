/*
 * JSON body for a shallow-copy call: a list of copy entries and an optional category suffix shared
 * by all of them. Both keys are omitted when null, and this class sends the suffix as given, with
 * no length or character check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Shared attributes are not merged here; each ShallowCopy entry is serialized on its own.
    /// </summary>
    public class ShallowCopyBody
    {
        /// <summary>
        /// An array of shallow copy request objects. The attributes can be shared across the request objects.
        /// </summary>
        [JsonProperty("shallowCopies", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<ShallowCopy> ShallowCopies { get; set; }

        /// <summary>
        /// The shallow copied resource is placed into a CSE category suffix that is shared across all copies. The CSE job category is "modelderivative.derivative-jobs.<suffix>".
        /// The suffix must be 23 characters or less due to the existing CSE job category name length limit of 50 characters. The copy request is assigned to the modelderivative.derivative—jobs-NA category if this property is not specified.
        /// Allowed characters for the job category are: A-Z, a-z, 0-9, '-', 'space'
        /// </summary>
        [JsonProperty("cseCategorySuffix", NullValueHandling = NullValueHandling.Ignore)]
        public string CseCategorySuffix { get; set; }
    }
}

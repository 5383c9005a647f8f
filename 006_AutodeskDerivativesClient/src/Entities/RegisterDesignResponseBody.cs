/*
 * Holds the fields read from a register-design response: the job scope, register type names,
 * processed register keys and a result string, on top of RestResponse.
 */
using System.Collections.Generic;
using Autodesk.Http;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Partially deserializes the Json response from sending (and queuing) a Register design request
    /// </summary>
    public class RegisterDesignResponseBody : RestResponse
    {
        public string Scope { get; set; }

        /// <summary>
        /// A list of names here, unlike the RegisterType object sent in the request.
        /// </summary>
        public IList<string> RegisterType { get; set; }

        /// <summary>
        /// an array that contains a list of register key arrays processed as part of this job. 
        /// each register key array element can contain keys for multiple derivatives.
        /// </summary>
        public IList<IList<string>> RegisterKeys { get; set; }

        public string Result { get; set; }
    }

}

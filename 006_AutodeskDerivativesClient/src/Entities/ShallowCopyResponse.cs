/*
 * Reply to a shallow copy: the resulting URNs and a result string.
 */
using Autodesk.Http;
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities
{
    public class ShallowCopyResponse : RestResponse
    {
        public IEnumerable<string> Urns { get; set; }

        public string Result { get; set; }
    }
}

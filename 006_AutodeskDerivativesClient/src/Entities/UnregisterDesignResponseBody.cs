/*
 * Keeps only the Result string from an unregister response body.
 */
using Autodesk.Http;

namespace Autodesk.Derivatives.Client.Entities
{
    public class UnregisterDesignResponseBody : RestResponse
    {
        public string Result { get; set; }
    }
}

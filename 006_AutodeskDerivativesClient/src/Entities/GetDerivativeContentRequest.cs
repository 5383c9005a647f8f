/*
 * Names the derivative URN, the session and the requested Accept-Encoding value for a content
 * download.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetDerivativeContentRequest
    {
        public string Urn { get; set; }

        public AcmSession AcmSession { get; set; }
        public string AcceptEncoding { get; set; }
    }
}

/*
 * Names a viewing derivative by design URN and derivative URN, with a session and a Package flag
 * that starts false.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetViewingDerivativeRequest
    {
        public string Urn { get; set; }

        public string DerivativeUrn { get; set; }

        public bool Package { get; set; } = false;

        public AcmSession AcmSession { get; set; }
    }
}

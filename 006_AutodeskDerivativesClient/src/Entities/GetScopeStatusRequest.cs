/*
 * Asks for a job's status by design URN and scope, with a session.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetScopeStatusRequest
    {
        public string Urn { get; set; }

        public string Scope { get; set; }

        public AcmSession AcmSession { get; set; }
    }
}

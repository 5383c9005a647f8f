/*
 * Wraps a shallow-copy body with an AcmSession and a SyncMode flag that defaults to false.
 */
using Autodesk.Http;
using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client.Entities
{
    public class ShallowCopyRequest : RestRequest
    {
        public ShallowCopyBody Body { get; set; }

        public AcmSession AcmSession { get; set; }

        public bool SyncMode { get; set; }
    }
}

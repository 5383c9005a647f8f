/*
 * Manifest-status request: a URN, an optional Guid filter left null when unused, and a session.
 */
using Autodesk.Http.DevPortal;
using System;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetManifestStatusRequest
    {
        public Guid? Filter { get; set; }

        public string Urn { get; set; }

        public AcmSession AcmSession { get; set; }
    }
}

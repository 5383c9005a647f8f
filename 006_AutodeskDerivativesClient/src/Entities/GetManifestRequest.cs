/*
 * Manifest request: a URN, an optional Guid filter, a session, and a nullable flag that asks for
 * the augmented manifest.
 */
using Autodesk.Http.DevPortal;
using System;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetManifestRequest
    {
        public Guid? Filter { get; set; }

        public string Urn { get; set; }

        public AcmSession AcmSession { get; set; }

        public bool? GetAugmentedManifest { get; set; }
    }
}

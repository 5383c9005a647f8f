/*
 * Builds an OtgManifest from a derivative-service manifest JSON document. It scans the root
 * "children" array, then stamps the result with the root start time and the input file type found
 * among the children. ToOtgManifest does the actual deserialization with default serializer
 * options. IsMasterView tests a view's URN against a fixed identifier.
 */
using System;
using System.Globalization;
using System.Text.Json;
using Autodesk.Otg.Client.Entities.Manifest;

namespace Autodesk.Otg.Client
{
    public static class OtgExtensions
    {
        private const string MasterViewId = "08f99ae5-b8be-4f8d-881b-128675723c10";
        public const string OtgManifestKey = "otg_manifest";
        private const string ChildrenKey = "children";
        private const string StartedAtKey = "startedAt";
        private const string InputFileType = "inputFileType";

        public static OtgManifest GetOtgManifest(this JsonDocument dsManifest)
        {
            if (dsManifest == null)
            {
                throw new ArgumentNullException(nameof(dsManifest));
            }

            OtgManifest otgManifest = null;
            string inputFileType = null;
            var rootElement = dsManifest.RootElement;

            // A missing or non-array children property skips the scan, so the method returns null.
            if (rootElement.TryGetProperty(ChildrenKey, out var children)
                && children.ValueKind == JsonValueKind.Array)
            {
                foreach (var child in children.EnumerateArray())
                {
                    // The first child carrying an otg_manifest wins and later ones are ignored;
                    // the input file type may come from a different child than the manifest.
                    if (otgManifest == null && child.TryGetProperty(OtgManifestKey, out var manifest))
                    {
                        otgManifest = manifest.ToOtgManifest();
                    }

                    // GetString returns null for a JSON null, which leaves the slot open for a
                    // later child to fill.
                    if (inputFileType == null && child.TryGetProperty(InputFileType, out var type))
                    {
                        inputFileType = type.GetString();
                    }
                }
            }

            if (otgManifest == null)
            {
                return null;
            }

            // The start time is read only once a manifest was found; a missing startedAt leaves
            // StartedAt as deserialized.
            if (rootElement.TryGetProperty(StartedAtKey, out var startedAt))
            {
                // Expects text like "Sat Jan 28 10:00:00 UTC 2023" and throws FormatException
                // otherwise. There is no offset specifier, so the local offset is assumed; the
                // English names are read with the invariant culture.
                otgManifest.StartedAt = DateTimeOffset.ParseExact(startedAt.GetString(), "ddd MMM dd HH:mm:ss UTC yyyy", CultureInfo.InvariantCulture);
            }
            otgManifest.InputFileType = inputFileType;
            return otgManifest;
        }

        public static OtgManifest ToOtgManifest(this JsonElement element)
        {
            return JsonSerializer.Deserialize<OtgManifest>(element);
        }

        public static bool IsMasterView(this OtgView view)
        {
            // Substring match on the URN; a null view or null URN yields false rather than
            // throwing.
            return view?.Urn?.Contains(MasterViewId) == true;
        }
    }
}

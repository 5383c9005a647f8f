/*
 * Helpers over a deserialized OtgManifest that fetch a view by id as an OtgView and decide whether
 * the manifest supports SVF2, either by start time or by its pharos path type. TryGetView wraps
 * GetView and turns a KeyNotFoundException from the view lookup into a false result.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Autodesk.Otg.Client.Entities.Manifest;

namespace Autodesk.Otg.Client
{
    public static class OtgManifestExtensions
    {
        private static readonly DateTime SVF2_SUPPORT_STARTED = new DateTime(2023, 1, 28);
        
        private const string Cacheable = "cacheable";

        public static OtgView GetView(this OtgManifest manifest, string viewId)
        {
            if (manifest == null)
            {
                return null;
            }

            // The view entry is deserialized with default options on every call; nothing is
            // cached.
            var view = manifest.Views[viewId];
            return JsonSerializer.Deserialize<OtgView>(view);
        }

        [Obsolete("Use IsSvf2Supported()")]
        public static bool IsLegacyOtgManifest(this OtgManifest otgManifest)
        {
            return otgManifest?.Paths?.PharosType?.Equals(Cacheable) == true;
        }

        public static bool IsSvf2Supported(this OtgManifest otgManifest)
        {
            if (otgManifest == null)
            {
                return false;
            }

            // DateTime drops the offset, so the comparison uses clock time. When StartedAt is
            // null, the lifted comparison is false and the check falls through to the path type.
            var startedAt = otgManifest.StartedAt?.DateTime;
            if (startedAt > SVF2_SUPPORT_STARTED)
            {
                return true;
            }

            // Ordinal, case-sensitive match, so "Cacheable" would not count.
            return otgManifest.Paths?.PharosType?.Equals(Cacheable) == true;
        }

        /// <summary>
        /// Same as <see cref="GetView"/> but doesn't throw an exception on null manifest or absent view.
        /// </summary>
        public static bool TryGetView(this OtgManifest manifest, string viewId, out OtgView view)
        {
            try
            {
                view = manifest.GetView(viewId);
                return true;
            }
            catch (KeyNotFoundException)
            {
                view = null;
                return false;
            }
        }
    }
}

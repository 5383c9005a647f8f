using System;
using System.Collections.Generic;
using System.Linq;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Helper methods for resolving urls and matching model versions.
    /// </summary>
    public static class SvfFileProtocolPluginHelper
    {

        /// <summary>
        /// Attempts to resolve a url by combining the given base and relative urls.
        /// </summary>
        /// <param name="baseUrl">The base url to resolve against.</param>
        /// <param name="relativeUrl">The relative url to be resolved.</param>
        /// <param name="resolvedUrl">The resolved url upon success or String.Empty upon failure.</param>
        /// <returns>True if successful.</returns>
        public static bool TryResolveUrl(string baseUrl, string relativeUrl, out string resolvedUrl)
        {
            // Only null and malformed-URI failures are caught; other exceptions still propagate.
            try
            {
                var baseUri = new Uri(baseUrl);
                var resolvedUri = new Uri(baseUri, relativeUrl);

                resolvedUrl = resolvedUri.ToString();
                return true;
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is UriFormatException)
            {
                resolvedUrl = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the fileName is of an expected format, currently either .nwc or .nwd.
        /// </summary>
        /// <param name="fileName">The file name to test.</param>
        /// <returns>True if the filename is of an expected format.</returns>
        public static bool HasAppropriateFileName(string fileName)
        {
            // The comparison ignores case, so "A.NWD" passes; a null fileName throws.
            return fileName.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith(".nwd", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds the matching model identifier.
        /// </summary>
        /// <param name="modelIds">The list of model identifiers.</param>
        /// <param name="modelVersion">The model version data in question.</param>
        /// <returns>The matching model identifier.</returns>
        private static ModelIdentifier FindModelId(List<ModelIdentifier> modelIds, ModelVersionData modelVersion)
        {
            // Match on both properties.
            var match = modelIds.FirstOrDefault(
                id => id.LineageUrn == modelVersion.ModelIdentifier.LineageUrn
                && (id.ViewableName == null || id.ViewableName == modelVersion.ModelIdentifier.ViewableName));

            if (match == null)
            {
                // Fall back to matching on the lineage urn only.
                match = modelIds.FirstOrDefault(id => id.LineageUrn == modelVersion.ModelIdentifier.LineageUrn && HasAppropriateFileName(modelVersion.FileName));
            }

            return match;
        }

        /// <summary>
        /// Finds the matching model version data.
        /// </summary>
        /// <param name="modelVersions">The list of models.</param>
        /// <param name="lineageUrn">The lineage urn to look for.</param>
        /// <param name="viewableName">The viewable name to look for.</param>
        /// <returns>The matching model version data.</returns>
        public static ModelVersionData FindModelVersion(List<ModelVersionData> modelVersions, string lineageUrn, string viewableName)
        {
            // Match on both properties.
            var match = modelVersions.FirstOrDefault(
                m => lineageUrn == m.ModelIdentifier.LineageUrn
                && (m.ModelIdentifier.ViewableName == null || viewableName == m.ModelIdentifier.ViewableName));

            if (match == null)
            {
                // Fall back to matching on the lineage urn only.
                match = modelVersions.FirstOrDefault(m => lineageUrn == m.ModelIdentifier.LineageUrn && HasAppropriateFileName(m.FileName));
            }

            return match;
        }

        /// <summary>
        /// Returns a value indicating whether the given view contains the model version data.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="model">The model version data.</param>
        /// <returns>True if the model version data matches one of the models in the view based on lineage urn.</returns>
        private static bool ViewContainsModel(List<ModelIdentifier> view, ModelVersionData model)
        {
            return FindModelId(view, model) != null;
        }

        /// <summary>
        /// Filters the model versions to those present in the view.
        /// </summary>
        /// <param name="models">A list of model versions.</param>
        /// <param name="view">A view.</param>
        /// <returns>The filtered list of model versions.</returns>
        public static List<ModelVersionData> FilterModelsToView(List<ModelVersionData> models, List<ModelIdentifier> view)
        {
            // Order is kept. Each model is a linear scan of the view, so the cost is models ×
            // view.
            return models.Where(model => ViewContainsModel(view, model)).ToList();
        }
    }
}

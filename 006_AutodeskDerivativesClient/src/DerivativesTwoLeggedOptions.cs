/*
 * Adds an OAuth2 pipeline-options object, non-null by default, to the shared settings.
 */
using Autodesk.Http;

namespace Autodesk.Derivatives.Client
{
    public class
    DerivativesTwoLeggedOptions : DerivativesSharedOptions
    {
        public PipelineOptions OAuth2Options { get; set; } = new PipelineOptions();
    }
}

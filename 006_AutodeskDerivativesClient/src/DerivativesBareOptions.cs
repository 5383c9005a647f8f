using Autodesk.Http;
using Autodesk.Http.Pipeline;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Options for 'Bare' client ...
    /// </summary>
    public class DerivativesBareOptions
    {
        /// <summary>
        /// Get/set our restClient options ...
        /// </summary>
        public RestClientOptions RestClientOptions
        {
            // Starts with a default instance, so configuring code can set its members without
            // creating it first.
            get;
            set;
        } = new RestClientOptions();

        /// <summary>
        /// Get/set our pipeline-building delegate ...
        /// </summary>
        public IRestClientPipelineBuilder Builder
        {
            // Starts with a default builder, so only a custom pipeline needs to replace it.
            get;
            set;
        } = new RestClientPipelineBuilder();
    }
}

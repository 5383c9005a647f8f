namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    /// <summary>
    /// Apigee Design Service API URIs
    /// </summary>
    public class ApigeeDsApi
    {
        /// <summary>
        /// Apigee DS API Base URI
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// Apigee DS API Register URI
        /// </summary>
        public string Registration { get; set; }

        /// <summary>
        /// Apigee DS API Manifest URI
        /// </summary>
        public string Manifest { get; set; }

        /// <summary>
        /// Apigee DS API Thumbnail URI
        /// </summary>
        public string Thumbnail { get; set; }

        /// <summary>
        /// Apigee DS API Derivatives URI
        /// </summary>
        public string Derivative { get; set; }
    }
}

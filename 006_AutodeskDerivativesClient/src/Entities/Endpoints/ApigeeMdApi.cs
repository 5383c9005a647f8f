namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    /// <summary>
    /// Apigee Metadata API URIs
    /// </summary>
    public class ApigeeMdApi
    {
        /// <summary>
        /// Apigee DS Metadata API base URI
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// Apigee DS Metadata API Job URI
        /// </summary>
        public string Job { get; set; }

        /// <summary>
        /// Apigee DS Metadata API Manifest URI
        /// </summary>
        public string Manifest { get; set; }

        /// <summary>
        /// Apigee DS Metadata API Thumbnail URI
        /// </summary>
        public string Thumbnail { get; set; }

        /// <summary>
        /// Apigee DS Metadata API Property URI
        /// </summary>
        public string Property { get; set; }
    }
}

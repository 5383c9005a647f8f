namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    /// <summary>
    /// Cloudfront Design Service API URIs
    /// </summary>
    public class DsApi
    {
        /// <summary>
        /// Cloudfront DS API Base URI
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// Cloudfront DS API Manifest URI
        /// </summary>
        public string Manifest { get; set; }

        /// <summary>
        /// Cloudfront DS API Thumbnail URI
        /// </summary>
        public string Thumbnail { get; set; }

        /// <summary>
        /// Cloudfront DS API Derivatives URI
        /// </summary>
        public string Derivative { get; set; }
    }
}

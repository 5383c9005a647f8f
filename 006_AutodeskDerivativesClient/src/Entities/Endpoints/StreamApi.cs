namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    /// <summary>
    /// S3 Stream Service API URIs
    /// </summary>
    public class StreamApi
    {
        /// <summary>
        /// S3 Stream Service Base URI
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// S3 Stream Service Manifest URI
        /// </summary>
        public string Manifest { get; set; }

        /// <summary>
        /// S3 Stream Service File URI
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// S3 Stream Service CDN URI (may be changed by FDS)
        /// </summary>
        public string Cdn { get; set; }

        /// <summary>
        /// S3 Stream Service CDN URI (for util usage)
        /// </summary>
        public string CdnWS { get; set; }
    }
}

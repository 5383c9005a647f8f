namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Define some constants ...
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Get the Derivatives service name ...
        /// </summary>
        public static readonly string ServiceName = "Derivatives";

        /// <summary>
        /// Get the Derivatives client config section name ...
        /// </summary>
        public static readonly string ConfigName = "DerivativesClientConfig";

        /// <summary>
        /// Get RetryLinkName configuration key ...
        /// </summary>
        public static readonly string RetryLinkName =  "IDerivativesClient-RetryLink";
    }
}

using System;
using System.Net.Http;


namespace Pelvotor.Nwi.Common
{
    public static class Utils
    {
        /// <summary>
        /// Reads the text after the first "?version=" as an int. Any suffix after the digits makes
        /// it fail, and versionNumber is 0 on every false result. For example, "urn:x?version=7"
        /// gives 7.
        /// </summary>
        public static bool TryExtractVersionNumberFromUrn(string urn, out int versionNumber)
        {
            versionNumber = 0;
            if (string.IsNullOrEmpty(urn))
            {
                return false;
            }

            // The match is case-sensitive, and a version passed with '&' instead of '?' is not
            // found.
            int indexVersion = urn.IndexOf("?version=");
            if (-1 == indexVersion)
            {
                return false;
            }

            string strVersionNumber = urn.Substring(indexVersion + "?version=".Length);
            if (string.IsNullOrEmpty(strVersionNumber))
            {
                return false;
            }

            if (!int.TryParse(strVersionNumber, out versionNumber))
            {
                return false;
            }

            return true;
        }

        public static string GetApigeeHost(Host ssoHost)
        {
            return ApiHostSetting ?? (Host.Staging == ssoHost ? APIGEE_HOST_STAGING : APIGEE_HOST_PRODUCTION);
        }

        /// <summary>
        /// The setting NWI_API_HOST (e.g. http://127.0.0.1:5080): when set, every service address
        /// built goes to it, scheme included; null when unset.
        /// </summary>
        public static string ApiHostSetting => Environment.GetEnvironmentVariable("NWI_API_HOST");

        /// <summary>
        /// Static thread-safe HttpClient for use across the Pelvotor.Nwi.Common library.
        /// HttpClient is likely to be long lived on the client side.
        /// Reusing HttpClient is preferable to creating a client each time it's needed.
        /// </summary>
        public static readonly HttpClient HttpClient = new HttpClient(new HttpRetryMessageHandler(new HttpClientHandler()));
        public static readonly string HTTPS_ROOT = "https://";

        private static readonly string APIGEE_HOST_STAGING = HTTPS_ROOT + "developer-stg.api.autodesk.com";
        private static readonly string APIGEE_HOST_PRODUCTION = HTTPS_ROOT + "developer.api.autodesk.com";
    }
}

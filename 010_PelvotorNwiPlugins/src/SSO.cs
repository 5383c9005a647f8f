/*
 * Thin wrappers that return the out-parameter of the interop token and URL-signing calls, ignoring
 * those calls' return values.
 */
using Autodesk.Pelvotor.Api.Interop;

namespace Pelvotor.Nwi.Plugins
{
    internal static class SSO
    {
        public static string GetToken()
        {
            LcOwWebServices.GetToken(out var token);
            return token;
        }

        public static string SignUrl(string url)
        {
            LcOwWebServices.SignUrl(url, out var result);
            return result;
        }
    }
}

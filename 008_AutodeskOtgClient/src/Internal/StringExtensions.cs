/*
 * Path text helpers of OtgClient.
 */
using System;

namespace Autodesk.Otg.Client.Internal
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Appends the ACM session as the "acmsession" query parameter; a null or empty session
        /// leaves the path as it is.
        /// </summary>
        public static string WithAcmSession(this string path, string acmSession)
        {
            if (string.IsNullOrEmpty(acmSession))
            {
                return path;
            }

            return path + (path.Contains("?") ? "&" : "?") + "acmsession=" + acmSession.UrlEncode();
        }

        /// <summary>
        /// Escapes the whole text as one URL segment, '/' included.
        /// </summary>
        public static string UrlEncode(this string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Drops everything after the last '/', keeping the slash: "a/b/c.json" gives "a/b/".
        /// </summary>
        public static string RemoveFileNameFromPath(this string path)
        {
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }
    }
}

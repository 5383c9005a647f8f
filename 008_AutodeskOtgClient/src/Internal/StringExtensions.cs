/*
 * Path and URN text helpers of OtgClient.
 */
using System;
using System.Text;

namespace Autodesk.Otg.Client.Internal
{
    internal static class StringExtensions
    {
        private const string UrnPrefix = "urn:";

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

        /// <summary>
        /// Encodes a plain URN ("urn:...") as unpadded base64url (RFC 6920 section 3); text that is
        /// not a plain URN is taken as already encoded and returned as it is.
        /// </summary>
        public static string SafeUrlEncode_RFC6920(this string urn)
        {
            if (!urn.StartsWith(UrnPrefix, StringComparison.Ordinal))
            {
                return urn;
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(urn)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decodes unpadded or padded base64url into the plain URN; a plain URN is returned as it is.
        /// </summary>
        public static string SafeUrlDecode_RFC6920(this string urn)
        {
            if (urn.StartsWith(UrnPrefix, StringComparison.Ordinal))
            {
                return urn;
            }

            var base64 = urn.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}

// Stand-in for the outside helper library's URL-safe base64 (Autodesk.Extensions.Conversion.SafeBase64).
using System;
using System.Text;

namespace Autodesk.Extensions.Conversion
{
    /// <summary>
    /// Encodes text (UTF-8 unless given) as unpadded base64url and back; decoding restores padding
    /// to a multiple of four.
    /// </summary>
    public static class SafeBase64
    {
        /// <summary>Base64url: '=' padding trimmed, '+' and '/' become '-' and '_'. Null gives null.</summary>
        public static string SafeUrlEncode_RFC6920(this string str, Encoding stringEncoding = null)
        {
            if (null == str)
            {
                return null;
            }
            stringEncoding = stringEncoding ?? Encoding.UTF8;
            return Convert.ToBase64String(stringEncoding.GetBytes(str)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string SafeUrlDecode_RFC6920(this string str, Encoding stringEncoding = null)
        {
            if (null == str)
            {
                return null;
            }
            stringEncoding = stringEncoding ?? Encoding.UTF8;
            byte[] pt = Convert.FromBase64String(str.Replace('-', '+').Replace('_', '/').PadRight(str.Length + (4 - str.Length % 4) % 4, '='));
            return stringEncoding.GetString(pt, 0, pt.Length);
        }
    }
}

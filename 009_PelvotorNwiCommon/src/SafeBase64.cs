/*
 * Converts strings to and from base64url text. It uses UTF-8 unless told otherwise, drops '='
 * padding, swaps '+' and '/' for '-' and '_', and passes null through as null.
 */
using System;
using System.Text;

namespace Pelvotor.Nwi.Common
{
    public static class SafeBase64
    {
        public static string SafeUrlEncode_RFC6920(this string str, Encoding stringEncoding = null)
        {
            if (null == str)
            {
                return null;
            }
            stringEncoding = stringEncoding ?? Encoding.UTF8;
            return Convert.ToBase64String(stringEncoding.GetBytes(str)).TrimEnd('=').Replace('+','-').Replace('/','_');
        }
        public static string SafeUrlDecode_RFC6920(this string str, Encoding stringEncoding = null)
        {
            if (null == str)
            {
                return null;
            }
            stringEncoding = stringEncoding ?? Encoding.UTF8;
            // Padding restores a multiple of 4, so "YWI" gets one '=' and decodes to "ab". A
            // length with remainder 1 can't be valid and throws FormatException.
            byte[] pt = Convert.FromBase64String(str.Replace('-' ,'+').Replace('_', '/').PadRight(str.Length + (4 - str.Length % 4) % 4, '='));
            return stringEncoding.GetString(pt, 0, pt.Length);
        }
    }
}

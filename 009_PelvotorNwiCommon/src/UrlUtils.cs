/*
 * Holds the region value written into both URL forms and a check that throws ArgumentException on
 * false.
 */
using System;

namespace Pelvotor.Nwi.Common
{
    internal class UrlUtils
    {
        public static readonly string REGION_PLACEHOLDER = "any";

        public static void Verify(bool val, string msg = null)
        {
            if (!val)
            {
                throw new ArgumentException(msg);
            }
        }
    }
}

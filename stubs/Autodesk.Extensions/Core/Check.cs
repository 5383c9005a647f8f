// Stand-in for the outside helper library's argument checks (Autodesk.Extensions.Check).
using System;

namespace Autodesk.Extensions
{
    /// <summary>
    /// Throws ArgumentNullException on null, ArgumentException on blank strings.
    /// </summary>
    public static class Check
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void IsNotNullOrWhitespace(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value cannot be null, empty or whitespace.", name);
            }
        }
    }
}

/*
 * Holds one property value in exactly one of four typed slots (string, double, bool or int),
 * chosen by the internal constructor that built it, and in Value; the other three stay null. Because
 * construction is internal, instances only come from inside the library, such as from
 * OtgPropertiesValuesConverter, which the JsonConverter attribute binds to this type. No getter
 * converts between slots, so a value built from the text "12" has a null Integer and a null
 * Double.
 */
using System;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Converters;

namespace Autodesk.Otg.Client.Entities.Properties
{
    /// <summary>
    /// Class to hold an OtgProperty's value 
    /// </summary>
    [JsonConverter(typeof(OtgPropertiesValuesConverter))]
    public sealed partial class OtgPropertyValue
    {
        #region Constructor

        /// <summary>
        /// Constructor for string OTG properties
        /// </summary>
        /// <param name="str">The value string</param>
        internal OtgPropertyValue(string str)
        {
            // OtgPropertyValue(null) binds to this overload, because null can't convert to the
            // value-type parameters; the result has all four slots null.
            // OtgPropertiesValuesConverter also sends JSON numbers here as raw text, so 3.50 is
            // kept as "3.50".
            String = str;
            Value = str;
        }
        /// <summary>
        /// Constructor for double OTG properties
        /// </summary>
        /// <param name="dble">The value string</param>
        internal OtgPropertyValue(double dble)
        {
            // Only Double is set; String stays null, so callers must check the slot that matches
            // how the value was built.
            Double = dble;
            Value = dble;
        }
        /// <summary>
        /// Constructor for boolean OTG properties
        /// </summary>
        /// <param name="boolean">The value string</param>
        internal OtgPropertyValue(bool boolean)
        {
            Boolean = boolean;
            Value = boolean;
        }
        /// <summary>
        /// Constructor for int OTG properties
        /// </summary>
        /// <param name="integer">The value string</param>
        internal OtgPropertyValue(int integer)
        {
            Integer = integer;
            Value = integer;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Access as a string (with conversion if necessary)
        /// </summary>
        /// <returns>The value converted to a string</returns>
        public string String { get; }

        /// <summary>
        /// Access as a double (with conversion if necessary)
        /// </summary>
        /// <returns>The value converted to a double</returns>
        public double? Double { get; }

        /// <summary>
        /// Access as a boolean (with conversion if necessary)
        /// </summary>
        /// <returns>The value converted to a bool</returns>
        public bool? Boolean { get; }

        /// <summary>
        /// Access as an int (with conversion if necessary)
        /// </summary>
        /// <returns>The value converted to a int</returns>
        public int? Integer { get; }
        
        #endregion
    }
}

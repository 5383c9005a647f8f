using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Converters;

namespace Autodesk.Otg.Client.Entities.Properties
{
    /// <summary>
    /// A class for the property attribute object.
    /// </summary>
    [JsonConverter(typeof(OtgPropertiesAttributeConverter))]
    public sealed class OtgPropertyAttribute
    {
        #region Properties

        /// <summary>
        /// Attribute name (i.e Area).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute category. Describes the use of the value.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Indicated the type of the attribute, used to distinct the actual type of the value.
        /// </summary>
        public OtgPropertyAttributeType Type { get; set; }

        /// <summary>
        /// Display precition of a floating value.
        /// </summary>
        public int DisplayPrecision { get; set; }

        /// <summary>
        /// Unit for the value (i.e meter, centimeter, etc.)
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// A short description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The attributes display name. A readable name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Property flags, used to modify the behavior of the attribute.
        /// </summary>
        public OtgPropertyAttributeFlags Flags { get; set; }

        #endregion
    }
}

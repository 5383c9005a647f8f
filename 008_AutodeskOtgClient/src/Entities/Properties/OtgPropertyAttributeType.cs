namespace Autodesk.Otg.Client.Entities.Properties
{
    /// <summary>
    /// A case that defines supported attribute types.
    /// </summary>
    public enum OtgPropertyAttributeType
    {
        /// <summary>
        /// Used when the attribute type is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Refers to a boolean attribute type.
        /// </summary>
        Boolean,

        /// <summary>
        /// Refers to an integer attribute type.
        /// </summary>
        Integer,

        /// <summary>
        /// Refers to a floating-point attribute type.
        /// </summary>
        Double,

        /// <summary>
        /// Refers to a arbitrary data / opaque memory attribute type.
        /// </summary>
        Blob = 10,

        /// <summary>
        /// Refers to an IEEE 754 double-precision floating-point type.
        /// </summary>
        DbKey,

        /// <summary>
        /// Represents a locale independent human readable string attribute type.
        /// </summary>
        String = 20,

        /// <summary>
        /// Used when the attribute type is a string reference.
        /// </summary>
        LocalizableString,

        /// <summary>
        /// Used when the attribute type is a date/time value.
        /// </summary>
        DateTime,

        /// <summary>
        /// Represents location in terms of coordinates.
        /// </summary>
        GeoLocation,

        /// <summary>
        /// Represents a point that is defined in terms of x, y and z values (3D coordinates).
        /// </summary>
        Position
    }
}

namespace Autodesk.Otg.Client.Entities.Model
{
    /// <summary>
    /// Unit of measurement for the distance between two points in three-dimensional space — a length.
    /// </summary>
    public enum OtgDistanceUnit
    {
        /// <summary>
        /// Unknown unit
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Meters to seven significant digits.
        /// </summary>
        Meters,

        /// <summary>
        /// Feet and decimal fractions of a foot.
        /// </summary>
        Feet,

        /// <summary>
        /// Feet and US Survey Feet decimal fractions of a foot.
        /// </summary>
        UsSurveyFeet,

        /// <summary>
        /// Inches and decimal fractions of an inch.
        /// </summary>
        Inches,

        /// <summary>
        /// Centimeters to seven significant digits.
        /// </summary>
        Centimeters,

        /// <summary>
        /// Millimeters to seven significant digits.
        /// </summary>
        Millimeters
    }
}

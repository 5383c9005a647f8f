/*
 * One source reference: a URN with an optional file name. The class-level converter writes the
 * bare URN when FileName is empty, and otherwise an object using the keys below.
 */
using Autodesk.Derivatives.Client.JsonConverters;
using Newtonsoft.Json;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Path to related source files in form of array of source file paths.
    /// (Most useful for Revit/Drawings) If unspecified, attempts to auto-detect dependency based on traversing in the same folder as the URN.
    /// </summary>
    [JsonConverter(typeof(FromBodyValueConverter))]
    public class FromBody
    {
        [JsonProperty("urn")]
        public string Urn { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }
    }
}

/*
 * Keeps the unit name as it appears in the model JSON and maps it to an OtgDistanceUnit by looking
 * it up in a fixed table of spellings. The lookup runs on every read of ValueMarshaled, and
 * nothing is cached.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  public sealed class OtgModelDistanceUnit
  {
    /// <summary>
    /// Keys are lowercase with no surrounding spaces to match the normalisation in ValueMarshaled,
    /// and several spellings map to one unit, e.g. "m", "meter" and "meters". The default comparer
    /// is case-sensitive, so a new key containing uppercase letters would never match.
    /// </summary>
    private static readonly IDictionary<string, OtgDistanceUnit> DISTANCE_UNIT_MAPPING = new Dictionary<string, OtgDistanceUnit>
    {
      { "meter", OtgDistanceUnit.Meters },
      { "meters", OtgDistanceUnit.Meters },
      { "m", OtgDistanceUnit.Meters },
      { "feet and inches", OtgDistanceUnit.Feet },
      { "foot", OtgDistanceUnit.Feet },
      { "feet", OtgDistanceUnit.Feet },
      { "ft", OtgDistanceUnit.Feet },
      { "survey ft", OtgDistanceUnit.UsSurveyFeet },
      { "inch", OtgDistanceUnit.Inches },
      { "inches", OtgDistanceUnit.Inches },
      { "in", OtgDistanceUnit.Inches },
      { "centimeter", OtgDistanceUnit.Centimeters },
      { "centimeters", OtgDistanceUnit.Centimeters },
      { "cm", OtgDistanceUnit.Centimeters },
      { "millimeter", OtgDistanceUnit.Millimeters },
      { "millimeters", OtgDistanceUnit.Millimeters },
      { "mm", OtgDistanceUnit.Millimeters }
    };


    /// <summary>
    /// The raw value as provided in the OTG model manifest.
    /// </summary>
    [JsonPropertyName ("value")]
    public string Value
    {
      get; set;
    }

    /// <summary>
    /// Distance Unit (feet, meters, etc).
    /// </summary>
    public OtgDistanceUnit ValueMarshaled
    {
      get
      {
        // Lowercases and trims, so " Feet " becomes "feet" and maps to Feet; a null Value becomes
        // the empty string, which has no entry.
        var unitKey = this.Value?.ToLowerInvariant ().Trim () ?? string.Empty;
        
        // Any unrecognised text, including empty, gives Unknown instead of throwing.
        if (!DISTANCE_UNIT_MAPPING.TryGetValue (unitKey, out var result))
        {
          return OtgDistanceUnit.Unknown;
        }

        return result;
      }
    }
  }
}

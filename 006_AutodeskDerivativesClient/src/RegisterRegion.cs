using Autodesk.Extensions.Json;

namespace Autodesk.Derivatives.Client
{
  /// <summary>
  /// Regions in which a SVF can be hosted.
  /// </summary>
  public enum RegisterRegion
  {
    /// <summary>United states.</summary>
    [JsonEnumString("US")]
    US,

    /// <summary>Europe.</summary>
    [JsonEnumString("EMEA")]
    Europe,

    /// <summary>Australia.</summary>
    [JsonEnumString("APAC")]
    Australia,

    /// <summary>India.</summary>
    [JsonEnumString("IND")]
    India,

    /// <summary>Japan.</summary>
    [JsonEnumString("JPN")]
    Japan,

    /// <summary>Canada.</summary>
    [JsonEnumString("CAN")]
    Canada,

    /// <summary>United kingdom.</summary>
    [JsonEnumString("GBR")]
    GreatBritain,

    /// <summary>Germany.</summary>
    [JsonEnumString("DEU")]
    Germany
  }
}

using Autodesk.Extensions.Json;

namespace Autodesk.Derivatives.Client
{
  /// <summary>
  /// Priorities that can be assigned to a design to speed its processing time, at the risk of delaying already submitted projects.
  /// </summary>
  public enum RegisterPriority
  {
    /// <summary>Normal priority.</summary>
    [JsonEnumString("normal")]
    Normal,

    /// <summary>Background priority.</summary>
    [JsonEnumString("background")]
    Background,

    /// <summary>Important priority.</summary>
    [JsonEnumString("important")]
    Important
  }
}

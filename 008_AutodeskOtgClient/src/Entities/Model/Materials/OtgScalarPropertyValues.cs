using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  /// <summary>
  /// Float values plus the units string they are expressed in, read from "units".
  /// </summary>
  public sealed class OtgScalarPropertyValues : OtgPropertyValues<float>
  {
    [JsonPropertyName ("units")]
    public string Units
    {
      get; set;
    }
  }
}

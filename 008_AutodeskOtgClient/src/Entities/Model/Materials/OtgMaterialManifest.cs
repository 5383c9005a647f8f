using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  /// <summary>
  /// Adds an optional simple manifest, read from "simple_fallback", to the fields it inherits.
  /// </summary>
  public sealed class OtgMaterialManifest : OtgSimpleMaterialManifest
  {
    [JsonPropertyName ("simple_fallback")]
    public OtgSimpleMaterialManifest SimpleFallback
    {
      get; set;
    }
  }
}

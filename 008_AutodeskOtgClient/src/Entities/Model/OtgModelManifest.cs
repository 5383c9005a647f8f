using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Per-model and shared asset path groups.
  /// </summary>
  public class OtgModelManifest
  {
    /// <summary>
    /// Assets described in this manifest.
    /// </summary>
    [JsonPropertyName ("assets")]
    public OtgModelAssets Assets
    {
      get; set;
    }

    /// <summary>
    /// Assets that are shared across manifests (within same manifest group).
    /// </summary>
    [JsonPropertyName ("shared_assets")]
    public OtgModelSharedAssets SharedAssets
    {
      get; set;
    }
  }
}

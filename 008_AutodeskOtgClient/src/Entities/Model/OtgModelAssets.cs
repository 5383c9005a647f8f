using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Relative asset paths listed in a manifest's "assets" section.
  /// </summary>
  public class OtgModelAssets
  {
    /// <summary>
    /// Paths to PDB assets.
    /// </summary>
    [JsonPropertyName ("pdb")]
    public OtgAssetPropertyData PropertyData
    {
      get; set;
    }

    /// <summary>
    /// Path to the binary fragment list.
    /// </summary>
    [JsonPropertyName ("fragments")]
    public string Fragments
    {
      get; set;
    }

    /// <summary>
    /// Path to the binary fragment ext list.
    /// </summary>
    [JsonPropertyName ("fragments_extra")]
    public string FragmentsExtra
    {
      get; set;
    }

    /// <summary>
    /// Path to the pointers to materials for each fragment.
    /// </summary>
    [JsonPropertyName ("materials_ptrs")]
    public string MaterialPointers
    {
      get; set;
    }

    /// <summary>
    /// Path to the pointers to geometries for each fragment.
    /// </summary>
    [JsonPropertyName ("geometry_ptrs")]
    public string GeometryPointers
    {
      get; set;
    }
  }
}

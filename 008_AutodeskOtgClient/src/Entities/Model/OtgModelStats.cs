using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Counts reported for the model; absent keys deserialize as 0.
  /// </summary>
  public class OtgModelStats
  {
    /// <summary>
    /// Total number of fragments in model.
    /// </summary>
    [JsonPropertyName ("num_fragments")]
    public long NumFragments
    {
      get; set;
    }

    /// <summary>
    /// Total number of polygons in model.
    /// </summary>
    [JsonPropertyName ("num_polys")]
    public long NumPolygons
    {
      get; set;
    }

    /// <summary>
    /// Total number of materials in model.
    /// </summary>
    [JsonPropertyName ("num_materials")]
    public long NumMaterials
    {
      get; set;
    }

    /// <summary>
    /// Total number of geometries in model.
    /// </summary>
    [JsonPropertyName ("num_geoms")]
    public long NumGeometries
    {
      get; set;
    }
  }
}

using System;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Asset paths stored outside the manifest directory, under sharded subfolders.
  /// </summary>
  public partial class OtgModelSharedAssets
  {
    /// <summary>
    /// Paths to PDB assets.
    /// </summary>
    [JsonPropertyName ("pdb")]
    public OtgSharedAssetPropertyData PropertyData
    {
      get; set;
    }

    /// <summary>
    /// Geometry Json file path.
    /// </summary>
    [JsonPropertyName ("geometry")]
    public string Geometry
    {
      get; set;
    }

    /// <summary>
    /// Materials Json file path.
    /// </summary>
    [JsonPropertyName ("materials")]
    public string Materials
    {
      get; set;
    }

    /// <summary>
    /// Textures Json file path.
    /// </summary>
    [JsonPropertyName ("textures")]
    public string Textures
    {
      get; set;
    }

    /// <summary>
    /// Number of hierarchical subfolders storing shared assets.
    /// </summary>
    [JsonPropertyName ("global_sharding")]
    public int GlobalSharding
    {
      get; set;
    }

    /// <summary>
    /// Account Id of the translated asset (from Geometry, Materials and Textures paths).
    /// </summary>
    [JsonIgnore]
    public string AccountId
    {
      // Takes the second '/'-separated segment of each path, so "x/acct/geom" gives "acct".
      get
      {
        // Throws when any of the three paths is null or has no '/'.
        var geometryAccountId = this.Geometry.Split ('/') [1];
        var materialAccountId = this.Materials.Split ('/') [1];
        var texturesAccountId = this.Textures.Split ('/') [1];

        // The three paths must name the same account, otherwise the call throws.
        if (geometryAccountId != materialAccountId || geometryAccountId != texturesAccountId)
        {
          throw new InvalidOperationException ("The geometry, material and texture paths didn't have matching account portions.");
        }

        return geometryAccountId;
      }
    }
  }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest
{
  /// <summary>
  /// Asset details.
  /// </summary>
  public sealed class OtgAsset
  {
    /// <summary>
    /// Known OTG asset types.
    /// </summary>
    private readonly static IReadOnlyDictionary<string, OtgAssetType> KNOWN_TYPES
      = new Dictionary<string, OtgAssetType>
        {
          { "PropertyAttributes", OtgAssetType.PropertyAttributes },
          { "PropertyValues", OtgAssetType.PropertyValues },
          { "PropertyAVsBinary", OtgAssetType.PropertyAttributeValueBuffer },
          { "PropertyOffsetsBinary", OtgAssetType.PropertyAttributeValueOffsets },
          { "DbIdMapping", OtgAssetType.OtgToLmvIdMapping },
          { "PropertyIDs", OtgAssetType.ExternalIds }
        };


    /// <summary>
    /// Gets or sets the derivative path.
    /// </summary>
    [JsonPropertyName ("uri")]
    public string Uri
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the asset tag.
    /// </summary>
    [JsonPropertyName ("tag")]
    public string Tag
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the asset type.
    /// </summary>
    [JsonPropertyName ("type")]
    public string Type
    {
      get; set;
    }

    /// <summary>
    /// Asset Type.
    /// </summary>
    public OtgAssetType KnownType
    {
      get
      {
        // A null or unlisted type maps to Unknown; the match is case-sensitive.
        if (!KNOWN_TYPES.TryGetValue (this.Type ?? string.Empty, out var result))
        {
          return OtgAssetType.Unknown;
        }

        return result;
      }
    }

    /// <summary>
    /// Gets or sets if asset lives in manifest directory or shared-assets directory.
    /// </summary>
    [JsonPropertyName ("isShared")]
    public bool IsShared
    {
      // Decides whether Uri resolves against the manifest directory or the shared-assets
      // directory.
      get; set;
    }
  }
}

using System.Numerics;
using Autodesk.Extensions.Numerics.Vectors;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Geographic and viewer-space reference points; either may be absent.
  /// </summary>
  public sealed class OtgModelGeoReference
  {
    /// <summary>
    /// Vector specifying the WGS84 [25-99]00 coordinates of the model’s reference point, in degrees1 relative to the
    /// World Geodetic System 1984 ellipsoid.
    /// </summary>
    [JsonPropertyName ("positionLL84")]
    public double [] PositionLl84
    {
      get; set;
    }

    /// <summary>
    /// Vector specifying the WGS84 [25-99] position of the model’s reference point, in degrees11 relative to the
    /// World Geodetic System 1984 ellipsoid
    /// </summary>
    [JsonIgnore]
    public Vector<double>? PositionLl84Marshaled
    {
      // Null when the JSON omits positionLL84, instead of a zero vector.
      get
      {
        if (this.PositionLl84 == null)
        {
          return null;
        }
        
        return this.PositionLl84.ToVector ();
      }
    }

    /// <summary>
    /// Vector specifying the model’s reference point in the WebGL coordinate space.
    /// </summary>
    [JsonPropertyName ("refPointLMV")]
    public double [] ReferencePointLmv
    {
      get; set;
    }

    /// <summary>
    /// Vector specifying the model’s reference point in the WebGL coordinate space.
    /// </summary>
    [JsonIgnore]
    public Vector<double>? ReferencePointLmvMarshaled
    {
      // Null when refPointLMV is absent; GetPlacementTransform depends on this to skip
      // translation.
      get
      {
        if (this.ReferencePointLmv == null)
        {
          return null;
        }
        
        return this.ReferencePointLmv.ToVector ();
      }
    }
  }
}

using System.Numerics;
using System.Text.Json.Serialization;
using Autodesk.Extensions.Numerics.Vectors;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Axis-aligned box whose JSON arrays may contain null entries.
  /// </summary>
  public sealed class OtgModelBoundingBox
  {
    /// <summary>
    /// The minimum world-space coordinates of the cube.
    /// </summary>
    [JsonPropertyName ("minXYZ")]
    public double? [] Min
    {
      get; set;
    }


    /// <summary>
    /// The maximum world-space coordinates of the cube.
    /// </summary>
    [JsonPropertyName ("maxXYZ")]
    public double? [] Max
    {
      get; set;
    }

    /// <summary>
    /// The minimum world-space coordinates of the cube.
    /// </summary>
    [JsonIgnore]
    public Vector<double> MinMarshaled
    {
      get
      {
        // Min is not null-checked here, so a box without minXYZ fails on access.
        return Min.ToVector ();
      }
    }


    /// <summary>
    /// The maximum world-space coordinates of the cube.
    /// </summary>
    [JsonIgnore]
    public Vector<double> MaxMarshaled
    {
      get
      {
        return Max.ToVector ();
      }
    }
  }
}

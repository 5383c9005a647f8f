/*
 * Carries the model's angle to true north and an optional reference transform stored as a flat
 * array, and builds a Matrix4x4d from that array on each read.
 */
using Autodesk.Extensions.Numerics.Vectors;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  public sealed class OtgModelCustomValues
  {
    /// <summary>
    /// Angle to true north.
    /// </summary>
    [JsonPropertyName ("angleToTrueNorth")]
    public double AngleToTrueNorth
    {
      get; set;
    }

    /// <summary>
    /// Reference point transform (column major order)
    /// </summary>
    [JsonPropertyName ("refPointTransform")]
    public double [] ReferencePointTransform
    {
      get; set;
    }

    /// <summary>
    /// Reference point transformation matrix.
    /// </summary>
    public Matrix4x4d? ReferencePointTransformMarshaled
    {
      get
      {
        // Null means no transform was stored, which lets GetPlacementTransform fall back to the
        // north-angle rotation.
        if (this.ReferencePointTransform == null)
          return null;

        // Starting from identity keeps the last column at 0, 0, 0, 1, because only twelve values
        // are copied in.
        var matrix = Matrix4x4d.Identity;

        // Values are copied three at a time into rows 1 to 4, so indices 0 to 2 fill the first
        // row. The array needs at least 12 entries or indexing throws; any entries after index 11
        // are ignored.
        matrix.M11 = ReferencePointTransform [0];
        matrix.M12 = ReferencePointTransform [1];
        matrix.M13 = ReferencePointTransform [2];
        matrix.M21 = ReferencePointTransform [3];
        matrix.M22 = ReferencePointTransform [4];
        matrix.M23 = ReferencePointTransform [5];
        matrix.M31 = ReferencePointTransform [6];
        matrix.M32 = ReferencePointTransform [7];
        matrix.M33 = ReferencePointTransform [8];
        matrix.M41 = ReferencePointTransform [9];
        matrix.M42 = ReferencePointTransform [10];
        matrix.M43 = ReferencePointTransform [11];

        return matrix;
      }
    }
  }
}

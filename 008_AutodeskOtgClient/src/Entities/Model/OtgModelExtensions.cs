/*
 * Builds a model's placement matrix. A stored reference transform is used as is; otherwise it
 * builds a rotation about Z by the north angle, translated by the negated reference point if there
 * is one.
 */
#nullable enable

using System;
using Autodesk.Extensions.Numerics.Vectors;

namespace Autodesk.Otg.Client.Entities.Model
{
  public static class OtgModelExtensions
  {
    /// <summary>
    /// Gets the placement transform of the model
    /// </summary>
    public static Matrix4x4d GetPlacementTransform (this OtgModel otgModel)
    {
      var refPtXfValues = otgModel.CustomValues?.ReferencePointTransformMarshaled;
      if (refPtXfValues != null)
      {
        return refPtXfValues.Value;
      }

      var degToRad = Math.PI / 180.0;

      // A missing CustomValues makes this product null, and the next line turns that into an angle
      // of 0, which leaves the rotation as identity.
      var angle_to_north_radians = degToRad * otgModel.CustomValues?.AngleToTrueNorth;

      double angle = angle_to_north_radians ?? 0;

      var Rz = Matrix4x4d.Identity;

      // For example, 90 degrees gives cos 0 and sin 1, so M11 and M22 become 0, M12 becomes -1 and
      // M21 becomes 1.
      Rz.M22 = Rz.M11 = Math.Cos (angle);
      Rz.M12 = -Math.Sin (angle);
      Rz.M21 = Math.Sin (angle);

      if (otgModel.GeoReference?.ReferencePointLmvMarshaled != null)
      {
        // The reference point is negated, so its coordinates are subtracted.
        Rz.Translation = -otgModel.GeoReference.ReferencePointLmvMarshaled.Value;
      }

      return Rz;
    }
  }
}

/*
 * Stores a unit normal as two 16-bit values, an azimuth and the Z component, and converts between
 * that form and a Vector3.
 */
using System;
using System.Numerics;

namespace Autodesk.Otg.Client.Entities.Stream
{
  public struct OtgPackedNormal
  {
    public ushort X;
    public ushort Y;


    public Vector3 Unpacked
    {
      get
      {
        // Scales 0 to 65535 to the range -1 to 1; x times pi is the azimuth and y is Z. For
        // example, Y = 65535 gives y = 1, so the normal is (0, 0, 1).
        var x = 2.0f * (this.X / 65535.0f) - 1.0f;
        var y = 2.0f * (this.Y / 65535.0f) - 1.0f;

        var sinPhi = (float) Math.Sin (x * Math.PI);
        var cosPhi = (float) Math.Cos (x * Math.PI);
        var sinTheta = (float) Math.Sqrt (1.0f - y * y);
        var cosTheta = y;

        return new Vector3 ()
        {
          X = cosPhi * sinTheta,
          Y = sinPhi * sinTheta,
          Z = cosTheta
        };
      }

      set
      {
        // Atan2 divided by pi lies between -1 and 1 and is rescaled to 0 to 1; the casts below
        // truncate toward zero.
        var packedX = 0.5 * (1.0 + (Math.Atan2 (value.Y, value.X) / Math.PI));
        var packedY = 0.5 * (1.0 + (value.Z));

        X = (ushort) (packedX * 65535.0);
        Y = (ushort) (packedY * 65535.0);
      }
    }
  }
}

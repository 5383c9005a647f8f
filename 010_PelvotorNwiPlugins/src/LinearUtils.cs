/*
 * Converts between the API's point, vector and transform types and plain double arrays, and
 * between degrees and radians; ArrayToTransform3D turns a flat 16-value matrix into a Transform3D
 * whose offset is scaled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Pelvotor.Api;

namespace Pelvotor.Nwi.Plugins
{
    public static class LinearUtils
    {
        public static double  DegreesToRadians(double degrees) => Math.PI / 180.0 * degrees;

        public static double RadiansToDegrees(double radians) => 180 / Math.PI * radians;

        public static double[] Point3DToArray(Point3D p) => new[] { p.X, p.Y, p.Z };

        public static double[] Vector3DToArray(Vector3D v) => new[] { v.X, v.Y, v.Z };

        public static Point3D ArrayToPoint3D(double[] p) => new Point3D(p[0], p[1], p[2]);

        /// <summary>
        /// Null input or fewer than three values gives null; any values past index 2 are ignored.
        /// </summary>
        public static Vector3D ArrayToVector3D(double[] v) =>
            v != null && v.Count() >= 3 ? new Vector3D(v[0], v[1], v[2]) : null;

        public static Vector3D ArrayToVector3D(IEnumerable<double> v) => ArrayToVector3D(v?.ToArray());

        public static Transform3D ArrayToTransform3D(IEnumerable<double> values, double linearScaleFactor)
        {
            if (values != null && values.Count() == 16)
            {
                var array = values.ToArray();
                // Values outside the expected affine form are only logged, and the transform is
                // still built from them.
                if (array[3] != 0 || array[7] != 0 || array[11] != 0 || array[15] != 1)
                {
                    BrowserApplication.Instance.Application.LogLine("Unexpected alignment transform values");
                }

                var matrix = new Matrix3
                (
                    array[0], array[1], array[2],
                    array[4], array[5], array[6],
                    array[8], array[9], array[10]
                );
                // Only the offset is scaled: with a factor of 0.3048, an entry of 10 becomes
                // 3.048, while the 3x3 part is left unscaled.
                var matrixAsXyzOffset = new Vector3D(array[12] * linearScaleFactor, array[13] * linearScaleFactor, array[14] * linearScaleFactor);

                return new Transform3D(matrix, matrixAsXyzOffset);
            }
            // Reached for null input or for any count other than 16.
            return null;
        }
    }
}

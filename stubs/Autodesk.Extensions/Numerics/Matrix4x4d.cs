// Stand-in for Autodesk.Extensions.Numerics.Vectors.Matrix4x4d (outside library): a 4x4 double matrix, row-vector convention, translation in row 4.
using System.Numerics;

namespace Autodesk.Extensions.Numerics.Vectors
{
    public struct Matrix4x4d
    {
        public double M11, M12, M13, M14;
        public double M21, M22, M23, M24;
        public double M31, M32, M33, M34;
        public double M41, M42, M43, M44;

        public static Matrix4x4d Identity => new Matrix4x4d { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        /// <summary>The translation row (M41, M42, M43); components beyond the vector's Count stay 0.</summary>
        public Vector<double> Translation
        {
            get => VectorFactory.Create(M41, M42, M43, 0);
            set
            {
                M41 = value[0];
                M42 = Vector<double>.Count > 1 ? value[1] : 0;
                M43 = Vector<double>.Count > 2 ? value[2] : 0;
            }
        }
    }
}

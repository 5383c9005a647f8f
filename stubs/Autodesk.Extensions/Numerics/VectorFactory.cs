// Stand-in for Autodesk.Extensions.Numerics.Vectors.VectorFactory and its vector extensions (outside library), over System.Numerics types.
using System;
using System.Linq;
using System.Numerics;

namespace Autodesk.Extensions.Numerics.Vectors
{
    public static class VectorFactory
    {
        /// <summary>
        /// Builds a System.Numerics.Vector from the given components. The vector holds
        /// Vector&lt;double&gt;.Count components (hardware dependent): missing ones are 0, extra ones are dropped.
        /// </summary>
        public static Vector<double> Create(params double[] values)
        {
            var components = new double[Math.Max(values.Length, Vector<double>.Count)];
            Array.Copy(values, components, values.Length);
            return new Vector<double>(components);
        }

        public static Vector<double> ToVector(this double[] values) => Create(values);

        /// <summary>Null entries count as 0.</summary>
        public static Vector<double> ToVector(this double?[] values) => Create(values.Select(x => x ?? 0).ToArray());

        public static Vector3 ToVector3(this float[] values) => new Vector3(values[0], values[1], values[2]);

        public static float[] ToArray(this Vector3 vector) => new[] { vector.X, vector.Y, vector.Z };
    }
}

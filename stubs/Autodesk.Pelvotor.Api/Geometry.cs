// Stand-in for the Pelvotor host API's geometry types (points, vectors, matrices, rotations,
// transforms, boxes, colours); row-vector convention: p' = p * Linear + Translation.
using System;

namespace Autodesk.Pelvotor.Api
{
    public class Point2D
    {
        public Point2D(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public override string ToString() => $"({X:0.###}, {Y:0.###})";
    }

    public class Vector2D
    {
        public Vector2D(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class BoundingBox2D
    {
        public BoundingBox2D(Point2D min, Point2D max) { Min = min; Max = max; }
        public Point2D Min { get; }
        public Point2D Max { get; }
        public Vector2D Size => new Vector2D(Max.X - Min.X, Max.Y - Min.Y);
    }

    public class Point3D
    {
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3D ToVector3D() => new Vector3D(X, Y, Z);
        public Point3D Add(Vector3D v) => new Point3D(X + v.X, Y + v.Y, Z + v.Z);
        public double DistanceTo(Point3D p) => (this - p).Length;
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3D Add(Vector3D v) => new Vector3D(X + v.X, Y + v.Y, Z + v.Z);
        public Vector3D Subtract(Vector3D v) => new Vector3D(X - v.X, Y - v.Y, Z - v.Z);
        public Vector3D Multiply(double s) => new Vector3D(X * s, Y * s, Z * s);
        /// <summary>Row vector times matrix.</summary>
        public Vector3D Multiply(Matrix3 m) => new Vector3D(
            X * m[0, 0] + Y * m[1, 0] + Z * m[2, 0],
            X * m[0, 1] + Y * m[1, 1] + Z * m[2, 1],
            X * m[0, 2] + Y * m[1, 2] + Z * m[2, 2]);
        public Vector3D Negate() => new Vector3D(-X, -Y, -Z);
        public double Dot(Vector3D v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3D Cross(Vector3D v) => new Vector3D(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3D Normalize() { var l = Length; return l == 0 ? new Vector3D(0, 0, 0) : Multiply(1 / l); }
        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }

    public class UnitVector3D : Vector3D
    {
        public UnitVector3D(double x, double y, double z) : this(new Vector3D(x, y, z)) { }
        public UnitVector3D(Vector3D v) : base(v.Normalize().X, v.Normalize().Y, v.Normalize().Z) { }
    }

    public class Matrix3
    {
        private readonly double[,] _m = new double[3, 3];

        public Matrix3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            _m[0, 0] = m00; _m[0, 1] = m01; _m[0, 2] = m02;
            _m[1, 0] = m10; _m[1, 1] = m11; _m[1, 2] = m12;
            _m[2, 0] = m20; _m[2, 1] = m21; _m[2, 2] = m22;
        }

        /// <summary>The rotation as a matrix for row vectors: local (camera) axes are its rows.</summary>
        public Matrix3(Rotation3D r)
        {
            double a = r.A, b = r.B, c = r.C, d = r.D; // quaternion x, y, z, w
            // Standard (column-vector) rotation matrix, stored transposed for row vectors.
            var m = new double[3, 3]
            {
                { 1 - 2 * (b * b + c * c), 2 * (a * b - c * d), 2 * (a * c + b * d) },
                { 2 * (a * b + c * d), 1 - 2 * (a * a + c * c), 2 * (b * c - a * d) },
                { 2 * (a * c - b * d), 2 * (b * c + a * d), 1 - 2 * (a * a + b * b) }
            };
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) _m[i, j] = m[j, i];
        }

        public double this[int row, int column] => _m[row, column];
        public Vector3D Row(int i) => new Vector3D(_m[i, 0], _m[i, 1], _m[i, 2]);
        public static Matrix3 FromRows(Vector3D r0, Vector3D r1, Vector3D r2) =>
            new Matrix3(r0.X, r0.Y, r0.Z, r1.X, r1.Y, r1.Z, r2.X, r2.Y, r2.Z);
        public static Matrix3 Identity => new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public Matrix3 Multiply(Matrix3 o)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = _m[i, 0] * o[0, j] + _m[i, 1] * o[1, j] + _m[i, 2] * o[2, j];
            return new Matrix3(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8]);
        }

        public Matrix3 Transpose() => new Matrix3(_m[0, 0], _m[1, 0], _m[2, 0], _m[0, 1], _m[1, 1], _m[2, 1], _m[0, 2], _m[1, 2], _m[2, 2]);

        public double Determinant =>
            _m[0, 0] * (_m[1, 1] * _m[2, 2] - _m[1, 2] * _m[2, 1])
            - _m[0, 1] * (_m[1, 0] * _m[2, 2] - _m[1, 2] * _m[2, 0])
            + _m[0, 2] * (_m[1, 0] * _m[2, 1] - _m[1, 1] * _m[2, 0]);

        public Matrix3 Inverse()
        {
            var det = Determinant;
            if (det == 0) throw new InvalidOperationException("Singular matrix");
            Func<int, int, double> c = (i, j) =>
                _m[(i + 1) % 3, (j + 1) % 3] * _m[(i + 2) % 3, (j + 2) % 3] - _m[(i + 1) % 3, (j + 2) % 3] * _m[(i + 2) % 3, (j + 1) % 3];
            // inverse = adjugate / det, adjugate = transpose of cofactors
            return new Matrix3(c(0, 0) / det, c(1, 0) / det, c(2, 0) / det,
                               c(0, 1) / det, c(1, 1) / det, c(2, 1) / det,
                               c(0, 2) / det, c(1, 2) / det, c(2, 2) / det);
        }
    }

    /// <summary>A rotation held as a unit quaternion (A, B, C imaginary; D real).</summary>
    public class Rotation3D
    {
        public Rotation3D(double a, double b, double c, double d)
        {
            var l = Math.Sqrt(a * a + b * b + c * c + d * d);
            if (l == 0) { d = 1; l = 1; }
            A = a / l; B = b / l; C = c / l; D = d / l;
        }
        public Rotation3D() : this(0, 0, 0, 1) { }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }

        /// <summary>From a row-vector rotation matrix whose rows are the local axes in world space.</summary>
        public static Rotation3D FromMatrix(Matrix3 rowMatrix)
        {
            var m = rowMatrix.Transpose(); // column-vector form
            double tr = m[0, 0] + m[1, 1] + m[2, 2];
            double x, y, z, w;
            if (tr > 0)
            {
                double s = Math.Sqrt(tr + 1.0) * 2;
                w = 0.25 * s; x = (m[2, 1] - m[1, 2]) / s; y = (m[0, 2] - m[2, 0]) / s; z = (m[1, 0] - m[0, 1]) / s;
            }
            else if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
            {
                double s = Math.Sqrt(1.0 + m[0, 0] - m[1, 1] - m[2, 2]) * 2;
                w = (m[2, 1] - m[1, 2]) / s; x = 0.25 * s; y = (m[0, 1] + m[1, 0]) / s; z = (m[0, 2] + m[2, 0]) / s;
            }
            else if (m[1, 1] > m[2, 2])
            {
                double s = Math.Sqrt(1.0 + m[1, 1] - m[0, 0] - m[2, 2]) * 2;
                w = (m[0, 2] - m[2, 0]) / s; x = (m[0, 1] + m[1, 0]) / s; y = 0.25 * s; z = (m[1, 2] + m[2, 1]) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m[2, 2] - m[0, 0] - m[1, 1]) * 2;
                w = (m[1, 0] - m[0, 1]) / s; x = (m[0, 2] + m[2, 0]) / s; y = (m[1, 2] + m[2, 1]) / s; z = 0.25 * s;
            }
            return new Rotation3D(x, y, z, w);
        }
    }

    public class Transform3D
    {
        public Transform3D(Matrix3 linear, Vector3D translation)
        {
            Linear = linear;
            Translation = translation;
        }

        public Matrix3 Linear { get; }
        public Vector3D Translation { get; }

        public static Transform3D CreateIdentity() => new Transform3D(Matrix3.Identity, new Vector3D(0, 0, 0));

        public Point3D Apply(Point3D p)
        {
            var v = p.ToVector3D().Multiply(Linear).Add(Translation);
            return new Point3D(v.X, v.Y, v.Z);
        }

        public Transform3D Inverse()
        {
            var inv = Linear.Inverse();
            return new Transform3D(inv, Translation.Multiply(inv).Negate());
        }

        /// <summary>Splits the linear part into a per-axis scale and the remaining (unit-row) part.</summary>
        public Transform3DComponents Factor()
        {
            var scale = new Vector3D(Linear.Row(0).Length, Linear.Row(1).Length, Linear.Row(2).Length);
            var unit = Matrix3.FromRows(Linear.Row(0).Normalize(), Linear.Row(1).Normalize(), Linear.Row(2).Normalize());
            return new Transform3DComponents(scale, unit, Translation);
        }
    }

    public class Transform3DComponents
    {
        private readonly Matrix3 _orientation;

        public Transform3DComponents(Vector3D scale, Matrix3 orientation, Vector3D translation)
        {
            Scale = scale;
            _orientation = orientation;
            Translation = translation;
        }

        public Vector3D Scale { get; set; }
        public Vector3D Translation { get; set; }

        public Transform3D Combine() =>
            new Transform3D(Matrix3.FromRows(_orientation.Row(0).Multiply(Scale.X), _orientation.Row(1).Multiply(Scale.Y), _orientation.Row(2).Multiply(Scale.Z)), Translation);
    }

    public class BoundingBox3D
    {
        public BoundingBox3D(Point3D min, Point3D max) { Min = min; Max = max; }
        public Point3D Min { get; }
        public Point3D Max { get; }
        public Point3D Center => new Point3D((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public bool IsEmpty => Min.X > Max.X;
        public static BoundingBox3D Empty => new BoundingBox3D(new Point3D(1, 1, 1), new Point3D(-1, -1, -1));
    }

    public class Color
    {
        public Color(double r, double g, double b) { R = r; G = g; B = b; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public static Color FromByteRGB(byte r, byte g, byte b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color White => new Color(1, 1, 1);
        public static Color Black => new Color(0, 0, 0);
        public System.Drawing.Color ToDrawingColor(double alpha = 1.0) => System.Drawing.Color.FromArgb(
            (int)Math.Round(Math.Max(0, Math.Min(1, alpha)) * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
        public override string ToString() => $"({R:0.###}, {G:0.###}, {B:0.###})";
    }

    public enum Units
    {
        Meters, Centimeters, Millimeters, Feet, Inches, Yards, Kilometers, Miles, Micrometers, Mils, Microinches
    }
}

// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api): geometry and value types.
// Transforms use row vectors as the callers read them: a point p maps to p * Linear + Translation,
// so Linear.Get(r, c) is Matrix3D's M(r+1)(c+1) and the translation is its offset row.
using System;

namespace Autodesk.Navisworks.Api
{
    public class Point3D : IDisposable
    {
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3D other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Dispose does nothing in this stub; in Navisworks, Point3D wraps a native object, and
        /// Dispose releases it.
        /// </summary>
        public void Dispose() { }
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Vector3D Multiply(double factor) => new Vector3D(X * factor, Y * factor, Z * factor);

        /// <summary>Equal within 1e-6 in each coordinate.</summary>
        public static bool TolerantEquals(Vector3D a, Vector3D b) =>
            Math.Abs(a.X - b.X) < 1e-6 && Math.Abs(a.Y - b.Y) < 1e-6 && Math.Abs(a.Z - b.Z) < 1e-6;
    }

    /// <summary>3x3 matrix, values given row by row.</summary>
    public class Matrix3
    {
        readonly double[] mValues;

        public Matrix3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            mValues = new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22 };
        }

        public double Get(int row, int column) => mValues[row * 3 + column];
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

        public static Transform3D CreateIdentity() =>
            new Transform3D(new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1), new Vector3D(0, 0, 0));

        /// <summary>The transform that applies <paramref name="second"/> first and then <paramref name="first"/>
        /// (parent * child: a child's transform composed into its parent's).</summary>
        public static Transform3D Multiply(Transform3D first, Transform3D second)
        {
            double[] m = new double[9];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    m[r * 3 + c] = second.Linear.Get(r, 0) * first.Linear.Get(0, c) + second.Linear.Get(r, 1) * first.Linear.Get(1, c) + second.Linear.Get(r, 2) * first.Linear.Get(2, c);
            double[] t = first.Apply(second.Translation.X, second.Translation.Y, second.Translation.Z);
            return new Transform3D(new Matrix3(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8]), new Vector3D(t[0], t[1], t[2]));
        }

        /// <summary>Splits the linear part into a scale per axis (row lengths) and the rotation left over.</summary>
        public TransformFactors Factor()
        {
            double[] s = new double[3];
            double[] r = new double[9];
            for (int i = 0; i < 3; i++)
            {
                s[i] = Math.Sqrt(Linear.Get(i, 0) * Linear.Get(i, 0) + Linear.Get(i, 1) * Linear.Get(i, 1) + Linear.Get(i, 2) * Linear.Get(i, 2));
                for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = s[i] == 0 ? (i == j ? 1 : 0) : Linear.Get(i, j) / s[i];
            }
            return new TransformFactors(new Vector3D(s[0], s[1], s[2]), new Rotation3(new Matrix3(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8])));
        }

        /// <summary>True when the transform turns things (its rotation part is not the identity).</summary>
        public bool IsRotation() => !Factor().Rotation.IsIdentity();

        internal double[] Apply(double x, double y, double z)
        {
            var l = Linear;
            return new[]
            {
                x * l.Get(0, 0) + y * l.Get(1, 0) + z * l.Get(2, 0) + Translation.X,
                x * l.Get(0, 1) + y * l.Get(1, 1) + z * l.Get(2, 1) + Translation.Y,
                x * l.Get(0, 2) + y * l.Get(1, 2) + z * l.Get(2, 2) + Translation.Z
            };
        }

        internal static Transform3D Scale(double factor) =>
            new Transform3D(new Matrix3(factor, 0, 0, 0, factor, 0, 0, 0, factor), new Vector3D(0, 0, 0));
    }

    public class TransformFactors
    {
        internal TransformFactors(Vector3D scale, Rotation3 rotation) { Scale = scale; Rotation = rotation; }

        public Vector3D Scale { get; }
        public Rotation3 Rotation { get; }
    }

    /// <summary>A rotation (row-vector matrix).</summary>
    public class Rotation3
    {
        readonly Matrix3 mMatrix;

        internal Rotation3(Matrix3 matrix) { mMatrix = matrix; }

        public bool IsIdentity()
        {
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    if (Math.Abs(mMatrix.Get(r, c) - (r == c ? 1 : 0)) > 1e-9)
                        return false;
            return true;
        }

        /// <summary>Axis (unit) and angle (radians, right hand) of the rotation as it turns points.</summary>
        public AxisAndAngleResult ToAxisAndAngle()
        {
            Func<int, int, double> m = (r, c) => mMatrix.Get(c, r); // column-vector form
            double cos = Math.Max(-1, Math.Min(1, (m(0, 0) + m(1, 1) + m(2, 2) - 1) / 2));
            double angle = Math.Acos(cos);
            double x = m(2, 1) - m(1, 2), y = m(0, 2) - m(2, 0), z = m(1, 0) - m(0, 1);
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length < 1e-9)
            {
                if (angle < 1e-6)
                    return new AxisAndAngleResult(new Vector3D(0, 0, 1), 0);
                // half turn: the axis comes from the diagonal
                x = Math.Sqrt(Math.Max(0, (m(0, 0) + 1) / 2));
                y = Math.Sqrt(Math.Max(0, (m(1, 1) + 1) / 2)) * (m(0, 1) < 0 ? -1 : 1);
                z = Math.Sqrt(Math.Max(0, (m(2, 2) + 1) / 2)) * (m(0, 2) < 0 ? -1 : 1);
                if (x < 1e-9) z = Math.Sqrt(Math.Max(0, (m(2, 2) + 1) / 2)) * (m(1, 2) < 0 ? -1 : 1);
                length = Math.Sqrt(x * x + y * y + z * z);
            }
            return new AxisAndAngleResult(new Vector3D(x / length, y / length, z / length), angle);
        }
    }

    public class AxisAndAngleResult
    {
        internal AxisAndAngleResult(Vector3D axis, double angle) { Axis = axis; Angle = angle; }

        public Vector3D Axis { get; }
        public double Angle { get; }
    }

    public class BoundingBox3D
    {
        public BoundingBox3D(Point3D min, Point3D max) { Min = min; Max = max; }

        public Point3D Min { get; }
        public Point3D Max { get; }
    }

    /// <summary>Colour with channels from 0 to 1.</summary>
    public class Color
    {
        public Color(double r, double g, double b) { R = r; G = g; B = b; }

        public double R { get; }
        public double G { get; }
        public double B { get; }

        public static Color FromByteRGB(byte r, byte g, byte b) => new Color(r / 255.0, g / 255.0, b / 255.0);
    }

    public enum Units
    {
        Meters, Centimeters, Millimeters, Feet, Inches, Yards, Kilometers, Miles, Micrometers, Mils, Microinches
    }

    [Flags]
    public enum PrimitiveTypes
    {
        None = 0,
        Triangles = 1,
        Lines = 2,
        Points = 4,
        SnapPoints = 8
    }
}

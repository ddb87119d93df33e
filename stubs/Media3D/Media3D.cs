// Stand-in for WPF's System.Windows.Media.Media3D (PresentationCore, which Mono does not ship):
// the 3-D math types and members this product calls, with WPF's meaning (row vectors, translation in
// OffsetX/Y/Z, default(Matrix3D) is the identity).
using System;
using System.Globalization;
using System.Linq;

namespace System.Windows.Media.Media3D
{
    public struct Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double LengthSquared => X * X + Y * Y + Z * Z;
        public double Length => Math.Sqrt(LengthSquared);

        public void Normalize()
        {
            // Divides straight by Length, unlike WPF, which first scales by the largest absolute
            // component; here components of about 1e155 or more overflow the squared length to
            // infinity and the vector becomes zeros.
            double length = Length;
            X /= length; Y /= length; Z /= length;
        }

        public static double DotProduct(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3D CrossProduct(Vector3D a, Vector3D b) =>
            new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3D Multiply(double s, Vector3D v) => v * s;

        public static Vector3D operator *(Vector3D v, double s) => new Vector3D(v.X * s, v.Y * s, v.Z * s);
        public static Vector3D operator *(double s, Vector3D v) => v * s;
        public static Vector3D operator /(Vector3D v, double s) => new Vector3D(v.X / s, v.Y / s, v.Z / s);
        public static explicit operator Point3D(Vector3D v) => new Point3D(v.X, v.Y, v.Z);

        public static bool operator ==(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);
        public override bool Equals(object o) => o is Vector3D v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => Media3DFormat.Triple(X, Y, Z);
    }

    public struct Point3D
    {
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3D Add(Point3D p, Vector3D v) => p + v;
        public static Vector3D Subtract(Point3D a, Point3D b) => a - b;

        public static Point3D operator +(Point3D p, Vector3D v) => new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3D operator -(Point3D p, Vector3D v) => new Point3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static explicit operator Vector3D(Point3D p) => new Vector3D(p.X, p.Y, p.Z);

        public static bool operator ==(Point3D a, Point3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3D a, Point3D b) => !(a == b);
        public override bool Equals(object o) => o is Point3D p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => Media3DFormat.Triple(X, Y, Z);
    }

    public struct Quaternion
    {
        public Quaternion(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; mInit = true; }

        /// <summary>Rotation of angleInDegrees about axis.</summary>
        public Quaternion(Vector3D axis, double angleInDegrees)
        {
            // A zero axis is not rejected here: Normalize divides by a zero length and every
            // component becomes NaN, unlike WPF, which throws InvalidOperationException for a zero
            // axis.
            axis.Normalize();
            double half = angleInDegrees * Math.PI / 360.0;
            double s = Math.Sin(half);
            X = axis.X * s; Y = axis.Y * s; Z = axis.Z * s; W = Math.Cos(half);
            mInit = true;
        }

        private bool mInit;
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get => mInit ? mW : 1.0; set { mW = value; mInit = true; } }
        private double mW;

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);
    }

    /// <summary>4x4 matrix, row-vector convention; default(Matrix3D) is the identity.</summary>
    public struct Matrix3D
    {
        // Values are kept as differences from the identity so that default(Matrix3D) is the identity.
        private double d11, m12, m13, m14, m21, d22, m23, m24, m31, m32, d33, m34, ox, oy, oz, d44;

        public Matrix3D(double m11, double m12, double m13, double m14,
                        double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34,
                        double offsetX, double offsetY, double offsetZ, double m44)
        {
            d11 = m11 - 1; this.m12 = m12; this.m13 = m13; this.m14 = m14;
            this.m21 = m21; d22 = m22 - 1; this.m23 = m23; this.m24 = m24;
            this.m31 = m31; this.m32 = m32; d33 = m33 - 1; this.m34 = m34;
            ox = offsetX; oy = offsetY; oz = offsetZ; d44 = m44 - 1;
        }

        public static Matrix3D Identity => default(Matrix3D);

        public double M11 { get => d11 + 1; set => d11 = value - 1; }
        public double M12 { get => m12; set => m12 = value; }
        public double M13 { get => m13; set => m13 = value; }
        public double M14 { get => m14; set => m14 = value; }
        public double M21 { get => m21; set => m21 = value; }
        public double M22 { get => d22 + 1; set => d22 = value - 1; }
        public double M23 { get => m23; set => m23 = value; }
        public double M24 { get => m24; set => m24 = value; }
        public double M31 { get => m31; set => m31 = value; }
        public double M32 { get => m32; set => m32 = value; }
        public double M33 { get => d33 + 1; set => d33 = value - 1; }
        public double M34 { get => m34; set => m34 = value; }
        public double OffsetX { get => ox; set => ox = value; }
        public double OffsetY { get => oy; set => oy = value; }
        public double OffsetZ { get => oz; set => oz = value; }
        public double M44 { get => d44 + 1; set => d44 = value - 1; }

        public bool IsIdentity => this == Identity;
        public bool IsAffine => m14 == 0 && m24 == 0 && m34 == 0 && d44 == 0;

        private double[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44 };
        private static Matrix3D FromArray(double[] a) => new Matrix3D(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);

        public static Matrix3D Multiply(Matrix3D a, Matrix3D b)
        {
            double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return FromArray(r);
        }

        public static Matrix3D operator *(Matrix3D a, Matrix3D b) => Multiply(a, b);

        public void Translate(Vector3D offset)
        {
            this = this * new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, offset.X, offset.Y, offset.Z, 1);
        }

        public void Rotate(Quaternion q) { this = this * RotationOf(q); }

        internal static Matrix3D RotationOf(Quaternion q)
        {
            double x = q.X, y = q.Y, z = q.Z, w = q.W;
            return new Matrix3D(
                1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y), 0,
                2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x), 0,
                2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y), 0,
                0, 0, 0, 1);
        }

        public Point3D Transform(Point3D p)
        {
            double x = p.X * M11 + p.Y * M21 + p.Z * M31 + OffsetX;
            double y = p.X * M12 + p.Y * M22 + p.Z * M32 + OffsetY;
            double z = p.X * M13 + p.Y * M23 + p.Z * M33 + OffsetZ;
            if (!IsAffine)
            {
                double w = p.X * M14 + p.Y * M24 + p.Z * M34 + M44;
                x /= w; y /= w; z /= w;
            }
            return new Point3D(x, y, z);
        }

        /// <summary>Vectors ignore the translation.</summary>
        public Vector3D Transform(Vector3D v) => new Vector3D(
            v.X * M11 + v.Y * M21 + v.Z * M31,
            v.X * M12 + v.Y * M22 + v.Z * M32,
            v.X * M13 + v.Y * M23 + v.Z * M33);

        public void Invert()
        {
            double[] inv;
            if (Math.Abs(Inverse(out inv)) <= double.Epsilon)
            {
                throw new InvalidOperationException("Matrix3D is not invertible.");
            }
            this = FromArray(inv);
        }

        // Cofactor expansion; returns the determinant and the inverse (when the determinant is not 0).
        private double Inverse(out double[] inv)
        {
            double[] m = ToArray();
            inv = new double[16];
            inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
            inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
            inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
            inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
            inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
            inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
            inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
            inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
            inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
            inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
            inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
            inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
            inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
            inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
            inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
            inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
            double det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
            if (det != 0)
            {
                for (int i = 0; i < 16; i++) inv[i] /= det;
            }
            return det;
        }

        public static bool operator ==(Matrix3D a, Matrix3D b)
        {
            double[] x = a.ToArray(), y = b.ToArray();
            for (int i = 0; i < 16; i++) if (x[i] != y[i]) return false;
            return true;
        }

        public static bool operator !=(Matrix3D a, Matrix3D b) => !(a == b);
        public override bool Equals(object o) => o is Matrix3D m && this == m;
        public override int GetHashCode() => ToArray().Aggregate(0, (h, v) => h * 31 + v.GetHashCode());
        /// <summary>
        /// Numbers use the invariant culture and are always joined by commas, unlike WPF, which
        /// formats with the current culture and switches the separator to a semicolon when that
        /// culture's decimal separator is a comma.
        /// </summary>
        public override string ToString() => IsIdentity ? "Identity" : string.Join(",", Array.ConvertAll(ToArray(), v => v.ToString(CultureInfo.InvariantCulture)));
    }

    public abstract class Rotation3D
    {
        internal abstract Quaternion Quaternion { get; }
    }

    public class AxisAngleRotation3D : Rotation3D
    {
        public AxisAngleRotation3D(Vector3D axis, double angle) { Axis = axis; Angle = angle; }

        public Vector3D Axis { get; set; }
        public double Angle { get; set; }

        internal override Quaternion Quaternion => Angle == 0 ? Quaternion.Identity : new Quaternion(Axis, Angle);
    }

    public abstract class Transform3D
    {
        public abstract Matrix3D Value { get; }
        public Vector3D Transform(Vector3D v) => Value.Transform(v);
    }

    public class RotateTransform3D : Transform3D
    {
        public RotateTransform3D(Rotation3D rotation) { Rotation = rotation; }

        public Rotation3D Rotation { get; set; }

        /// <summary>
        /// This stub has no CenterX, CenterY or CenterZ, so the rotation is always about the
        /// origin, which is also WPF's default center.
        /// </summary>
        public override Matrix3D Value => Matrix3D.RotationOf(Rotation.Quaternion);
    }

    public class TranslateTransform3D : Transform3D
    {
        public TranslateTransform3D(double offsetX, double offsetY, double offsetZ) { OffsetX = offsetX; OffsetY = offsetY; OffsetZ = offsetZ; }

        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }

        public override Matrix3D Value => new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, OffsetX, OffsetY, OffsetZ, 1);
    }

    internal static class Media3DFormat
    {
        /// <summary>
        /// Numbers use the current culture but are always joined by commas, unlike WPF, which uses
        /// a semicolon when the current culture's decimal separator is a comma.
        /// </summary>
        internal static string Triple(double x, double y, double z) =>
            string.Format(CultureInfo.CurrentCulture, "{0},{1},{2}", x, y, z);
    }
}

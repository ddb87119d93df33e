using System;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>
    /// Euler angles in radians and their rotation: Alpha about X first, then Beta about Y, then
    /// Gamma about Z, all about the fixed global axes (row vectors: Rotation = Rx · Ry · Rz).
    /// </summary>
    public static class MELROZOEulerAngles
    {
        public interface I
        {
            double? Alpha { get; }
            double? Beta { get; }
            double? Gamma { get; }
            Matrix3D? Rotation { get; }
        }

        public static I Create(double iAlpha, double iBeta, double iGamma)
        {
            return new Concrete(iAlpha, iBeta, iGamma);
        }

        private class Concrete : I
        {
            public Concrete(double iAlpha, double iBeta, double iGamma)
            {
                Alpha = iAlpha;
                Beta = iBeta;
                Gamma = iGamma;
                double ca = Math.Cos(iAlpha), sa = Math.Sin(iAlpha);
                double cb = Math.Cos(iBeta), sb = Math.Sin(iBeta);
                double cg = Math.Cos(iGamma), sg = Math.Sin(iGamma);
                Rotation = new Matrix3D(
                    cg * cb, sg * cb, -sb, 0,
                    cg * sb * sa - sg * ca, sg * sb * sa + cg * ca, cb * sa, 0,
                    cg * sb * ca + sg * sa, sg * sb * ca - cg * sa, cb * ca, 0,
                    0, 0, 0, 1);
            }

            public double? Alpha { get; }
            public double? Beta { get; }
            public double? Gamma { get; }
            public Matrix3D? Rotation { get; }
        }
    }
}

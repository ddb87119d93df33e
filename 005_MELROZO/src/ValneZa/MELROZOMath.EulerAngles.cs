using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    public static partial class MELROZOMath
    {
        private const double ROTATION_TOLERANCE = 1e-6;

        /// <summary>
        /// The Euler angles of the rotation part of iTransform (its translation is ignored). False
        /// when that part is no rotation (axes not of unit length and perpendicular, or mirrored).
        /// </summary>
        public static bool TryCalculateEulerAngles(Matrix3D iTransform, out MELROZOEulerAngles.I oEulerAngles)
        {
            oEulerAngles = null;
            var x = new Vector3D(iTransform.M11, iTransform.M12, iTransform.M13);
            var y = new Vector3D(iTransform.M21, iTransform.M22, iTransform.M23);
            var z = new Vector3D(iTransform.M31, iTransform.M32, iTransform.M33);
            if (Math.Abs(x.Length - 1) > ROTATION_TOLERANCE || Math.Abs(y.Length - 1) > ROTATION_TOLERANCE || Math.Abs(z.Length - 1) > ROTATION_TOLERANCE
                || Math.Abs(Vector3D.DotProduct(x, y)) > ROTATION_TOLERANCE || Math.Abs(Vector3D.DotProduct(Vector3D.CrossProduct(x, y), z) - 1) > ROTATION_TOLERANCE)
            {
                return false;
            }
            double sinBeta = Math.Max(-1, Math.Min(1, -iTransform.M13));
            double beta = Math.Asin(sinBeta);
            double alpha, gamma;
            if (Math.Abs(Math.Cos(beta)) > ROTATION_TOLERANCE)
            {
                alpha = Math.Atan2(iTransform.M23, iTransform.M33);
                gamma = Math.Atan2(iTransform.M12, iTransform.M11);
            }
            else
            {
                // Beta is ±90°: only alpha ∓ gamma is defined; gamma is taken as 0.
                alpha = Math.Atan2(sinBeta * iTransform.M21, iTransform.M22);
                gamma = 0;
            }
            oEulerAngles = MELROZOEulerAngles.Create(alpha, beta, gamma);
            return true;
        }

        /// <summary>The rotation of the three Euler angles in iAngles (alpha, beta, gamma); false unless there are three.</summary>
        public static bool TryCalculateRotationMatrixFromEulerAngles(List<double> iAngles, out MELROZOEulerAngles.I oEulerAngles)
        {
            oEulerAngles = null;
            if (iAngles == null || iAngles.Count != 3)
            {
                return false;
            }
            oEulerAngles = MELROZOEulerAngles.Create(iAngles[0], iAngles[1], iAngles[2]);
            return true;
        }
    }
}

using System;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    public partial class OrientedBoundingBox
    {
        /// <summary>
        /// True when the oriented box and the axis-aligned box overlap (touching counts), by the
        /// separating-axis test: the two boxes are apart exactly when their projections on one of
        /// the boxes' axes, or on a cross product of two of them, do not overlap.
        /// </summary>
        public static bool Intersect(OrientedBoundingBox iOrientedBox, BoundingBox iBox)
        {
            Vector3D half = (iOrientedBox.mBox.Max - iOrientedBox.mBox.Min) / 2;
            Matrix3D toWorld = iOrientedBox.mBoxToWorld;
            Vector3D[] a =
            {
                toWorld.Transform(new Vector3D(half.X, 0, 0)),
                toWorld.Transform(new Vector3D(0, half.Y, 0)),
                toWorld.Transform(new Vector3D(0, 0, half.Z)),
            };
            Vector3D otherHalf = (iBox.Max - iBox.Min) / 2;
            Vector3D[] b = { new Vector3D(otherHalf.X, 0, 0), new Vector3D(0, otherHalf.Y, 0), new Vector3D(0, 0, otherHalf.Z) };
            Vector3D distance = iBox.GetCenter() - toWorld.Transform(iOrientedBox.mBox.GetCenter());

            Vector3D[] unitB = { new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1) };
            for (int i = 0; i < 3; i++)
            {
                if (IsSeparatingAxis(a[i], a, b, distance) || IsSeparatingAxis(unitB[i], a, b, distance))
                {
                    return false;
                }
                for (int j = 0; j < 3; j++)
                {
                    if (IsSeparatingAxis(Vector3D.CrossProduct(a[i], unitB[j]), a, b, distance))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool IsSeparatingAxis(Vector3D iAxis, Vector3D[] iHalfAxes1, Vector3D[] iHalfAxes2, Vector3D iDistance)
        {
            if (iAxis.LengthSquared < 1e-18)
            {
                return false;
            }
            double radius = 0;
            foreach (Vector3D halfAxis in iHalfAxes1)
                radius += Math.Abs(Vector3D.DotProduct(halfAxis, iAxis));
            foreach (Vector3D halfAxis in iHalfAxes2)
                radius += Math.Abs(Vector3D.DotProduct(halfAxis, iAxis));
            return Math.Abs(Vector3D.DotProduct(iDistance, iAxis)) > radius;
        }
    }
}

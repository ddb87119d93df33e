using System;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>An axis-aligned box; Min holds the smallest and Max the largest coordinates.</summary>
    public partial class BoundingBox
    {
        public Point3D Min { get; private set; }
        public Point3D Max { get; private set; }

        public BoundingBox(Point3D iCorner1, Point3D iCorner2)
        {
            Min = new Point3D(Math.Min(iCorner1.X, iCorner2.X), Math.Min(iCorner1.Y, iCorner2.Y), Math.Min(iCorner1.Z, iCorner2.Z));
            Max = new Point3D(Math.Max(iCorner1.X, iCorner2.X), Math.Max(iCorner1.Y, iCorner2.Y), Math.Max(iCorner1.Z, iCorner2.Z));
        }

        public Point3D GetCenter()
        {
            return new Point3D((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        }

        /// <summary>A new box, iDistance larger on every side.</summary>
        public BoundingBox GrowBoundsBy(double iDistance)
        {
            Vector3D grow = new Vector3D(iDistance, iDistance, iDistance);
            return new BoundingBox(Min - grow, Max + grow);
        }

        /// <summary>True for points inside or on the faces.</summary>
        public bool Contains(Point3D iPoint)
        {
            return Min.X <= iPoint.X && iPoint.X <= Max.X
                && Min.Y <= iPoint.Y && iPoint.Y <= Max.Y
                && Min.Z <= iPoint.Z && iPoint.Z <= Max.Z;
        }
    }
}

/*
 * Adds a constructor that copies two Point corners into Point3D values, and lists the eight
 * corners of the box.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    public partial class BoundingBox
    {
        public BoundingBox(Point iCorner1, Point iCorner2)
            : this(new Point3D(iCorner1.X, iCorner1.Y, iCorner1.Z), new Point3D(iCorner2.X, iCorner2.Y, iCorner2.Z))
        {
        }

        /// <summary>The eight corners.</summary>
        public List<Point3D> GetCornerPoints()
        {
            var corners = new List<Point3D>();
            // The nested loops vary z fastest, then y, then x, so index 0 is Min, index 1 is
            // (Min.X, Min.Y, Max.Z) and index 7 is Max.
            foreach (double x in new[] { Min.X, Max.X })
                foreach (double y in new[] { Min.Y, Max.Y })
                    foreach (double z in new[] { Min.Z, Max.Z })
                        corners.Add(new Point3D(x, y, z));
            return corners;
        }
    }
}

using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    public partial class BoundingBox
    {
        /// <summary>The smallest box holding the points; with none, an empty box (Min above Max) holding nothing.</summary>
        public BoundingBox(List<Point3D> iPoints)
        {
            Min = new Point3D(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
            Max = new Point3D(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);
            foreach (Point3D p in iPoints)
            {
                Min = new Point3D(System.Math.Min(Min.X, p.X), System.Math.Min(Min.Y, p.Y), System.Math.Min(Min.Z, p.Z));
                Max = new Point3D(System.Math.Max(Max.X, p.X), System.Math.Max(Max.Y, p.Y), System.Math.Max(Max.Z, p.Z));
            }
        }

        public bool IsEmpty()
        {
            return Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z;
        }

        /// <summary>The six face planes, normals pointing out of the box.</summary>
        public List<Plane> GetBoundingPlanes()
        {
            return new List<Plane>
            {
                new Plane(new Vector3D(-1, 0, 0), Min), new Plane(new Vector3D(1, 0, 0), Max),
                new Plane(new Vector3D(0, -1, 0), Min), new Plane(new Vector3D(0, 1, 0), Max),
                new Plane(new Vector3D(0, 0, -1), Min), new Plane(new Vector3D(0, 0, 1), Max),
            };
        }

        /// <summary>A face plane: its unit normal and a point on it.</summary>
        public class Plane
        {
            private readonly Point3D mPoint;

            public Plane(Vector3D iNormal, Point3D iPoint)
            {
                Normal = iNormal;
                mPoint = iPoint;
            }

            public Vector3D Normal { get; }

            /// <summary>
            /// D of the plane equation: with iEquationEqualsZero, normal·p + D = 0 (D = -normal·point);
            /// otherwise normal·p = D.
            /// </summary>
            public double GetPlaneEquationOffset(bool iEquationEqualsZero)
            {
                double offset = Vector3D.DotProduct(Normal, (Vector3D)mPoint);
                return iEquationEqualsZero ? -offset : offset;
            }
        }
    }
}

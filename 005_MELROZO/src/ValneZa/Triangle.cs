using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>A triangle of a mesh, and what is worked out from one.</summary>
    public static partial class Triangle
    {
        public interface IRO
        {
            Point3D Vertex1 { get; }

            Point3D Vertex2 { get; }

            Point3D Vertex3 { get; }
        }

        public static IRO Create(Point3D iVertex1, Point3D iVertex2, Point3D iVertex3)
        {
            return new Concrete(iVertex1, iVertex2, iVertex3);
        }

        /// <summary>The lengths of the edges 1-2, 2-3 and 3-1.</summary>
        public static List<double> GetEdgeLengths(IRO iTriangle)
        {
            return new List<double>
            {
                (iTriangle.Vertex2 - iTriangle.Vertex1).Length,
                (iTriangle.Vertex3 - iTriangle.Vertex2).Length,
                (iTriangle.Vertex1 - iTriangle.Vertex3).Length,
            };
        }

        /// <summary>
        /// The rigid transform (row vectors) that puts triangle 1 onto triangle 2, vertex on vertex;
        /// null when either triangle has no area.
        /// </summary>
        public static Matrix3D? CalcTransformFromTriangle1ToTriangle2(IRO iTriangle1, IRO iTriangle2)
        {
            Matrix3D? frame1 = CalculateFrameToWorld(iTriangle1);
            Matrix3D? frame2 = CalculateFrameToWorld(iTriangle2);
            if (!frame1.HasValue || !frame2.HasValue)
            {
                return null;
            }
            Matrix3D worldToFrame1 = frame1.Value;
            worldToFrame1.Invert();
            return worldToFrame1 * frame2.Value;
        }

        /// <summary>The triangle's own frame: origin at vertex 1, X along edge 1-2, Z along the normal.</summary>
        private static Matrix3D? CalculateFrameToWorld(IRO iTriangle)
        {
            Vector3D x = iTriangle.Vertex2 - iTriangle.Vertex1;
            Vector3D z = Vector3D.CrossProduct(x, iTriangle.Vertex3 - iTriangle.Vertex1);
            if (x.Length < Constants.FloatingPointTolerance || z.Length < Constants.FloatingPointTolerance)
            {
                return null;
            }
            x.Normalize();
            z.Normalize();
            Vector3D y = Vector3D.CrossProduct(z, x);
            Point3D o = iTriangle.Vertex1;
            return new Matrix3D(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, o.X, o.Y, o.Z, 1);
        }

        private class Concrete : IRO
        {
            public Concrete(Point3D iVertex1, Point3D iVertex2, Point3D iVertex3)
            {
                Vertex1 = iVertex1;
                Vertex2 = iVertex2;
                Vertex3 = iVertex3;
            }

            public Point3D Vertex1 { get; }

            public Point3D Vertex2 { get; }

            public Point3D Vertex3 { get; }
        }
    }
}

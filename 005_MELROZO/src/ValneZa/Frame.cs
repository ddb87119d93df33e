using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>A coordinate frame in global coordinates: an origin and its X, Y and Z (= X × Y) axes.</summary>
    public partial class Frame
    {
        private readonly Point3D mOrigin;

        public Frame(Point3D iOrigin, Vector3D iXAxis, Vector3D iYAxis)
        {
            mOrigin = iOrigin;
            XAxis = iXAxis;
            YAxis = iYAxis;
            ZAxis = Vector3D.CrossProduct(iXAxis, iYAxis);
        }

        /// <summary>The global frame: origin 0, the unit axes.</summary>
        public static Frame Global
        {
            get { return new Frame(new Point3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)); }
        }

        public Vector3D XAxis { get; }

        public Vector3D YAxis { get; }

        public Vector3D ZAxis { get; }

        /// <summary>The transform of frame coordinates into global ones (row vectors: the axes are the rows, the origin the offset).</summary>
        public Matrix3D CalculateFrameToGlobalTransformMatrix()
        {
            return new Matrix3D(
                XAxis.X, XAxis.Y, XAxis.Z, 0,
                YAxis.X, YAxis.Y, YAxis.Z, 0,
                ZAxis.X, ZAxis.Y, ZAxis.Z, 0,
                mOrigin.X, mOrigin.Y, mOrigin.Z, 1);
        }
    }
}

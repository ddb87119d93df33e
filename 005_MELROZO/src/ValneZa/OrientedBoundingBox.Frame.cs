using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>The box's center, size and local frame in global coordinates.</summary>
    public partial class OrientedBoundingBox
    {
        /// <summary>The center of the box in global coordinates.</summary>
        public Point3D GetCenter()
        {
            return mBoxToWorld.Transform(mBox.GetCenter());
        }

        /// <summary>The box's size along its local X, Y and Z axes, in global lengths.</summary>
        public double[] GetDimensions()
        {
            Vector3D size = mBox.Max - mBox.Min;
            return new[]
            {
                size.X * mBoxToWorld.Transform(new Vector3D(1, 0, 0)).Length,
                size.Y * mBoxToWorld.Transform(new Vector3D(0, 1, 0)).Length,
                size.Z * mBoxToWorld.Transform(new Vector3D(0, 0, 1)).Length,
            };
        }

        /// <summary>The box's local frame: the placing transform's origin and its unit axes.</summary>
        public Frame LocalFrameInGlobalCoords
        {
            get
            {
                Vector3D xAxis = mBoxToWorld.Transform(new Vector3D(1, 0, 0));
                Vector3D yAxis = mBoxToWorld.Transform(new Vector3D(0, 1, 0));
                xAxis.Normalize();
                yAxis.Normalize();
                return new Frame(mBoxToWorld.Transform(new Point3D(0, 0, 0)), xAxis, yAxis);
            }
        }

        public bool IsLocalFrameInGlobalCoordinatesNull()
        {
            return LocalFrameInGlobalCoords == null;
        }
    }
}

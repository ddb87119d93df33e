using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>A box placed in the world by a transform (box frame to world).</summary>
    public partial class OrientedBoundingBox
    {
        private readonly BoundingBox mBox;
        private readonly Matrix3D mBoxToWorld;

        public OrientedBoundingBox(BoundingBox iBox, Matrix3D iBoxToWorld)
        {
            mBox = iBox;
            mBoxToWorld = iBoxToWorld;
        }

        public bool Contains(Point3D iPoint)
        {
            Matrix3D worldToBox = mBoxToWorld;
            worldToBox.Invert();
            return mBox.Contains(worldToBox.Transform(iPoint));
        }
    }
}

using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>The transform from one frame (a file's) into another (the host's).</summary>
    public static partial class FrameTransform
    {
        /// <summary>Nothing in this build reads the transform back: the object keeps it.</summary>
        public interface I
        {
        }

        public static I Create(Matrix3D iMatrix)
        {
            return new Concrete(iMatrix);
        }

        private class Concrete : I
        {
            private readonly Matrix3D mMatrix;

            public Concrete(Matrix3D iMatrix)
            {
                mMatrix = iMatrix;
            }
        }
    }
}

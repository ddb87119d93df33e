using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>The transform from one frame (a file's) into another (the host's).</summary>
    public static partial class FrameTransform
    {
        public interface I
        {
            Matrix3D GetMatrix();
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

            public Matrix3D GetMatrix()
            {
                return mMatrix;
            }
        }
    }
}

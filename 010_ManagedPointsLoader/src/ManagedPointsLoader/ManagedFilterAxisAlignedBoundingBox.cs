using System.Windows.Media.Media3D;

namespace ManagedPointsLoader
{
    /// <summary>
    /// Exposes its own mNative through the base class's GetNative.
    /// </summary>
    public class ManagedFilterAxisAlignedBoundingBox : ManagedFilterBase
    {
        private unsafe NativeFilterBase* mNative;

        /// <summary>Keeps the scan points p with iMin &lt;= iTransform.Transform(p) &lt;= iMax.</summary>
        public unsafe ManagedFilterAxisAlignedBoundingBox(Point3D iMin, Point3D iMax, Matrix3D iTransform)
        {
            // 22 doubles: min x, y, z, then max x, y, z, then the 16 matrix entries row by row,
            // with the translation in OffsetX/Y/Z.
            double* box = stackalloc double[] {
                iMin.X, iMin.Y, iMin.Z, iMax.X, iMax.Y, iMax.Z,
                iTransform.M11, iTransform.M12, iTransform.M13, iTransform.M14,
                iTransform.M21, iTransform.M22, iTransform.M23, iTransform.M24,
                iTransform.M31, iTransform.M32, iTransform.M33, iTransform.M34,
                iTransform.OffsetX, iTransform.OffsetY, iTransform.OffsetZ, iTransform.M44 };
            // 16 bytes are allocated here, and Dispose frees them with the same size.
            mNative = Module1.ConstructFilterAxisAlignedBoundingBox((NativeFilterBase*) Module1.@new(16ul), box);
        }

        protected override unsafe void Dispose(bool isDisposing)
        {
            if (mNative != null)
            {
                Module1.DestroyFilter(mNative);
                Module1.delete(mNative, 16ul);
                // Nulling makes a second Dispose a no-op.
                mNative = null;
            }
        }

        protected override unsafe NativeFilterBase* vGetNative()
        {
            return mNative;
        }
    }
}

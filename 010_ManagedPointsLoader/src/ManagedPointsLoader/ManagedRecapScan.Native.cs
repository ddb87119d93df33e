/*
 * Wraps a native ReCap scan pointer: CreateScan allocates its 64-byte block and builds it, the
 * getters copy values out through Module1, and DeleteNative destroys and frees it. The pointer is
 * null when opening failed, so IsNotNull must be checked before any getter.
 */
using System;
using System.Windows.Media.Media3D;

namespace ManagedPointsLoader
{
    public partial class ManagedRecapScan
    {
        private unsafe ManagedRecapScan(RecapScan* iNative)
        {
            mNativeRecapScan = iNative;
        }

        /// <summary>Opens the scan with this id in the file; IsNotNull is false when it cannot be opened.</summary>
        public static unsafe ManagedRecapScan CreateScan(string iFileName, string iScanSourceFileId)
        {
            // On failure ConstructRecapScan frees the block itself and returns null, so the
            // wrapper holds null rather than freed memory.
            return new ManagedRecapScan(Module1.ConstructRecapScan((RecapScan*) Module1.@new(64ul), iFileName, iScanSourceFileId));
        }

        public unsafe bool IsNotNull()
        {
            return mNativeRecapScan != null;
        }

        /// <summary>The bounds of the scan's points, in its own units.</summary>
        public unsafe ValneZa.BoundingBox GetBoundingBox()
        {
            double* minMax = stackalloc double[6];
            Module1.GetScanBounds(mNativeRecapScan, minMax);
            // Keeps the wrapper reachable until the native call has returned.
            GC.KeepAlive(this);
            return new ValneZa.BoundingBox(new Point3D(minMax[0], minMax[1], minMax[2]), new Point3D(minMax[3], minMax[4], minMax[5]));
        }

        /// <summary>The scanner's position, in the scan's own units.</summary>
        public unsafe Point3D GetScannerLocation()
        {
            double* origin = stackalloc double[3];
            Module1.GetScanOrigin(mNativeRecapScan, origin);
            GC.KeepAlive(this);
            return new Point3D(origin[0], origin[1], origin[2]);
        }

        public unsafe string GetUnitTypeInMELROZOName()
        {
            string result = Module1.GetScanUnitName(mNativeRecapScan);
            GC.KeepAlive(this);
            return result;
        }

        private unsafe void DeleteNative()
        {
            var native = mNativeRecapScan;
            if (native != null)
            {
                Module1.DestroyRecapScan(native);
                // Destroy comes first because it frees the scan's GCHandle, then the 64 bytes are
                // freed; nulling the field makes a repeat call do nothing.
                Module1.delete(native, 64ul);
                mNativeRecapScan = null;
            }
            GC.KeepAlive(this);
        }
    }
}

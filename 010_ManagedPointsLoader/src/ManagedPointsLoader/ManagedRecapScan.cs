using System;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;

namespace ManagedPointsLoader
{
    public partial class ManagedRecapScan : IDisposable
    {
        private unsafe RecapScan* mNativeRecapScan;

        private void ReleaseOnDispose()
        {
            DeleteNative();
        }
        private void ReleaseOnFinalize()
        {
            DeleteNative();
        }
        public unsafe bool IsAStructuredScan()
        {
            // No null check is made here, so the scan must hold a native object.
            var result = Module1.IsScanStructured(mNativeRecapScan);

            //Force reference to exist until now
            GC.KeepAlive(this);
            
            return result;
        }

        /// <summary>
        /// Using the returned pointer does not keep this wrapper alive; the caller must keep a
        /// reference to it.
        /// </summary>
        public unsafe RecapScan* GetNative()
        {
            return mNativeRecapScan;
        }
        
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool isDisposing)
        {
            // Both paths end in DeleteNative; isDisposing only picks the route.
            if (isDisposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

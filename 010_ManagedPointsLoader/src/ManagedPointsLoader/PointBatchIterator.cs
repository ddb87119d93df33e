using System;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;

namespace ManagedPointsLoader
{
    public partial class PointBatchIterator : IDisposable
    {
        private unsafe NativePointBatchIterator* mNative;

        /// <summary>
        /// The pointer is stored as given; a null pointer is accepted and makes IsOpen report
        /// false.
        /// </summary>
        public unsafe PointBatchIterator(NativePointBatchIterator* iNative)
        {
            mNative = iNative;
        }

        //############ private area

        private void ReleaseOnDispose()
        {
            DeleteNative();
        }

        private void ReleaseOnFinalize()
        {
            DeleteNative();
        }

        public unsafe bool IsOpen()
        {
            bool result = false;
            // Read once into a local so the null check and the call see the same pointer.
            var native = mNative;
            if (native != null)
                result = Module1.IsIteratorOpen(native);

            //Force reference to exist until now
            GC.KeepAlive(this);
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool isDisposing)
        {
            // Both branches release the native iterator through DeleteNative.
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

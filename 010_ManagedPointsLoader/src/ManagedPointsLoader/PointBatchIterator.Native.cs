/*
 * Pulls filtered point batches from the native iterator and releases it; DeleteNative closes and
 * frees the cursor, then frees the 16 bytes, leaving the filter, which the iterator does not own.
 */
using System;

namespace ManagedPointsLoader
{
    public partial class PointBatchIterator
    {
        /// <summary>The next batch of filtered points; null when the scan turns out corrupt.</summary>
        public unsafe ManagedPointNodeCollection GetNextBatch()
        {
            NativePointNodeCollection* batch = Module1.GetNextBatch(mNative);
            GC.KeepAlive(this);
            // A null batch means the iterator has already closed.
            return batch == null ? null : new ManagedPointNodeCollection(batch);
        }

        private unsafe void DeleteNative()
        {
            var native = mNative;
            if (native != null)
            {
                Module1.DestroyPointBatchIterator(native);
                Module1.delete(native, 16ul);
                mNative = null;
            }
            GC.KeepAlive(this);
        }
    }
}

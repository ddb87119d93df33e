namespace ManagedPointsLoader
{
    /// <summary>
    /// Holds no native pointer and is not disposable.
    /// </summary>
    public class ManagedRecapReader
    {
        /// <summary>Iterates the scan's points that the filter (null: none) keeps, up to iBatchSize per batch.</summary>
        public static unsafe PointBatchIterator CreatePointIterator(ManagedRecapScan iScan, ManagedFilterBase iFilter, int iBatchSize)
        {
            NativePointBatchIterator* iterator = Module1.CreatePointIterator(
                (NativePointBatchIterator*) Module1.@new(16ul), iScan.GetNative(), iFilter == null ? null : iFilter.GetNative(), iBatchSize);
            System.GC.KeepAlive(iScan);
            return new PointBatchIterator(iterator);
        }
    }
}

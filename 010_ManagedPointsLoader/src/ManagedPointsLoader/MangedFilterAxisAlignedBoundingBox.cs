namespace ManagedPointsLoader
{
    /// <summary>
    /// Exposes its own mNative through the base class's GetNative.
    /// </summary>
    public class MangedFilterAxisAlignedBoundingBox : ManagedFilterBase
    {
        private unsafe NativeFilterBase* mNative;

        protected override unsafe NativeFilterBase* vGetNative()
        {
            return mNative;
        }
    }
}

namespace ValneZa
{
    /// <summary>A point set with a known box; the points come from vGetPointSetLoaded.</summary>
    public abstract class HostPointSetBase : IHostPointSet
    {
        protected HostPointSetBase(BoundingBox iBoundingBox)
        {
            BoundingBox = iBoundingBox;
        }

        public BoundingBox BoundingBox { get; }

        public PointSetLoaded.Iterator.IRO GetPointSetLoaded()
        {
            return vGetPointSetLoaded();
        }

        protected abstract PointSetLoaded.Iterator.IRO vGetPointSetLoaded();
    }
}

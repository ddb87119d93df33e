namespace ValneZa
{
    /// <summary>A set of a scan's points, loaded on demand.</summary>
    public interface IHostPointSet
    {
        BoundingBox BoundingBox { get; }

        PointSetLoaded.Iterator.IRO GetPointSetLoaded();
    }
}

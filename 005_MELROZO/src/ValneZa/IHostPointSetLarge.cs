namespace ValneZa
{
    /// <summary>A point set too large to load at once: its points are read in batches.</summary>
    public interface IHostPointSetLarge : IHostPointSet
    {
        /// <summary>True when the set holds no points (its box was made from none).</summary>
        bool IsEmpty();
    }
}

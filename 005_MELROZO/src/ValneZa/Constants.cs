namespace ValneZa
{
    public static partial class Constants
    {
        /// <summary>Below this, two doubles count as equal.</summary>
        public const double FloatingPointTolerance = 1e-9;
    }
}

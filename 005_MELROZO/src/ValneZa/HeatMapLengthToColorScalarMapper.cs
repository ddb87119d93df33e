namespace ValneZa
{
    /// <summary>Maps a distance (length) to a heat-map colour.</summary>
    public static partial class HeatMapLengthToColorScalarMapper
    {
        public interface IRO
        {
        }
    }
}

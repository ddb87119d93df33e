namespace ValneZa.Messages
{
    /// <summary>How scan points are loaded.</summary>
    public partial class LoadOptions
    {
        /// <summary>Normals are read and kept with the points.</summary>
        public const bool StoreNormals = true;
    }
}

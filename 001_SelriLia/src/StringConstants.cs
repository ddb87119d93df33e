namespace SelriLia
{
    /// <summary>
    /// Constants are compiled into callers, so changing a value needs the referencing assemblies
    /// rebuilt.
    /// </summary>
    public static class StringConstants
    {
        /// <summary> Leica Verity's name</summary>
        public const string LEICA_VERITY_NAME = "Verity powered by JetStream";
    }
}

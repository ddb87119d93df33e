namespace ValneZa
{
    /// <summary>Names the host applications whose element information a lookup keeps.</summary>
    public static class HostIdentifier
    {
        public static readonly string sNavisworksHostIdentifier = "Navisworks";
    }
}

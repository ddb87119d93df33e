namespace RecapBridge
{
    /// <summary>
    /// The ReCap bridge's entry point: the loader calls it behind the licence, and it registers the
    /// ReCap importer (NavisWorksServices.HostElementImporterRecap) with the core's importer manager.
    /// </summary>
    public static class DllMain
    {
        public static void Initialize()
        {
            NavisWorksServices.HostElementImporterRecap.Initialize();
        }
    }
}

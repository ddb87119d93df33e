/*
 * Runs the Leica importer setup once: the static constructor runs before DllMain is first used,
 * and it calls HostElementImporterLeica.Initialize.
 */
namespace LeicaBridge
{
    /// <summary>
    /// An entry point for initializing MELROZOEngine.
    /// </summary>
    public static class DllMain
    {
        ///////////////////////////////////////////////////////////////////////////////
        static DllMain()
        {
            HostElementImporterLeica.Initialize();
        }
        
        ///////////////////////////////////////////////////////////////////////////////
        public static void Initialize()
        {
            // Has no body; calling it only makes sure the static constructor above has run.
            ;
        }
    }
}

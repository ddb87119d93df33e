 
namespace ValneZa
{
    /// <summary>
    /// Common DLL Entry Point for ValneZa and Logging
    /// </summary>
    public static class DllMain
    {
        /// <summary>
        /// Just for safety
        /// </summary>
        public static bool safetyVariableToMakeSureOptimizerGoesThroughThisClass;
        /// <summary>
        /// Init
        /// </summary>
        public static void Initialize()
        {
            // The static field is only ever assigned here, so calling Initialize has no effect
            // beyond setting it to true.
            safetyVariableToMakeSureOptimizerGoesThroughThisClass = true;
        }
     
    }
}

/*
 * Calling the empty Initialize runs the static constructor once, which initializes the three
 * tracker bridges.
 */
namespace FieldBridge
{
    public static class DllMain
    {
        public static void Initialize()
        {

        }

        static DllMain()
        {
            B360Field.Initialize();
            BIMTrack.Initialize();
            Procore.Initialize();
        }
    }
}

namespace CollageWebBridge
{
    /// <summary>
    /// The CollageWebBridge module is not part of this product's code: its entry point only has to be there
    /// for the loader to call, and does nothing.
    /// </summary>
    public static class DllMain
    {
        public static void Initialize()
        {
        }
    }
}

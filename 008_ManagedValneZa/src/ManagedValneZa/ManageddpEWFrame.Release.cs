/*
 * Frees the frame's native dpEWFrame memory once; clearing the pointer makes later calls do
 * nothing.
 */
using System;

namespace ManagedValneZa
{
    public partial class ManageddpEWFrame
    {
        private unsafe void ReleaseNativeFrame()
        {
            if (this.mNativeFrame != null)
            {
                Module1.delete((void*) this.mNativeFrame, (ulong) sizeof(dpEWFrame));
                this.mNativeFrame = null;
            }
            // Keeps this object reachable until the native free has finished.
            GC.KeepAlive(this);
        }
    }
}

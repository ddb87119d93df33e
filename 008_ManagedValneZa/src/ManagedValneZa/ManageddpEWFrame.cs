/*
 * Disposable wrapper around a native frame pointer. Disposing releases that frame through
 * ReleaseNativeFrame, and Dispose() also suppresses finalization.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using std;

namespace ManagedValneZa
{
    public partial class ManageddpEWFrame : IDisposable
    {
        private unsafe dpEWFrame* mNativeFrame;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the native frame, so Dispose(true) and Dispose(false) free it
            // the same way.
            if (disposing)
            {
                ReleaseNativeFrame();
            }
            else
            {
                ReleaseNativeFrame();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

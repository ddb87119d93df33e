/*
 * Disposable wrapper that owns a native command-process logger pointer. Both dispose paths call
 * ReleaseNativeLogger, which destroys the logger, frees its 40-byte block and nulls the field, so
 * a second dispose finds null and does nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public class ManagedCommandProcessLogger : IDisposable
    {
        private unsafe MELROZOCommandProcessLogger* mNativeLogger;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNativeLogger();
            }
            else
            {
                ReleaseNativeLogger();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe void ReleaseNativeLogger()
        {
            MELROZOCommandProcessLogger* logger;
            logger = this.mNativeLogger;
            if (logger != null)
            {
                Module1.DestroyCommandProcessLogger(logger);
                Module1.delete((void*) logger, 40ul);
                this.mNativeLogger = null;
            }
            // GC.KeepAlive keeps this wrapper reachable until the native calls above have
            // returned.
            GC.KeepAlive(this);
        }
    }
}

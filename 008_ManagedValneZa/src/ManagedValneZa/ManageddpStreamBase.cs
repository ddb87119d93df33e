/*
 * Abstract base for the stream wrappers, holding one native dpStream pointer that a derived class
 * sets through the constructor or SetStream. Dispose(true) goes through DisposeNativeStream and
 * Dispose(false) calls ReleaseNativeStream directly, so both paths end in ReleaseNativeStream.
 */
namespace ManagedValneZa
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public abstract partial class ManageddpStreamBase : IDisposable
    {
        private unsafe dpStream* mNativeStream;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeNativeStream();
            }
            else
            {
                ReleaseNativeStream();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void DisposeNativeStream()
        {
            this.ReleaseNativeStream();
        }

        protected unsafe ManageddpStreamBase(dpStream* iStream)
        {
            this.mNativeStream = iStream;
        }

        /// <summary>
        /// Starts with no stream, so a derived class can set one later with SetStream.
        /// </summary>
        protected unsafe ManageddpStreamBase()
        {
            this.mNativeStream = null;
        }

        /// <summary>
        /// Overwrites the held pointer; any pointer held before is not released by this method.
        /// </summary>
        protected unsafe void SetStream(dpStream* iStream)
        {
            this.mNativeStream = iStream;
        }
    }
}

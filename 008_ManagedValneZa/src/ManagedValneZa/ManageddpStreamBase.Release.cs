namespace ManagedValneZa
{
    using System;

    public abstract partial class ManageddpStreamBase
    {
        /// <summary>
        /// Destroys the dpStream part (closes the file) and frees the native stream; the derived
        /// reader or writer has already destroyed its own part.
        /// </summary>
        private unsafe void ReleaseNativeStream()
        {
            dpStream* stream = this.mNativeStream;
            if (stream != null)
            {
                Module1.DestroyStream(stream);
                Module1.delete((void*) stream, (ulong) sizeof(dpStream));
                this.mNativeStream = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>True while the stream has its file open.</summary>
        public unsafe bool IsFileOpen()
        {
            bool result = this.mNativeStream != null && Module1.IsStreamOpen(this.mNativeStream);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>The format version at the head of the file.</summary>
        public unsafe int GetFormatVersion()
        {
            int result = this.mNativeStream == null ? 0 : Module1.GetFormatVersion(this.mNativeStream);
            GC.KeepAlive(this);
            return result;
        }
    }
}

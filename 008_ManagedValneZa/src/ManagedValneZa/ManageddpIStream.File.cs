using System;

namespace ManagedValneZa
{
    public partial class ManageddpIStream
    {
        /// <summary>Opens the file and reads its format version; a missing file leaves the stream closed.</summary>
        public unsafe ManageddpIStream(string iFileName)
        {
            this.mNativeReader = Module1.ConstructInputStream((dpIStream*) Module1.@new((ulong) sizeof(dpIStream)), iFileName);
            this.SetStream((dpStream*) this.mNativeReader);
        }

        /// <summary>Destroys the reader part; the base stream closes the file and frees the memory.</summary>
        private unsafe void ReleaseNativeReader()
        {
            if (this.mNativeReader != null)
            {
                Module1.DestroyInputStream(this.mNativeReader);
                this.mNativeReader = null;
            }
            GC.KeepAlive(this);
        }

        public unsafe int ReadInt()
        {
            int result = Module1.ReadInt(this.mNativeReader);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe double ReadDouble()
        {
            double result = Module1.ReadDouble(this.mNativeReader);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe bool ReadBool()
        {
            bool result = Module1.ReadBool(this.mNativeReader);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>Null for a string written as null.</summary>
        public unsafe string ReadString()
        {
            string result = Module1.ReadString(this.mNativeReader);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe bool IsAtEndOfFile()
        {
            bool result = Module1.IsAtEndOfFile(this.mNativeReader);
            GC.KeepAlive(this);
            return result;
        }
    }
}

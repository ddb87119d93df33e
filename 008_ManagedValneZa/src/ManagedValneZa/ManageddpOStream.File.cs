using System;

namespace ManagedValneZa
{
    public partial class ManageddpOStream
    {
        /// <summary>Creates (or empties) the file and writes the format version at its head.</summary>
        public unsafe ManageddpOStream(string iFileName)
        {
            this.mNativeWriter = Module1.ConstructOutputStream((dpOStream*) Module1.@new((ulong) sizeof(dpOStream)), iFileName);
            this.SetStream((dpStream*) this.mNativeWriter);
        }

        /// <summary>Destroys the writer part (the bytes reach the file); the base stream frees the memory.</summary>
        private unsafe void ReleaseNativeWriter()
        {
            if (this.mNativeWriter != null)
            {
                Module1.DestroyOutputStream(this.mNativeWriter);
                this.mNativeWriter = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>iFlush pushes the bytes to the file at once.</summary>
        public unsafe void WriteInt(int iValue, bool iFlush)
        {
            Module1.WriteInt(this.mNativeWriter, iValue, iFlush);
            GC.KeepAlive(this);
        }

        public unsafe void WriteDouble(double iValue, bool iFlush)
        {
            Module1.WriteDouble(this.mNativeWriter, iValue, iFlush);
            GC.KeepAlive(this);
        }

        public unsafe void WriteBool(bool iValue, bool iFlush)
        {
            Module1.WriteBool(this.mNativeWriter, iValue, iFlush);
            GC.KeepAlive(this);
        }

        /// <summary>A null string is written as null and read back as null.</summary>
        public unsafe void WriteString(string iValue, bool iFlush)
        {
            Module1.WriteString(this.mNativeWriter, iValue, iFlush);
            GC.KeepAlive(this);
        }
    }
}

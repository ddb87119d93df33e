/*
 * Writer stream over a native dpOStream pointer, derived from ManageddpStreamBase. Disposal
 * releases the writer before the base stream, and each one-argument Write method forwards its
 * value to the overload of the same name, passing false as the second argument.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public partial class ManageddpOStream : ManageddpStreamBase
    {
        private unsafe dpOStream* mNativeWriter;

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally makes base.Dispose(true) run even when releasing the writer throws.
                try
                {
                    ReleaseNativeWriter();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseNativeWriter();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        public void WriteInt(int iValue)
        {
            // Each one-argument writer is shorthand for the two-argument form with false; call
            // that form directly to pass true.
            this.WriteInt(iValue, false);
        }

        public void WriteDouble(double iValue)
        {
            this.WriteDouble(iValue, false);
        }

        public void WriteBool([MarshalAs(UnmanagedType.U1)] bool iValue)
        {
            this.WriteBool(iValue, false);
        }

        public void WriteString(string iValue)
        {
            this.WriteString(iValue, false);
        }
    }
}

/*
 * Reader stream over a native dpIStream pointer, derived from ManageddpStreamBase. Its Dispose
 * override releases the reader first and then lets the base release its stream.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public partial class ManageddpIStream : ManageddpStreamBase
    {
        private unsafe dpIStream* mNativeReader;

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally makes base.Dispose run even if releasing the reader throws, and the
                // same disposing flag is passed on.
                try
                {
                    ReleaseNativeReader();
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
                    ReleaseNativeReader();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}

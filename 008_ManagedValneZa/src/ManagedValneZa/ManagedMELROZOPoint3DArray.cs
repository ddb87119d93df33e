/*
 * Disposable class whose constructor and Dispose(bool) are empty; Dispose() calls Dispose(true)
 * and then suppresses finalization, and Dispose(bool) is virtual so a subclass can override it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public class ManagedMELROZOPoint3DArray : IDisposable
    {
        public ManagedMELROZOPoint3DArray()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

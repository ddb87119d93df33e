/*
 * Owns one native int array, built in a 24-byte block by the constructor and freed by
 * ReleaseNativeArray on either dispose path. Values are appended with AddInt and read with GetSize
 * and GetIntAt, each passing the held pointer to Module1. AddIntArray swaps in an array from the
 * caller and from then on frees it itself.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public class ManagedIntArray : IDisposable
    {
        private unsafe NativeIntArray* mUnManagedIntArray;

        public unsafe ManagedIntArray()
        {
            // Raw memory comes first and the array is constructed into it below, using the same
            // 24-byte size that ReleaseNativeArray passes to delete.
            NativeIntArray* memory = (NativeIntArray*) Module1.@new(24ul);
            bool constructed = false;
            NativeIntArray* array;
            try
            {
                if (memory != null)
                {
                    array = Module1.ConstructIntArray(memory);
                }
                else
                {
                    array = null;
                }
                constructed = true;
            }
            finally
            {
                // If ConstructIntArray throws, constructed stays false and the raw block is freed here. A null
                // allocation leaves the held pointer null.
                if (!constructed)
                {
                    Module1.delete((void*) memory, 24ul);
                }
            }
            this.mUnManagedIntArray = array;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseNativeArray()
        {
            NativeIntArray* array = this.mUnManagedIntArray;
            if (array != null)
            {
                Module1.DestroyIntArray(array);
                Module1.delete((void*) array, 24ul);
                // Nulling the field makes a second release or dispose a no-op.
                this.mUnManagedIntArray = null;
            }
            GC.KeepAlive(this);
        }

        public unsafe void AddInt(int iValueToAdd)
        {
            Module1.IntArrayPushBack(this.mUnManagedIntArray, iValueToAdd);
            // GC.KeepAlive keeps this wrapper reachable until the native push has returned.
            GC.KeepAlive(this);
        }

        public unsafe void AddIntArray(NativeIntArray* iArray)
        {
            // Releases the array held so far, then holds the caller's. That array is then freed
            // by this wrapper's release.
            ReleaseNativeArray();
            this.mUnManagedIntArray = iArray;
        }

        public unsafe int GetSize()
        {
            int size = Module1.GetIntArraySize(this.mUnManagedIntArray);
            GC.KeepAlive(this);
            return size;
        }

        public unsafe int GetIntAt(int iPosition)
        {
            // Reads one element through Module1 with the caller's position passed on as given.
            int value = Module1.GetIntArrayValueAt(this.mUnManagedIntArray, iPosition);
            GC.KeepAlive(this);
            return value;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the same way, so Dispose(true) and Dispose(false) both free
            // the native array.
            if (disposing)
            {
                ReleaseNativeArray();
            }
            else
            {
                ReleaseNativeArray();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

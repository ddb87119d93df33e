/*
 * Holds a native render data collection pointer, either taken over from the caller or null, and
 * frees it on disposal. Dispose(true) goes through DestroyNativeData and Dispose(false) calls
 * ReleaseNativeData directly; both destroy the collection, free its 24-byte block and null the
 * field. GetNativeObjects hands out the raw pointer while this wrapper keeps ownership.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedValneZa;

namespace ManagedValneZa
{
    public class ManagedRenderDataCollection : IDisposable
    {
        private unsafe NativeRenderDataCollection* mDataToRender;

        /// <summary>
        /// Takes ownership, since the pointer is freed with DestroyRenderDataCollection and delete on dispose. The caller
        /// must not free it as well.
        /// </summary>
        public unsafe ManagedRenderDataCollection(NativeRenderDataCollection* iDataToRender)
        {
            this.mDataToRender = iDataToRender;
        }

        public unsafe ManagedRenderDataCollection()
        {
            this.mDataToRender = null;
        }

        private unsafe void ReleaseNativeData()
        {
            NativeRenderDataCollection* data;
            data = this.mDataToRender;
            if (data != null)
            {
                Module1.DestroyRenderDataCollection(data);
                Module1.delete((void*) data, 24ul);
                // Nulling the field makes a later release a no-op, so disposing twice does not
                // free the block twice.
                this.mDataToRender = null;
            }
            GC.KeepAlive(this);
        }

        private void DestroyNativeData()
        {
            this.ReleaseNativeData();
        }

        public unsafe NativeRenderDataCollection* GetNativeObjects()
        {
            // The pointer returned is freed when this wrapper is disposed, and it is null after
            // the parameterless constructor.
            return this.mDataToRender;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyNativeData();
            }
            else
            {
                ReleaseNativeData();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

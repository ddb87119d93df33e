/*
 * Exporter that holds a unit conversion factor given at construction and has an empty
 * Dispose(bool). ExportTo with a file name and a list of render data collections forwards to the
 * three-argument overload, passing default(ValueType), which is null, as the third argument.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using std;
using ManagedValneZa;

namespace ManagedValneZa
{
    public partial class ManagedExporter : IDisposable
    {
        private double mUnitConversion;

        public ManagedExporter(double iUnitsConversion)
        {
            // The factor is stored as given; nothing here checks its value.
            this.mUnitConversion = iUnitsConversion;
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

        public int ExportTo(string iFileName, List<ManagedRenderDataCollection> iCollection)
        {
            return this.ExportTo(iFileName, iCollection, default(ValueType));
        }
    }
}

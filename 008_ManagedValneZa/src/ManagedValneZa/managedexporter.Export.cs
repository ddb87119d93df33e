using System;
using System.Collections.Generic;

namespace ManagedValneZa
{
    public partial class ManagedExporter
    {
        /// <summary>
        /// Writes the collections' triangles to a Wavefront OBJ file, scaled by the unit conversion;
        /// gives the number of triangles written. iReserved is not read (callers pass null).
        /// </summary>
        public unsafe int ExportTo(string iFileName, List<ManagedRenderDataCollection> iCollection, ValueType iReserved)
        {
            NativeRenderDataCollection*[] natives = new NativeRenderDataCollection*[iCollection.Count];
            for (int i = 0; i < natives.Length; i++)
            {
                natives[i] = iCollection[i].GetNativeObjects();
            }
            int result = Module1.ExportRenderData(iFileName, natives, this.mUnitConversion);
            GC.KeepAlive(iCollection);
            return result;
        }
    }
}

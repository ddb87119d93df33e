using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using RecapStandIn;

/// <summary>
/// The native layer of ManagedPointsLoader, written in C# over unmanaged memory (Marshal.AllocHGlobal):
/// the ReCap scan, the box filter, the point batch iterator and the point batches. The ReCap SDK
/// under it is the stand-in in stubs/Recap; a scan and an iterator hold it through a GCHandle.
/// </summary>
internal static unsafe class Module1
{
    /// <summary>RecapScan's contents (64 bytes): the SDK scan, its bounds and structured flag.</summary>
    private struct ScanData
    {
        public IntPtr mScan;
        public fixed double mMinMax[6];
        public bool mIsStructured;
    }

    /// <summary>NativeFilterBase's contents (16 bytes): kind 1 is the axis-aligned box; the box is min, max and a Matrix3D (22 doubles).</summary>
    private struct FilterData
    {
        public long mKind;
        public double* mBox;
    }

    /// <summary>NativePointBatchIterator's contents (16 bytes): the cursor and the filter (not owned; may be null).</summary>
    private struct IteratorData
    {
        public IntPtr mCursor;
        public NativeFilterBase* mFilter;
    }

    /// <summary>NativePointNodeCollection's contents (80 bytes): N points as xyz doubles, ARGB ints and normal xyz doubles.</summary>
    private struct CollectionData
    {
        public double* mLocations;
        public int* mColors;
        public double* mNormals;
        public long mCount;
    }

    /// <summary>The SDK's point reader and the batch size; the reader is null once the iterator is closed.</summary>
    private class Cursor
    {
        public PointReader mReader;
        public int mBatchSize;
    }

    /// <summary>operator new</summary>
    internal static void* @new(ulong iSize)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)iSize);
    }

    /// <summary>sized operator delete</summary>
    internal static void delete(void* iMemory, ulong iSize)
    {
        Marshal.FreeHGlobal((IntPtr)iMemory);
    }

    //------------------------------------------------------------------ RecapScan

    /// <summary>RecapScan::RecapScan(file, scan id); null (memory freed) when the scan cannot be opened.</summary>
    internal static RecapScan* ConstructRecapScan(RecapScan* iScan, string iFileName, string iScanId)
    {
        PlainPointScan scan = PlainPointScan.Open(iFileName, iScanId);
        if (scan == null)
        {
            delete(iScan, 64ul);
            return null;
        }
        ScanData* data = (ScanData*)iScan;
        data->mScan = GCHandle.ToIntPtr(GCHandle.Alloc(scan));
        for (int i = 0; i < 3; i++)
        {
            data->mMinMax[i] = scan.Min[i];
            data->mMinMax[i + 3] = scan.Max[i];
        }
        data->mIsStructured = scan.IsStructured;
        return iScan;
    }

    /// <summary>RecapScan::~RecapScan</summary>
    internal static void DestroyRecapScan(RecapScan* iScan)
    {
        GCHandle.FromIntPtr(((ScanData*)iScan)->mScan).Free();
    }

    /// <summary>RecapScan::IsStructured</summary>
    internal static bool IsScanStructured(RecapScan* iScan)
    {
        return ((ScanData*)iScan)->mIsStructured;
    }

    /// <summary>RecapScan::GetBounds: min x, y, z then max x, y, z into oMinMax.</summary>
    internal static void GetScanBounds(RecapScan* iScan, double* oMinMax)
    {
        for (int i = 0; i < 6; i++)
            oMinMax[i] = ((ScanData*)iScan)->mMinMax[i];
    }

    /// <summary>RecapScan::GetOrigin: the scanner position x, y, z into oOrigin.</summary>
    internal static void GetScanOrigin(RecapScan* iScan, double* oOrigin)
    {
        for (int i = 0; i < 3; i++)
            oOrigin[i] = Scan(iScan).Origin[i];
    }

    /// <summary>RecapScan::GetUnitName (the SDK's names are the core's unit names)</summary>
    internal static string GetScanUnitName(RecapScan* iScan)
    {
        return Scan(iScan).UnitName;
    }

    private static PlainPointScan Scan(RecapScan* iScan)
    {
        return (PlainPointScan)GCHandle.FromIntPtr(((ScanData*)iScan)->mScan).Target;
    }

    //------------------------------------------------------------------ NativeFilterBase

    /// <summary>FilterAxisAlignedBoundingBox::FilterAxisAlignedBoundingBox(min, max, transform): copies the 22 doubles.</summary>
    internal static NativeFilterBase* ConstructFilterAxisAlignedBoundingBox(NativeFilterBase* iFilter, double* iBox)
    {
        FilterData* data = (FilterData*)iFilter;
        data->mKind = 1;
        data->mBox = (double*)@new(22 * sizeof(double));
        for (int i = 0; i < 22; i++)
            data->mBox[i] = iBox[i];
        return iFilter;
    }

    /// <summary>NativeFilterBase::~NativeFilterBase</summary>
    internal static void DestroyFilter(NativeFilterBase* iFilter)
    {
        delete(((FilterData*)iFilter)->mBox, 22 * sizeof(double));
    }

    /// <summary>True when the filter keeps the point: min &lt;= transform(p) &lt;= max (affine transform, row vectors).</summary>
    private static bool Keeps(NativeFilterBase* iFilter, ref PlainPoint iPoint)
    {
        if (iFilter == null)
            return true;
        double* box = ((FilterData*)iFilter)->mBox;
        double* m = box + 6;
        for (int i = 0; i < 3; i++)
        {
            double value = iPoint.X * m[i] + iPoint.Y * m[4 + i] + iPoint.Z * m[8 + i] + m[12 + i];
            if (value < box[i] || value > box[3 + i])
                return false;
        }
        return true;
    }

    //------------------------------------------------------------------ NativePointBatchIterator

    /// <summary>RecapReader::CreatePointIterator(scan, filter, batch size)</summary>
    internal static NativePointBatchIterator* CreatePointIterator(NativePointBatchIterator* iIterator, RecapScan* iScan, NativeFilterBase* iFilter, int iBatchSize)
    {
        IteratorData* data = (IteratorData*)iIterator;
        data->mCursor = GCHandle.ToIntPtr(GCHandle.Alloc(new Cursor { mReader = Scan(iScan).OpenPoints(), mBatchSize = iBatchSize }));
        data->mFilter = iFilter;
        return iIterator;
    }

    private static Cursor CursorOf(NativePointBatchIterator* iIterator)
    {
        return (Cursor)GCHandle.FromIntPtr(((IteratorData*)iIterator)->mCursor).Target;
    }

    private static void Close(Cursor iCursor)
    {
        if (iCursor.mReader != null)
            iCursor.mReader.Dispose();
        iCursor.mReader = null;
    }

    /// <summary>PointBatchIterator::IsOpen: false once the last batch has been read (or the scan was found corrupt).</summary>
    internal static bool IsIteratorOpen(NativePointBatchIterator* iIterator)
    {
        return CursorOf(iIterator).mReader != null;
    }

    /// <summary>
    /// PointBatchIterator::GetNextBatch: up to the batch size of the points the filter keeps; null
    /// (and the iterator closes) when the scan holds a line that is not a point of the format.
    /// </summary>
    internal static NativePointNodeCollection* GetNextBatch(NativePointBatchIterator* iIterator)
    {
        Cursor cursor = CursorOf(iIterator);
        List<PlainPoint> points = new List<PlainPoint>();
        try
        {
            PlainPoint point;
            while (cursor.mReader != null && points.Count < cursor.mBatchSize)
            {
                if (!cursor.mReader.TryReadPoint(out point))
                    Close(cursor);
                else if (Keeps(((IteratorData*)iIterator)->mFilter, ref point))
                    points.Add(point);
            }
        }
        catch (Exception e) when (e is FormatException || e is IOException)
        {
            Close(cursor);
            return null;
        }

        CollectionData* batch = (CollectionData*)@new(80ul);
        batch->mCount = points.Count;
        batch->mLocations = (double*)@new((ulong)(points.Count * 3 * sizeof(double)));
        batch->mColors = (int*)@new((ulong)(points.Count * sizeof(int)));
        batch->mNormals = (double*)@new((ulong)(points.Count * 3 * sizeof(double)));
        for (int i = 0; i < points.Count; i++)
        {
            PlainPoint p = points[i];
            batch->mLocations[3 * i] = p.X;
            batch->mLocations[3 * i + 1] = p.Y;
            batch->mLocations[3 * i + 2] = p.Z;
            batch->mColors[i] = (255 << 24) | (p.R << 16) | (p.G << 8) | p.B;
            batch->mNormals[3 * i] = p.NX;
            batch->mNormals[3 * i + 1] = p.NY;
            batch->mNormals[3 * i + 2] = p.NZ;
        }
        return (NativePointNodeCollection*)batch;
    }

    /// <summary>PointBatchIterator::~PointBatchIterator</summary>
    internal static void DestroyPointBatchIterator(NativePointBatchIterator* iIterator)
    {
        Close(CursorOf(iIterator));
        GCHandle.FromIntPtr(((IteratorData*)iIterator)->mCursor).Free();
    }

    //------------------------------------------------------------------ NativePointNodeCollection

    /// <summary>NativePointNodeCollection::~NativePointNodeCollection</summary>
    internal static void DestroyPointNodeCollection(NativePointNodeCollection* iCollection)
    {
        CollectionData* data = (CollectionData*)iCollection;
        delete(data->mLocations, 0);
        delete(data->mColors, 0);
        delete(data->mNormals, 0);
    }

    /// <summary>NativePointNodeCollection::size</summary>
    internal static int GetCollectionSize(NativePointNodeCollection* iCollection)
    {
        return (int)((CollectionData*)iCollection)->mCount;
    }

    /// <summary>NativePointNodeCollection::locations (x, y, z per point)</summary>
    internal static double* GetCollectionLocations(NativePointNodeCollection* iCollection)
    {
        return ((CollectionData*)iCollection)->mLocations;
    }

    /// <summary>NativePointNodeCollection::colors (ARGB per point)</summary>
    internal static int* GetCollectionColors(NativePointNodeCollection* iCollection)
    {
        return ((CollectionData*)iCollection)->mColors;
    }

    /// <summary>NativePointNodeCollection::normals (x, y, z per point)</summary>
    internal static double* GetCollectionNormals(NativePointNodeCollection* iCollection)
    {
        return ((CollectionData*)iCollection)->mNormals;
    }
}

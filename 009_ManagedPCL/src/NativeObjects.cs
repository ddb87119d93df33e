using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native objects the ManagedPCL wrappers hold, with their member functions. Init() makes a
// native copy of the value it is called on (new T().Init()) with Module1's allocator, and
// delete(p) releases it through the same allocator.

/// <summary>The registration engine's settings: the bounding box dimensions (x, y, z).</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct NativePCLRegistrationEngine
{
    internal fixed double mBoundingBoxDimensions[3];

    internal NativePCLRegistrationEngine* Init() { return Module1.New(this); }

    internal void delete(NativePCLRegistrationEngine* iThis) { Module1.Delete(iThis); }

    internal void SetBoundingBoxDimensions(double iX, double iY, double iZ)
    {
        mBoundingBoxDimensions[0] = iX;
        mBoundingBoxDimensions[1] = iY;
        mBoundingBoxDimensions[2] = iZ;
    }

    /// <summary>Back to the state Init() made (no bounding box).</summary>
    internal void Clear() { this = new NativePCLRegistrationEngine(); }
}

[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct RegistrationTransformGuessGenerator
{
    internal bool mDoRotationalHistogramming;

    internal RegistrationTransformGuessGenerator* Init() { return Module1.New(this); }

    internal void delete(RegistrationTransformGuessGenerator* iThis) { Module1.Delete(iThis); }

    internal void SetDoRotationalHistogramming(bool iValue) { mDoRotationalHistogramming = iValue; }
}

/// <summary>The closest-point (clash) calculator: the number of mesh points it has output (none until it calculates).</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct ClosestPointCalculator
{
    internal int mNumberOfOutputMeshPoints;

    internal ClosestPointCalculator* Init() { return Module1.New(this); }

    internal void delete(ClosestPointCalculator* iThis) { Module1.Delete(iThis); }

    internal int GetNumberOfOutputMeshPoints() { return mNumberOfOutputMeshPoints; }
}

/// <summary>Reads a registration's iteration data file: the open file (a GCHandle of a FileStream, zero when the file could not be opened).</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct NativeIterationDataReader
{
    internal IntPtr mFile;

    internal NativeIterationDataReader* Init(string iFileName)
    {
        if (File.Exists(iFileName))
            mFile = GCHandle.ToIntPtr(GCHandle.Alloc(new FileStream(iFileName, FileMode.Open, FileAccess.Read)));
        return Module1.New(this);
    }

    /// <summary>Closes the file, then releases the reader.</summary>
    internal void delete(NativeIterationDataReader* iThis)
    {
        if (mFile != IntPtr.Zero)
        {
            ((FileStream)GCHandle.FromIntPtr(mFile).Target).Dispose();
            GCHandle.FromIntPtr(mFile).Free();
        }
        Module1.Delete(iThis);
    }

    internal bool IsReadable() { return mFile != IntPtr.Zero; }
}

[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct VerityScanPointDistanceCalculator
{
    private long mData;

    internal VerityScanPointDistanceCalculator* Init() { return Module1.New(this); }

    internal void delete(VerityScanPointDistanceCalculator* iThis) { Module1.Delete(iThis); }
}

[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct ElementCachedPointReader
{
    private long mData;

    internal void delete(ElementCachedPointReader* iThis) { Module1.Delete(iThis); }
}

/// <summary>A spring between a scan point and the mesh (made by the native registration; released with delete).</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
public unsafe struct MELROZOPullSpring
{
    private double mData;

    internal void delete(MELROZOPullSpring* iThis) { Module1.Delete(iThis); }
}

/// <summary>The native registration's springs; owned by the native side.</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
public struct SpringCollectionWrapper
{
    private long mData;
}

/// <summary>A 3x3 transform in column-vector ("Ton") form, row by row.</summary>
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
public unsafe struct NativeMatrixArray
{
    internal fixed double mValues[9];
}

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native objects of ManagedValneZa. Module1 (the native layer, written in C#) allocates them
// with Marshal.AllocHGlobal (Module1.@new) and frees them with Module1.delete; a native object
// handed to a wrapper must come from the same allocator.

/// <summary>A std::vector&lt;int&gt;: first element, one past the last, end of the capacity.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
public unsafe struct NativeIntArray
{
    internal int* mBegin;
    internal int* mEnd;
    internal int* mCapacityEnd;
}

/// <summary>
/// A std::vector&lt;double&gt; of triangle corners: x, y, z of each corner, three corners per
/// triangle; the buffer comes from Marshal.AllocHGlobal.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
public unsafe struct NativeRenderDataCollection
{
    internal double* mBegin;
    internal double* mEnd;
    internal double* mCapacityEnd;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct MELROZOCommandProcessLogger
{
    private long mData;
}

/// <summary>
/// A binary file stream: the open file (a GCHandle of a FileStream, zero when no file is open) and
/// the format version read from or written to the head of the file.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct dpStream
{
    internal IntPtr mFile;
    internal int mFormatVersion;
}

/// <summary>Output stream; its dpStream part comes first, so a dpOStream* is a dpStream*.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct dpOStream
{
    internal dpStream mStream;
}

/// <summary>Input stream; its dpStream part comes first, so a dpIStream* is a dpStream*.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct dpIStream
{
    internal dpStream mStream;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct dpEWFrame
{
    private long mData;
}

namespace std
{
    /// <summary>A narrow native string: UTF-8 bytes and their count.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct NarrowString
    {
        internal byte* mData;
        internal long mLength;
    }

    /// <summary>A wide native string: UTF-16 characters and their count.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct WideString
    {
        internal char* mData;
        internal long mLength;
    }
}

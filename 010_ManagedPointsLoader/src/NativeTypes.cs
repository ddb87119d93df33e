using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size fixes the byte size of each opaque struct; the one declared field covers only its first 8
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct NativeFilterBase
{
    private long mData;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct NativePointBatchIterator
{
    private long mData;
}

/// <summary>
/// This 80 matches the size DeleteNative passes when freeing.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
public struct NativePointNodeCollection
{
    private long mData;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
[UnsafeValueType]
public struct RecapScan
{
    private long mData;
}

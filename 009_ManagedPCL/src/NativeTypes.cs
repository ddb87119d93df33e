/// <summary>
/// Declares opaque fixed-size value types that mirror native C++ classes: 24-byte vector and point
/// types and a 48-byte RegistrationProcessParameters. Each exposes only a DestroyNative method,
/// which passes the pointer to the matching Module1 destroy function.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass]
[System.Runtime.CompilerServices.UnsafeValueType]
unsafe internal struct MELROZOVector3D
{
	/// <summary>
	/// The size of 24 bytes comes from StructLayout Size, not from this single 8-byte field.
	/// </summary>
	private double mData;

	[System.Runtime.CompilerServices.SpecialName]
	public static void DestroyNative(MELROZOVector3D* iNative)
	{
		Module1.DestroyMELROZOVector3D(iNative);
		return;
	}
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass]
[System.Runtime.CompilerServices.UnsafeValueType]
unsafe public struct MELROZOPoint3D
{
	private double mData;

	[System.Runtime.CompilerServices.SpecialName]
	public static void DestroyNative(MELROZOPoint3D* iNative)
	{
		Module1.DestroyMELROZOPoint3D(iNative);
		return;
	}
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe public struct RegistrationProcessParameters
{
	/// <summary>
	/// Size=48 reserves the full native footprint, of which this long field covers just the first 8
	/// bytes.
	/// </summary>
	private long mData;

	[System.Runtime.CompilerServices.SpecialName]
	public static void DestroyNative(RegistrationProcessParameters* iNative)
	{
		Module1.DestroyRegistrationProcessParameters(iNative);
		return;
	}
}

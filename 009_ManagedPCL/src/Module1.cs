using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native layer of ManagedPCL, written in C# over unmanaged memory (Marshal.AllocHGlobal): the
/// sized allocator and the destructors of the native value types. The native objects the wrappers
/// hold (NativeObjects.cs) are created by their Init() and released by their delete(), both through
/// this allocator.
/// </summary>
internal static unsafe class Module1
{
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

    /// <summary>new T(iValue): a native copy of the value, sized by T</summary>
    internal static T* New<T>(T iValue) where T : unmanaged
    {
        T* aObject = (T*)@new((ulong)sizeof(T));
        *aObject = iValue;
        return aObject;
    }

    /// <summary>delete of a T made by New</summary>
    internal static void Delete<T>(T* iObject) where T : unmanaged
    {
        delete(iObject, (ulong)sizeof(T));
    }

    /// <summary>MELROZOVector3D::~MELROZOVector3D (three doubles, nothing to free)</summary>
    internal static void DestroyMELROZOVector3D(MELROZOVector3D* iVector)
    {
    }

    /// <summary>MELROZOPoint3D::~MELROZOPoint3D (three doubles, nothing to free)</summary>
    internal static void DestroyMELROZOPoint3D(MELROZOPoint3D* iPoint)
    {
    }

    /// <summary>RegistrationProcessParameters::~RegistrationProcessParameters (nothing here fills it, so it holds nothing to free)</summary>
    internal static void DestroyRegistrationProcessParameters(RegistrationProcessParameters* iParameters)
    {
    }
}

using System;
using System.Runtime.InteropServices;

namespace RUISDK_5_5_1
{
    /// <summary>Result codes of the native SDK calls (0 is success).</summary>
    public enum RUIResult
    {
        RUI_RESULT_OK = 0,
        result_ok = RUI_RESULT_OK,
    }

    /// <summary>States the native SDK reports through ruiGetState; the native library uses the same numbers.</summary>
    public enum RUIState
    {
        notStarted = 0,
        errorCreateArtifacts = 1,
        errorArtifactsAlreadyExist = 2,
        startedNewregRunning = 3,
        startedNewreg = 4,
        stopped = 5,
    }

    /// <summary>Native call-backs for Reach Out messages.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RUIReachOutHandlerDelegate(IntPtr arg, IntPtr width, IntPtr height, int position, IntPtr message);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RUIReachOutCloserDelegate(IntPtr arg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int RUIReachOutGetReadyForNextDelegate(IntPtr arg);
}

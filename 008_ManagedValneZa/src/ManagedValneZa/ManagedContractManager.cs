/*
 * Reads and sets native flags that switch contract checks and contract warnings on or off, and
 * registers a managed action that receives contract messages as strings. The flags are reached
 * through pointers in Module1, so a change here is seen by native code at once.
 */
namespace ManagedValneZa
{
    using std;
    using System;
    using System.Runtime.InteropServices;

    public partial class ManagedContractManager
    {
        private static Action<string> sFunctionToReportContractsTo;
        private static ReportManagedContract sMethodPassedToNative;

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool NativeContractsAreOn()
        {
            // The flag is read as one signed byte, and any nonzero value counts as on.
            return *((sbyte*) Module1.__imp_gContractChecksOn) != 0;
        }

        public static unsafe void SetNativeContractsAreOn([MarshalAs(UnmanagedType.U1)] bool iAreOn)
        {
            *Module1.__imp_gContractChecksOn = iAreOn;
        }

        public static unsafe void SetNativeContractWarningsAreOn([MarshalAs(UnmanagedType.U1)] bool iAreOn)
        {
            *Module1.__imp_gContractWarningChecksOn = iAreOn;
        }

        public static void SetContractAction(Action<string> iAction)
        {
            // The action is stored before AddActionToNativeContracts is called, and each call
            // replaces the action stored before.
            sFunctionToReportContractsTo = iAction;
            AddActionToNativeContracts();
        }

        private unsafe delegate void ReportManagedContract(NarrowString* iMessage);
    }
}

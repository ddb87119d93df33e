namespace ManagedValneZa
{
    using std;
    using System.Runtime.InteropServices;

    public partial class ManagedContractManager
    {
        /// <summary>
        /// Hands ReportContract to the native contracts; the delegate stays in a static field so the
        /// native side's pointer stays valid.
        /// </summary>
        private static unsafe void AddActionToNativeContracts()
        {
            sMethodPassedToNative = ReportContract;
            Module1.SetContractReporter(Marshal.GetFunctionPointerForDelegate(sMethodPassedToNative));
        }

        private static unsafe void ReportContract(NarrowString* iMessage)
        {
            if (sFunctionToReportContractsTo != null)
            {
                sFunctionToReportContractsTo(Module1.ToManagedString(iMessage));
            }
        }
    }
}

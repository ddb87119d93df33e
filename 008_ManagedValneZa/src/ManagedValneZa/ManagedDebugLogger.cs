/*
 * Holds a static string action and a delegate type for native wide-string messages; the
 * constructor does nothing.
 */
using System;
using std;
using ManagedValneZa;

namespace ManagedValneZa
{
    public class ManagedDebugLogger
    {
        private static Action<string> sFunctionToSendMessagesTo;
        private unsafe delegate void ReportMessage(WideString* iMessage);
        private static ReportMessage sMethodPassedToNative;

        public ManagedDebugLogger()
        {
        }
    }

}

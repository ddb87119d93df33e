/*
 * Registers a phone-home caller for the analytics SDK with a new PhoneHomeCallerManager when the
 * class is first used; the empty Initialize serves only to trigger that static constructor.
 */
using ValneZa;
using SelriLia;
using System.IO;

namespace RevulyticsBridge
{
    public static class DllMain
    {
        public static void Initialize()
        {
        }

        static DllMain()
        {
            PhoneHomeCaller.I revulyticsPhoneHomeCaller = RevulyticsPhoneHomeCaller.Create();

            PhoneHomeCallerManager phCallerManager = new PhoneHomeCallerManager();
            phCallerManager.AddPhoneHomeCaller(revulyticsPhoneHomeCaller);
        }
    }
}

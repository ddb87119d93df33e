using System.Collections.Generic;

namespace ValneZa
{
    /// <summary>
    /// Hands the licence's phone-home data to every registered caller. A bridge's DllMain registers
    /// its caller through a manager it makes and drops, so the callers are kept for the process.
    /// </summary>
    public class PhoneHomeCallerManager
    {
        private static readonly List<PhoneHomeCaller.I> sPhoneHomeCallers = new List<PhoneHomeCaller.I>();

        public void AddPhoneHomeCaller(PhoneHomeCaller.I iPhoneHomeCaller)
        {
            lock (sPhoneHomeCallers)
            {
                sPhoneHomeCallers.Add(iPhoneHomeCaller);
            }
        }

        public void PhoneHome(SelriLia.PhoneHomeData.I iLicenseInfo, string iConfigurationFilePath, Product.I iProduct)
        {
            List<PhoneHomeCaller.I> callers;
            lock (sPhoneHomeCallers)
            {
                callers = new List<PhoneHomeCaller.I>(sPhoneHomeCallers);
            }

            foreach (PhoneHomeCaller.I caller in callers)
            {
                caller.PhoneHome(iLicenseInfo, iConfigurationFilePath, iProduct);
            }
        }
    }
}

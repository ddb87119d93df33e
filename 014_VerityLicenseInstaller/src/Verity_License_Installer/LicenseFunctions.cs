using Aladdin.HASP;
using SelriLia;

namespace Verity_License_Installer
{
    /// <summary>
    /// The installer's reach outside itself: the install folder the setup wrote to the registry,
    /// and licence updates through the HASP runtime.
    /// </summary>
    public class LicenseFunctions
    {
        /// <summary>
        /// The install folder held by the value "InstallPath" under the reseller's registry key;
        /// null when the key or the value is missing.
        /// </summary>
        public string RegistryInstallPath()
        {
            return RegistryTools.GetRegistryValue(Company.Create().GetRegistryString(), "InstallPath") as string;
        }

        /// <summary>
        /// Applies a licence update file's text to the key. A refused update is logged and
        /// reported through the contracts, as the installer reports its other failures.
        /// </summary>
        public void ApplyV2C(string iV2C)
        {
            string tAcknowledge = null;
            HaspStatus tStatus = Hasp.Update(iV2C, ref tAcknowledge);
            Logger.WriteTo(" ApplyV2C status : " + tStatus.ToString());
            if (tStatus != HaspStatus.StatusOk)
            {
                CONTRACTS.Fail("v2c could not be applied");
            }
        }
    }
}

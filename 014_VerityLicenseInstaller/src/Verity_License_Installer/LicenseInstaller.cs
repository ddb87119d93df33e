/*
 * Decides whether the hardware-key encryption feature is usable and, if it is missing or expired,
 * applies the reseller's bundled V2C license update file. The company's feature id is checked
 * through SafenetHasp. An expired feature counts the same as an absent one. The V2C path is built
 * from the registry install path plus the company's relative fragment, then the file is read and
 * passed to LicenseFunctions.ApplyV2C. A missing feature id, install path or file leads to a
 * CONTRACTS.Fail call, and each step is logged.
 */
using static MELROZO.SharedCode.LicenseInfo;
using SelriLia;
using System.IO;
namespace Verity_License_Installer
{
    public class LicenseInstaller
    {
        public static void UpdateLicenseIfNecesary()
        {
            Logger.WriteTo("UpdateLicenseIfNecesary");
            Company.I tCompany = Company.Create();

            bool installLicense = false;
            {
                var tEncryptionId = tCompany.TryGetEncryptionFeatureID();
                if (tEncryptionId != null)
                {
                    Logger.WriteTo("encryption feature id : " + tEncryptionId.Value.ToString());

                    SafenetHasp tHasp = new SafenetHasp(false);
                    bool isFeatureFound = tHasp.IsFeaturePresent(tEncryptionId.Value);
                    Logger.WriteTo(" encryption Feature isFound = " + isFeatureFound.ToString());
                    if (isFeatureFound)
                    {
                        bool isFeatureExpired = tHasp.IsFeatureExpired(tEncryptionId.Value);
                        Logger.WriteTo(" encryption Feature isExpired = " + isFeatureExpired.ToString());
                        if (isFeatureExpired)
                        {
                            // An expired feature is treated as absent, which triggers the install
                            // below.
                            isFeatureFound = false;
                        }
                    }
                    Logger.WriteTo(" encryption Feature isFound = " + isFeatureFound.ToString());
                    if (!isFeatureFound)
                    {
                        installLicense = true;
                    }
                }
                else
                {
                    // With no feature id, installLicense stays false, so nothing is applied after
                    // this failure call.
                    SelriLia.CONTRACTS.Fail("no encryption feature id?");
                }
            }

            Logger.WriteTo(" encryption Feature installLicense = " + installLicense.ToString());
            if (installLicense)
            {
                var tV2C = tCompany.TryGetV2CToApply();
                // An empty or null fragment means the reseller has no bundled file, so the method
                // returns without applying or failing.
                if (!string.IsNullOrEmpty(tV2C))
                {


                    LicenseFunctions iLicenseFunctions = new LicenseFunctions();
                    string tInstallPath = iLicenseFunctions.RegistryInstallPath();
                    Logger.WriteTo(" install path : " + tInstallPath);
                    if (!string.IsNullOrEmpty(tInstallPath))
                    {
                        // Plain concatenation adds no separator, so the fragment must begin with a
                        // backslash.
                        string fullPathToV2C = tInstallPath + tV2C;
                        Logger.WriteTo(" fullPathToV2C : " + fullPathToV2C);
                        if (File.Exists(fullPathToV2C))
                        {
                            Logger.WriteTo(" fullPathToV2C : Exists");
                            // The whole file is read as text and handed to ApplyV2C in a single
                            // call.
                            var tText = File.ReadAllText(fullPathToV2C);
                            iLicenseFunctions.ApplyV2C(tText);
                        }
                        else
                        {
                            Logger.WriteTo(" fullPathToV2C : does not exist");
                            CONTRACTS.Fail("v2c file does not exist");
                        }
                    }
                    else
                    {
                        Logger.WriteTo(" v2cPath : is Invalid");
                        CONTRACTS.Fail("v2cPath is invalid");
                    }
                }
            }
        }
    }
}

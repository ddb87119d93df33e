/*
 * Looks up a license expiration date through LicensingFlagManager, trying the product feature
 * first and falling back to the core feature. Only when the product lookup returns null and both
 * features report being configured does it also consult the VerityMaintenance feature. In that
 * case it either writes the maintenance date into the caller's ref string and sets the success
 * flag, or shows an invalid-license dialog and throws. The returned value is always the product or
 * core date, never the maintenance date.
 */
using MELROZO.SharedCode;
using static MELROZO.SharedCode.LicenseInfo;
using System;
using System.Windows.Forms;

namespace Verity_License_Installer
{
    public static class LicenseExpirationDateChecker
    {
        public static I Create(int iCoreFeatureId, int iProductFeatureId)
        {
            return new Concrete(iCoreFeatureId, iProductFeatureId);
        }

        class Concrete : I
        {
            private int mCoreFeatureId;
            private int mProductFeatureId;

            public Concrete(int iCoreFeatureId, int iProductFeatureId)
            {
                mCoreFeatureId = iCoreFeatureId;
                mProductFeatureId = iProductFeatureId;
            }

            public DateTime? GetExpirationDate(ref string oDateString, ref bool oWasSuccessful)
            {
                {
                    bool isProductFeatureConfigured = false;
                    // This stays false unless the product lookup returned null, because only the
                    // fallback call assigns it. The maintenance branch below therefore needs both
                    // a null product date and a configured core feature.
                    bool isCoreFeatureConfigured = false;
                    var tLicensingFlagManager = MELROZO.SharedCode.LicensingFlagManager.Create();
                    DateTime? t = tLicensingFlagManager.GetExpirationDate(mProductFeatureId, out isProductFeatureConfigured);
                    if (t == null)
                    {
                        t = tLicensingFlagManager.GetExpirationDate(mCoreFeatureId, out isCoreFeatureConfigured);
                    }
                    if (isProductFeatureConfigured && isCoreFeatureConfigured)
                    {
                        bool isMaintenanceConfigured;
                        DateTime? maintenanceExpirationDate = tLicensingFlagManager.GetExpirationDate(LicenseInfo.Feature.VerityMaintenance.Identifier, out isMaintenanceConfigured);
                        if (isMaintenanceConfigured)
                        {
                            MessageBox.Show("This license is invalid.");
                            // A bare Exception is thrown after the dialog closes, so callers must
                            // catch it or the process ends.
                            throw new Exception();
                        }
                        // Reached only when maintenance is not reported as configured. A non-null
                        // date is still accepted and reported through the ref parameters.
                        if (maintenanceExpirationDate != null)
                        {
                            oDateString = maintenanceExpirationDate.Value.ToShortDateString();
                            oWasSuccessful = true;
                        }
                        else
                        {
                            MessageBox.Show("This license is invalid.");
                            throw new Exception();
                        }
                    }
                    // Null when neither feature has a date. The ref parameters keep the caller's
                    // values unless the maintenance branch assigned them.
                    return t;
                }
            }

        }
        public interface I
        {
            DateTime? GetExpirationDate(ref string oDateString, ref bool oWasSuccessful);
        }
    }
}

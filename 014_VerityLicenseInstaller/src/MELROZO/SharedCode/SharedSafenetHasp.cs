/*
 * Logs in to a HASP key for one feature by building a Hasp for it, hands that Hasp back through
 * the ref parameter, and returns the login status.
 */
using Aladdin.HASP;
using System;

namespace MELROZO.SharedCode
{
    internal static class SharedSafenetHasp
    {
        public static HaspStatus LoginAndReturnStatusStatus(int featureId, ref Hasp hasp)
        {
            try
            {
                HaspFeature whichFeature = HaspFeature.FromFeature(featureId);
                string encryptedKey = "VENDOR_CODE_PLACEHOLDER";

                hasp = new Hasp(whichFeature);

                HaspStatus status = hasp.Login(encryptedKey);

                return status;
            }
            catch (Exception)
            {
                // Any exception, from building the feature or Hasp or from Login, is reported as
                // AccessDenied.
                return HaspStatus.AccessDenied;
            }
        }
    }
}

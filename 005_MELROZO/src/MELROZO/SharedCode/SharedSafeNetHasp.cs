/*
 * Logs in to the HASP key for one feature and hands back both the login status and the Hasp object
 * through the ref parameter.
 */
using System;
using System.Runtime.CompilerServices;
using Aladdin.HASP;
using IxlaTorDLL.License;
using SelriLia;
using static SelriLia.LicenseChecker;
using static SelriLia.LicenseChecker.Error;
using static MELROZO.SharedCode.LicenseInfo;
using static MELROZO.SharedCode.LicenseInfo.Response;
using IxlaTorDLL.License.Checker;

namespace MELROZO.SharedCode
{
    internal static class SharedSafenetHasp
    {

        public static HaspStatus LoginAndReturnStatusStatus(int featureId, ref Hasp hasp)
        {
            // Any exception, from building the feature through login, is turned into AccessDenied,
            // and hasp then keeps whatever it held when the throw happened.
            try
            {
                HaspFeature feature = HaspFeature.FromFeature(featureId);
                string vendorCode = "<HASP_VENDOR_CODE>";


                hasp = new Hasp(feature);

                return hasp.Login(vendorCode);
            }
            catch (Exception)
            {
                // create the most frustrating error possible...
                return HaspStatus.AccessDenied;
            }
        }

    }
}

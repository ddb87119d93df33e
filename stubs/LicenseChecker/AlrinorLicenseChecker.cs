// Stand-in for the licence-server checker (IxlaTorDLL.License.Checker.AlrinorLicenseChecker), with only
// the members 005 (MELROZO) calls. It ALWAYS REFUSES: there is no licence server to ask, so the key is
// never okay (the error says the server could not be found), no feature is present (each counts as
// expired and none is perpetual), there is no expiry date, no key id and no phone-home information.
// Nothing (key, switch, date or setting) lets it pass.
using System;
using SelriLia;

namespace IxlaTorDLL.License.Checker
{
    public static class AlrinorLicenseChecker
    {
        public static LicenseChecker.I Create()
        {
            return new Concrete();
        }

        private class Concrete : LicenseChecker.I
        {
            public DateTime? GetExpirationDate(int featureId, out bool isPerpetual)
            {
                isPerpetual = false;
                return null;
            }

            public bool IsFeaturePresent(int featureId)
            {
                return false;
            }

            public bool IsFeatureExpired(int featureId)
            {
                return true;
            }

            public bool IsFeaturePerpetual(int featureId)
            {
                return false;
            }

            public bool IsKeyOkay(ref LicenseChecker.Error.I oError)
            {
                oError = new NoServerError();
                return false;
            }

            public PhoneHomeData.I GetPhoneHomeInfo()
            {
                return null;
            }

            public string GetKeyId(int featureId)
            {
                return null;
            }
        }

        /// <summary>The licence server could not be reached: a key error, never active.</summary>
        private class NoServerError : LicenseChecker.Error.I, LicenseChecker.IIsEnabledResult
        {
            public LicenseChecker.IIsEnabledResult GetResult()
            {
                return this;
            }

            public bool Equals(LicenseChecker.Error.I iOther)
            {
                return iOther is NoServerError;
            }

            public string GetDisplayString()
            {
                return GetDisplayValue() + " : " + GetDescription();
            }

            public string GetDescription()
            {
                return "The License Server could not be found.";
            }

            public string GetDisplayValue()
            {
                return "No Server";
            }

            public bool IsAKeyError()
            {
                return true;
            }

            public bool Equals(LicenseChecker.IIsEnabledResult iOtherResult)
            {
                return iOtherResult is NoServerError;
            }

            public bool IsActive()
            {
                return false;
            }
        }
    }
}

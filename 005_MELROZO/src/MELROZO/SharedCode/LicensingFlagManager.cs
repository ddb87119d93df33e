/*
 * Abstract licensing facade: each public or internal member forwards to a matching protected
 * abstract hook, so callers query features, key status, expiry and login through one type while a
 * subclass decides which key or checker answers. The base adds its own logic only for expiry
 * arithmetic, the all-features check and the null check on key ids, and Create always returns a
 * LicenseFlagManagerAlrinor, so every path ends in that class's overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Aladdin.HASP;
using IxlaTorDLL.License;
using SelriLia;
using static SelriLia.LicenseChecker;
using static SelriLia.LicenseChecker.Error;
using static MELROZO.SharedCode.LicenseInfo;
using static MELROZO.SharedCode.LicenseInfo.Response;
using ValneZa;
using IxlaTorDLL.License.Checker;

namespace MELROZO.SharedCode
{
    // Instantiate and download from this so we don't have to know behind the scenes about license keys
    //
    // This class knows about different license checking objects
    /// <summary>
    /// (Refactored for  ALRINOR)
    /// To be used by by our Qt project (NON-Alrinor dlls)
    /// </summary>
    internal abstract class LicensingFlagManager : LicenseChecker.I, LicenseChecker.IRO
    {
        /// <summary>
        /// Each hook backs exactly one wrapper below; a subclass must supply all of them except
        /// vIsFeatureExpired, which has a default.
        /// </summary>
        protected abstract bool vIsAKeyFound(int featureId, out LicenseChecker.Error.I oError);
        protected abstract bool vIsRemoteDesktopActive(int featureId);
        protected abstract void vLogin(int featureId);
        protected abstract void vLogout();
        protected abstract DateTime? vGetExpirationDate(int featureId, out bool isPertetual);
        protected abstract bool vTryGetWebCredentials(int featureId, out byte[] oCredentials);
        protected abstract string vGetKeyId(int featureId);
        protected abstract bool vIsFeaturePresent(int featureId);
        protected abstract bool vIsFeaturePerpetual(int featureId);
        protected abstract bool vAreDllsUnencypted();
        protected abstract VerityHaspData vGetDataStoredOnKey();

        protected abstract bool vIsKeyOkay(ref LicenseChecker.Error.I oError);


        protected abstract PhoneHomeData.I vGetPhoneHomeInfo();

        protected abstract bool vCheckForPermanentDateOnKey(int iMaintenenceID);
        /// <summary>
        /// Every instance is the Alrinor manager.
        /// </summary>
        public static LicensingFlagManager Create()
        {
            DebugLogger.WriteTo("using Alrinor license");

            // Callers only ever see the base type, so the concrete manager is chosen here alone.
            return new LicenseFlagManagerAlrinor();
        }
 
        internal bool IsAKeyFound(int featureId, out LicenseChecker.Error.I oError)
        {
            return vIsAKeyFound(featureId, out oError);
        }
 
        //In all licensing case this is not ok, but for mesh creation...
        internal bool IsRemoveDesktopActive(int featureId) 
        {
           return vIsRemoteDesktopActive(featureId);
        }

        public void Login(int featureId)
        {
            vLogin(featureId);
        }
        /// <summary>
        /// Logout is protected and reached from outside only through LogoutForOtherChildren, which
        /// is how the Alrinor manager logs out its inner SafeNet manager.
        /// </summary>
        protected virtual void Logout()
        {
            vLogout();
        }
       public void LogoutForOtherChildren()
       {
           Logout();
       }
        public DateTime? GetExpirationDate(int featureId, out bool isPertetual)
        {
            return vGetExpirationDate(featureId, out isPertetual);
        }
        internal bool TryGetWebCredentials(int featureId, out byte[] oCredentials)
        {
            return vTryGetWebCredentials(featureId, out oCredentials);
        }
        public string GetKeyId(int featureId)
        {
            string ret = null;

            ret = vGetKeyId(featureId);

            // A null key id is reported through CONTRACTS.Fail; if that call returns, the null
            // still goes back to the caller.
            if (ret == null)
            {
                CONTRACTS.Fail("Key to return is null.");
            }

            return ret;
        }
        public bool AreFeaturesPresent(IList<int> features)
        {
            // Starts false, so an empty list yields false; the loop stops at the first absent
            // feature, e.g. for [a, b] with a absent only a is checked.
            bool features_present = false;

            foreach (int featureId in features)
            {
                features_present = IsFeaturePresent(featureId);
                if (!features_present)
                {
                    break;
                }
            }
            return features_present;
        }
        public bool IsFeaturePresent(int featureId)
        {
               return vIsFeaturePresent(featureId);
        }
         
        public bool IsFeatureExpired(int featureId)
        {
            return vIsFeatureExpired(featureId);
        }

        /// <summary>
        /// Default rule: an absent feature counts as expired, a perpetual one never expires, and
        /// otherwise it is expired once the days left reach zero; LicenseFlagManagerAlrinor
        /// overrides this and asks its checker directly.
        /// </summary>
        protected virtual bool vIsFeatureExpired(int featureId)
        {
            bool returnIsFeatureExpired = true;
            if (!IsFeaturePresent(featureId))
            {
                return true;
            }
            if (IsFeaturePerpetual(featureId))
            {
                returnIsFeatureExpired = false;
            }
            else
            {
                // GetNumberOfDaysLeft clamps past dates to 0, so a date already passed and one
                // expiring right now both give true here.
                returnIsFeatureExpired = GetNumberOfDaysLeft(featureId) <= 0d;
            }
            return returnIsFeatureExpired;
        }
        public bool IsFeaturePerpetual(int featureId)
        {
            return vIsFeaturePerpetual(featureId);
        }
        double GetNumberOfDaysLeft(int featureId)
        {
            double retVal = 0;

            bool isPerpetual;

            DateTime? date = GetExpirationDate(featureId, out isPerpetual);
            // No date is only valid for a perpetual feature, which yields positive infinity;
            // otherwise CONTRACTS.Fail is raised and, if it returns, 0 is kept, so the feature
            // reads as expired.
            if (date.HasValue == false)
            {
                if (isPerpetual == true)
                {
                    retVal = Double.PositiveInfinity;
                }
                else
                {
                    CONTRACTS.Fail("must be pertetual");
                }
            }
            else
            {
                // The expiry date is compared with UtcNow, so it must be in UTC; an expiry 2.5
                // days ahead gives 2.5, one a day in the past gives -1 and is clamped to 0.
                TimeSpan diff = date.Value.Subtract(DateTime.UtcNow);
                retVal = diff.TotalDays;

                if (retVal < 0)
                {
                    retVal = 0;
                }
            }

            return retVal;
        }


        internal bool AreDllsUnencrypted()
        {
            return vAreDllsUnencypted();
        }
       
        public int GetNumberOfWholeDaysLeft(int featureId)
        {
            double retVal = GetNumberOfDaysLeft(featureId);

            // Fractions are dropped, so 2.9 days gives 2; the perpetual infinity cannot be cast to
            // int and is mapped to Int32.MaxValue instead.
            if (!double.IsPositiveInfinity(retVal))
            {
                return (int)Math.Floor(retVal);
            }
            else
            {
                return Int32.MaxValue;
            }
        }

        public LicensingFlagManager.VerityHaspData GetDataStoredOnKey()
        {
            return vGetDataStoredOnKey();
        }
       

       public bool IsKeyOkay(ref LicenseChecker.Error.I oError)
        {
  	        return vIsKeyOkay(ref oError);
        }
 

       public PhoneHomeData.I GetPhoneHomeInfo()
       {
           return vGetPhoneHomeInfo();
       }


       public bool CheckForPermanentDateOnKey(int iMaintenenceID)
       {
           return vCheckForPermanentDateOnKey(iMaintenenceID);
       }

        /// <summary>
        /// Holds the single date read from the key; it is set only in the constructor and exposed
        /// read-only.
        /// </summary>
        public class VerityHaspData
        {
            DateTime mDate;

            public VerityHaspData(DateTime date)
            {
                mDate = date;
            }

            public DateTime Date
            {
                get { return mDate; }
            }
        }

    }
}

/*
 * Defines an abstract licensing facade in which each public or internal method forwards to a
 * matching protected abstract v-method that a subclass implements, and Create returns a
 * LicenseInfo.SafenetHasp instance. On top of those calls it derives expiry and day counts.
 * vIsFeatureExpired checks presence, then perpetual status, then days left. GetNumberOfDaysLeft
 * turns the expiration date into fractional days clamped at zero, and GetNumberOfWholeDaysLeft
 * floors that figure. The class holds no fields of its own, so every result comes from the
 * subclass at call time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace MELROZO.SharedCode
{
    //handles the feature id's that tell us what the given flags are set to...
    internal abstract class LicensingFlagManager : SelriLia.LicenseChecker.I, SelriLia.LicenseChecker.IRO
    {
        /// <summary>
        /// Each v-method is the subclass hook behind the same-named wrapper below; only GetKeyId
        /// and the expiry and day-count methods add logic of their own.
        /// </summary>
        protected abstract bool vIsAKeyFound(int featureId, out SelriLia.LicenseChecker.Error.I oError);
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
        protected abstract bool vIsKeyOkay(ref SelriLia.LicenseChecker.Error.I oError);
        protected abstract SelriLia.PhoneHomeData.I vGetPhoneHomeInfo();
        protected abstract bool vCheckForPermanentDateOnKey(int iMaintenenceID);

        public static LicensingFlagManager Create()
        {
            // Callers receive the base type, so they depend only on the wrappers and never on
            // SafenetHasp directly.
            LicensingFlagManager oLicensingManager = new LicenseInfo.SafenetHasp(false);

            return oLicensingManager;
        }

        protected LicensingFlagManager()
        {
        }

        internal bool IsAKeyFound(int featureId, out SelriLia.LicenseChecker.Error.I oError)
        {
            return vIsAKeyFound(featureId, out oError);
        }

        internal bool IsRemoveDesktopActive(int featureId)
        {
            return vIsRemoteDesktopActive(featureId);
        }

        public void Login(int featureId)
        {
            vLogin(featureId);
        }

        /// <summary>
        /// Logout is protected and virtual, and LogoutForOtherChildren is its only public route, so
        /// an override here also changes what that method does.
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
            string keyId = null;
            keyId = vGetKeyId(featureId);
            // A null key id is treated as a contract breach; if CONTRACTS.Fail returns, null still
            // reaches the caller.
            if (keyId == null)
            {
                SelriLia.CONTRACTS.Fail("Key to return is null.");
            }
            return keyId;
        }

        public bool AreFeaturesPresent(IList<int> features)
        {
            // Starts false so an empty list yields false; each feature overwrites the flag and the
            // loop stops at the first absent one, e.g. [1,2,3] with 2 absent checks 1 and 2 and
            // returns false.
            bool allPresent = false;
            foreach (int feature in features)
            {
                allPresent = IsFeaturePresent(feature);
                if (!allPresent)
                {
                    break;
                }
            }
            return allPresent;
        }

        public bool IsFeaturePresent(int featureId)
        {
            return vIsFeaturePresent(featureId);
        }

        public bool IsFeatureExpired(int featureId)
        {
            return vIsFeatureExpired(featureId);
        }

        protected virtual bool vIsFeatureExpired(int featureId)
        {
            // Absent counts as expired and perpetual as never expired; otherwise expiry depends on
            // days left, and because past dates clamp to 0, any date at or before now gives true.
            bool expired = true;
            if (!IsFeaturePresent(featureId))
            {
                expired = true;
            }
            else if (IsFeaturePerpetual(featureId))
            {
                expired = false;
            }
            else
            {
                expired = GetNumberOfDaysLeft(featureId) <= 0d;
            }
            return expired;
        }

        public bool IsFeaturePerpetual(int featureId)
        {
            return vIsFeaturePerpetual(featureId);
        }

        private double GetNumberOfDaysLeft(int featureId)
        {
            double daysLeft = 0d;
            bool isPerpetual;
            // isPerpetual only matters when no date comes back: no date plus perpetual gives
            // PositiveInfinity, while no date without perpetual is a contract failure that leaves
            // 0 if Fail returns.
            DateTime? expirationDate = GetExpirationDate(featureId, out isPerpetual);
            if (!expirationDate.HasValue)
            {
                if (isPerpetual)
                {
                    daysLeft = double.PositiveInfinity;
                }
                else
                {
                    SelriLia.CONTRACTS.Fail("must be pertetual");
                }
            }
            else
            {
                // Fractional days are measured against UTC now, e.g. an expiry 2.5 days ahead
                // gives 2.5, and one 3 days past gives -3, which becomes 0.
                TimeSpan remaining = expirationDate.Value.Subtract(DateTime.UtcNow);
                daysLeft = remaining.TotalDays;
                if (daysLeft < 0d)
                {
                    daysLeft = 0d;
                }
            }
            return daysLeft;
        }

        internal bool AreDllsUnencrypted()
        {
            return vAreDllsUnencypted();
        }

        public int GetNumberOfWholeDaysLeft(int featureId)
        {
            double daysLeft = GetNumberOfDaysLeft(featureId);
            // Infinity from a perpetual feature cannot be cast to int, so it maps to int.MaxValue;
            // finite values are floored, so 2.5 becomes 2 and 0.4 becomes 0.
            if (!double.IsPositiveInfinity(daysLeft))
            {
                return (int)Math.Floor(daysLeft);
            }
            return int.MaxValue;
        }

        public VerityHaspData GetDataStoredOnKey()
        {
            return vGetDataStoredOnKey();
        }

        public bool IsKeyOkay(ref SelriLia.LicenseChecker.Error.I oError)
        {
            return vIsKeyOkay(ref oError);
        }

        public SelriLia.PhoneHomeData.I GetPhoneHomeInfo()
        {
            return vGetPhoneHomeInfo();
        }

        public bool CheckForPermanentDateOnKey(int iMaintenenceID)
        {
            return vCheckForPermanentDateOnKey(iMaintenenceID);
        }

        /// <summary>
        /// Wraps one DateTime read from the key and exposes it read-only through Date.
        /// </summary>
        public class VerityHaspData
        {
            private DateTime mDate;

            public VerityHaspData(DateTime date)
            {
                mDate = date;
            }

            public DateTime Date
            {
                get
                {
                    return mDate;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    /// <summary>
    /// Used by !NON! Alrinor dlls. It decides how to retrieve feature information.
    /// In this case, we utilize the Alrinor Hasp Key instead. This is THE 
    /// LICENSE MANAGER used by Alrinor dlls.
    /// </summary>
    class LicenseFlagManagerAlrinor : LicensingFlagManager
    {
        //safenet not allowed to be null
        LicensingFlagManager mSafeNet = new SafenetHasp(false);
        /// <summary>
        /// Stays null until a load succeeds, and a failed load is retried on the next call that
        /// goes through InitializeCheckerIfNecessary.
        /// </summary>
        LicenseChecker.I mAlrinorLicenseChecker = null;
 
        public LicenseFlagManagerAlrinor()
        {
            //do nothing
        }
 
        /// <summary>
        /// Loads the checker lazily, so a failure costs nothing at construction and every caller
        /// has to cope with a null checker.
        /// </summary>
        void InitializeCheckerIfNecessary()
        {
            if (mAlrinorLicenseChecker == null)
            {
                TryLoadChecker();
            }
        }
        /// <summary>
        /// Loads the alrinor license checker when the safenet key is okay and
        /// holds the encryption feature.
        /// </summary>
        /// <returns> true if the checker was loaded, false on failure </returns>
        bool TryLoadChecker()
        {
            bool returnCheckerLoadedlOkay = false;
            LicenseChecker.Error.I error = null;
 
            // if safetnet is plugged in
            if (mSafeNet.IsKeyOkay(ref error))
            {
                // The Alrinor checker is created only when the dongle holds the encryption
                // feature; otherwise the reported error is DecryptionKeyNotFound.
                if (mSafeNet.IsFeaturePresent(Feature.GetEncryptionFeatureId().Identifier))
                {
                    try
                    {
                        mAlrinorLicenseChecker = CreateChecker();
                        if (mAlrinorLicenseChecker == null)
                        {
                            DebugLogger.WriteTo(" TryLoadChecker() : mAlrinorLicenseChecker is null");

                            returnCheckerLoadedlOkay = false;
                        }
                        else
                        {
                            returnCheckerLoadedlOkay = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // A thrown exception is reported through CONTRACTS but not rethrown, so
                        // the load counts as failed and the error stays null.
                        CONTRACTS.Fail(e.Message);
                        returnCheckerLoadedlOkay = false;
                    }
                }
                else
                {
                    error = Response.Error.Create(Response.Error.ErrorID.DecryptionKeyNotFound);
                    returnCheckerLoadedlOkay = false;
                }
             
            }
            else
            {
                // IsKeyOkay is expected to fill in the error whenever it returns false.
                CONTRACTS.Assert(error != null, "Cannot be null at this point");

                returnCheckerLoadedlOkay = false;
            }

            // Ties the result to the error: a loaded checker has no error and a failed load must
            // have one.
            CONTRACTS.Assert(returnCheckerLoadedlOkay == (error == null), "must have an error if the checker did not load");

            DebugLogger.WriteTo("TryLoadChecker() : " + returnCheckerLoadedlOkay.ToString());

            return returnCheckerLoadedlOkay;
        }
 
        /// <summary>
        /// Kept out of line so the checker type is resolved only when this method runs, after the
        /// dongle checks have passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LicenseChecker.I CreateChecker()
        {
            return AlrinorLicenseChecker.Create();
        }
         
 
        /// <summary>
        /// Exists so we can make other dlls work. Basically, all the dlls that existed before
        /// alrinor license MUST be encrypted (every single thing must be encrypted). If something is
        /// left unencrypted, the alrinor dlls will fail.
        ///
        /// WHY! does it fail, because of namespace conflicts. Alrinor stuff can work 100% without any unencrypted
        /// class.
        /// </summary>
        LicenseChecker.I GetAppropriateCheckerObject(int featureId)
        {
            InitializeCheckerIfNecessary();
             
            LicenseChecker.I lret = null;

            // The encryption and Internal features are always answered by the dongle, and every
            // other feature goes to the Alrinor checker, which may still be null.
            if (GetAllIdsWhichShouldUseSafeNet().Contains(featureId))
            {
                lret = mSafeNet;
            }
            else
            {
                lret = mAlrinorLicenseChecker;
            }

            return lret;
        } 

        HashSet<int> GetAllIdsWhichShouldUseSafeNet()
        {
            // Builds a new set on every lookup, so the feature identifiers are read fresh each
            // time.
            return new HashSet<int> 
            { 
                Feature.GetEncryptionFeatureId().Identifier,
                Feature.Internal.Identifier 
            };
        }
 
        protected override LicensingFlagManager.VerityHaspData vGetDataStoredOnKey()
        {
            return mSafeNet.GetDataStoredOnKey();
        }
        protected override DateTime? vGetExpirationDate(int featureId, out bool isPertetual)
        {
            // Throws NullReferenceException when the feature needs the Alrinor checker and that
            // checker failed to load.
            return GetAppropriateCheckerObject(featureId).GetExpirationDate(featureId, out isPertetual);
        }
         
        protected override bool vIsFeatureExpired(int featureId)
        {
            return GetAppropriateCheckerObject(featureId).IsFeatureExpired(featureId);
        }

        protected override bool vIsFeaturePerpetual(int featureId)
        {
            return GetAppropriateCheckerObject(featureId).IsFeaturePerpetual(featureId);
        }
 
        protected override string vGetKeyId(int featureId)
        {
            LicenseChecker.I checker = null;

            // Only this method guards against a null checker; the other feature queries call
            // through it directly.
            checker = GetAppropriateCheckerObject(featureId);

            string returnKey = null;
            if (checker != null)
            {
                returnKey = checker.GetKeyId(featureId);

                if (returnKey == null)
                {
                    // Null is still returned after the failure is reported, so callers must handle
                    // a null key id.
                    CONTRACTS.Fail("Received null EID string!");;
                }
            }
            else
            {
                CONTRACTS.Fail("License checker is null.");
            }
             

            return returnKey;
        }
        protected override bool vIsAKeyFound(int featureId, out LicenseChecker.Error.I oError)
        {
            // Runs first so that a checker loaded on this call counts in the else branch below.
            InitializeCheckerIfNecessary();
            oError = null;
            bool returnIsAKeyFound = false;
             
            // ***ALRINOR HASP KEY IS NEVER CHECKED HERE, BECAUSE THIS LICENSE CLASS ONLY USES
            // THE ALRINOR HASP KEY

            if (featureId == Feature.GetEncryptionFeatureId().Identifier)
            {
                // Only the encryption feature is looked up on the dongle here.
                returnIsAKeyFound = mSafeNet.IsAKeyFound(featureId, out oError);
                if (CONTRACTS.ON)
                {
                    if (returnIsAKeyFound == false)
                    {
                        CONTRACTS.Assert(oError != null, "must not be null");

                        // On the dongle path, the only failure expected is FeatureNotFound.
                        CONTRACTS.Assert(
                            Response.Error.Create(Response.Error.ErrorID.FeatureNotFound).Equals(oError),
                            "must be feature not found.");// REMEMBER, the alrinor safenet hasp key is not checked!!!
                    }
                }
            }
            else
            {
                // For any other feature, a key counts as found exactly when the Alrinor checker
                // loaded.
                returnIsAKeyFound = mAlrinorLicenseChecker != null;
                if (returnIsAKeyFound == false)
                {

                    // NOTE: This is not right if the error was cannot decrypt...
                    oError = Response.Error.Create(Response.Error.ErrorID.FeatureNotFound);
                }
            }
            return returnIsAKeyFound;
        }
        protected override bool vIsFeaturePresent(int featureId)
        {
            return GetAppropriateCheckerObject(featureId).IsFeaturePresent(featureId);
        }

        protected override bool vIsRemoteDesktopActive(int featureId)
        {
            return IsRemoteDesktopActive(featureId);
        }
        bool IsRemoteDesktopActive(int featureId)
        {
            // The remote desktop check and login and logout always go to the dongle, whichever
            // checker owns the feature.
            return mSafeNet.IsRemoveDesktopActive(featureId);
        }

        protected override void vLogin(int featureId)
        {
            mSafeNet.Login(featureId);
        }

        protected override void vLogout()
        {
            mSafeNet.LogoutForOtherChildren();
        }
        

        protected override bool vTryGetWebCredentials(int featureId, out byte[] oCredentials)
        {
            oCredentials = null;
            // Web credentials are never available through this manager.
            return false;
        }

        protected override bool vAreDllsUnencypted()
        {
            return mSafeNet.AreDllsUnencrypted();
        }

        protected override bool vIsKeyOkay(ref SelriLia.LicenseChecker.Error.I oError)
        {
            InitializeCheckerIfNecessary();

            // The overall key status comes only from the Alrinor checker; without it the result is
            // false and oError is left as it was.
            if (mAlrinorLicenseChecker != null)
            {
                DebugLogger.WriteTo("LicenseFlagManager vIsKeyOkay mAlrinorLicenseChecker != null");

                return mAlrinorLicenseChecker.IsKeyOkay(ref oError);
            }
            else
            {

                DebugLogger.WriteTo("LicenseFlagManager vIsKeyOkay mAlrinorLicenseChecker == null");

                return false;
            }
        }

        protected override SelriLia.PhoneHomeData.I vGetPhoneHomeInfo()
        {
            InitializeCheckerIfNecessary();

            PhoneHomeData.I retVal = null;

            if (mAlrinorLicenseChecker != null)
            {
                retVal = mAlrinorLicenseChecker.GetPhoneHomeInfo();
               
                CONTRACTS.Assert(retVal != null, "How did I get this wrong?");
            }
            else
            {
                // When the checker did not load, the failure is reported and null is returned.
                CONTRACTS.Fail("alrinor license checker is null, could not get phone home info!");
            }

            return retVal;
        }

        protected override bool vCheckForPermanentDateOnKey(int iMaintenenceID)
        {
            // Always reports a permanent date, whatever maintenance id is passed.
            return true;
        }
    }
}

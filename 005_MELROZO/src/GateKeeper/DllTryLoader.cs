/*
 * Decides whether the licensed library can be used and, on the Verity path, starts the bridge
 * DLLs. Both public entry points call IsSelteVoLibraryLoadable, which checks that the DLLs are
 * unencrypted, may load the Leica bridge when the JetstreamAddin feature is on, and asks the
 * licensing layer whether the library is callable. Only TryInitializeVeritycore then runs
 * InitializeOtherDlls: there, failures of FieldBridge or ValneZa make the load fail, while
 * failures of the optional bridges are reported through CONTRACTS.Fail and ignored. Each entry
 * point caches its result in its own static nullable flag, so repeat calls skip the work.
 */
using System;

using VerityCore.Licensing;

using CONTRACTS = SelriLia.CONTRACTS;

namespace GateKeeper
{
	public class DllTryLoader
    {
        /// <summary>
        /// this is only for use for the Verity program
        /// </summary>
        public bool TryInitializeVeritycore()
        {
            // Null means no attempt has been made yet. Once set, true or false, the value is
            // returned on every later call, so a failed attempt is never retried.
            if (sIsVerityInitialized == null)
            {
                bool? isCallable;
                bool didLoad;

                IsSelteVoLibraryLoadable(out isCallable, out didLoad);

                // Bridges are initialized only when the library reported callable. Otherwise
                // didLoad stays false and that false is what gets cached.
                if (didLoad == true)
                {
                    try
                    {
                        // Anything thrown here comes from the two unwrapped initializations or
                        // from the licensing checks at the end of InitializeOtherDlls, because
                        // each optional bridge catches its own exception. Any such throw turns the
                        // cached result false.
                        InitializeOtherDlls();
                    }
                    catch (Exception)
                    {
                        CONTRACTS.Fail("Failed to Initialize CollageWebBridge dll.");
                        didLoad = false;
                    }
                }

                // For example, callable true with bridges started gives true, and a callable
                // answer of null gives false.
                sIsVerityInitialized = didLoad;
            }

            return sIsVerityInitialized.Value;
        }

        public bool IsUnencrypted()
        {
            return IsSeltevoUtilsUnencrypted();
        }

        /// <summary>
        /// Static so both load paths and IsUnencrypted share the same check and the same popup.
        /// </summary>
        private static bool IsSeltevoUtilsUnencrypted()
        {
            bool isUnencrypted = LicenseInfoVerity.AreDllsUnencrypted();
            if (isUnencrypted == false)
            {
                LicenseDialogs.PopUnencyyptedWarningMessage();
            }
            return isUnencrypted;
        }

        private static void InitializeOtherDlls()
        {
            // These run first and are not wrapped, so a throw here skips all the bridges below and
            // reaches the caller's catch.
            FieldBridge.DllMain.Initialize();
            ValneZa.DllMain.Initialize();

            //these can fail gracefully because releases do not need them
            //however if Debug builds or VS builds don't have these they HAVE to fail w/exceptions

            try
            {
                InitializeCollageWebBridge();
            }
            catch (Exception)
            {
                CONTRACTS.Fail("this means that the collage bed bridge dll is not present. This is okay for release builds but should never be true for VS builds");
            }



            try
            {
                InitializeSynchroBridge();
            }
            catch (Exception)
            {
                CONTRACTS.Fail("this means that the Synchro bridge dll is not present.This is okay for release builds but should never be true for VS builds");
            }

            try
            {
                InitializeRecapBridge();
            }
            catch (Exception)
            {
                CONTRACTS.Fail("this means that the Recap bridge dll is not present.This is okay for release builds but should never be true for VS builds");
            }

            try
            {
                InitializeRevulyticsBridge();
            }
            catch (Exception)
            {
                CONTRACTS.Fail("this means that the Revulytics bridge dll is not present.This is okay for release builds but should never be true for VS builds");
            }

            // This repeats the check already done in IsSelteVoLibraryLoadable, so with the
            // feature enabled LeicaBridge.DllMain.Initialize can be called twice.
            if (LicenseInfoVerity.AreDllsUnencrypted() && LicenseInfoVerity.IsFeatureEnabled(MELROZO.SharedCode.LicenseInfo.Feature.JetstreamAddin))
            {
                LoadLeicaBridge();
            }
        }

        /// <summary>
        /// Used by both the load check and InitializeOtherDlls. A missing Leica bridge is reported
        /// but never changes the load result.
        /// </summary>
        private static void LoadLeicaBridge()
        {
            try
            {
                InitializeLeicaBridge();
            }
            catch (Exception)
            {
                CONTRACTS.Fail("this means that the Leica bridge dll is not present. This is okay for release builds but should never be true for VS builds");
            }
        }

        /// <summary>
        /// isCallable returns the raw nullable answer from licensing, while answer collapses it to
        /// a plain bool for the caching callers.
        /// </summary>
        private static void IsSelteVoLibraryLoadable(out bool? isCallable, out bool answer)
        {
            try
            {
                // IsSeltevoUtilsUnencrypted pops the licensing warning when it returns false; the
                // warning itself is limited to once per process.
                if (IsSeltevoUtilsUnencrypted() && LicenseInfoVerity.IsFeatureEnabled(MELROZO.SharedCode.LicenseInfo.Feature.JetstreamAddin))
                {
                    LoadLeicaBridge();
                }

                isCallable = LicenseInfoVerity.IsSeltevoLibraryCallable();
            }
            catch (Exception ex)
            {
                // An exception from the unencryption check, the feature query or the callable
                // query is shown to the user and treated as not callable.
                isCallable = false;
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

            // A null answer means the licensing layer gave no verdict, and it is treated the same
            // as false.
            if (isCallable == null)
            {
                answer = false;
            }
            else
            {
                answer = isCallable.Value;
            }
        }

        /// <summary>
        /// Each bridge gets its own wrapper so the caller's try/catch covers exactly one bridge.
        /// </summary>
        private static void InitializeCollageWebBridge()
        {
            CollageWebBridge.DllMain.Initialize();
        }

        private static void InitializeLeicaBridge()
        {
            LeicaBridge.DllMain.Initialize();
        }

        private static void InitializeSynchroBridge()
        {
            SynchroBridge.DllMain.Initialize();
        }

        private static void InitializeRecapBridge()
        {
            RecapBridge.DllMain.Initialize();
        }

        private static void InitializeRevulyticsBridge()
        {
            RevulyticsBridge.DllMain.Initialize();
        }

        /// <summary>
        /// Runs the same library check as the Verity path but initializes no other DLLs. Its cache
        /// is separate, so calling both entry points runs the check twice.
        /// </summary>
        public bool TryInitializeRomeocore()
        {
            if (sIsRomeoInitialized == null)
            {
                bool? isCallable;
                bool didLoad;

                IsSelteVoLibraryLoadable(out isCallable, out didLoad);

                sIsRomeoInitialized = didLoad;
            }
            return sIsRomeoInitialized.Value;
        }

        static bool? sIsRomeoInitialized = null;
        static bool? sIsVerityInitialized = null;
    }
}

/*
 * Builds license objects for the Verity and Romeo products and uses them to decide whether a
 * product may run, what its expiration date is, and which feature states to report to the caller.
 * Each product is described by three features: a core, a product and a maintenance feature. The
 * factories pass these into a LeicaConcrete object, whose shared base class asks the inherited
 * IsEnabled and date helpers about them and then hands the outcome to an overridable method that
 * shows warnings or errors. Checkers are picked per feature: the maintenance feature gets the
 * nested maintenance checker, and the core feature gets whatever checker the subclass supplies.
 * Static helpers create a fresh LicensingFlagManager on every call and query single features
 * directly.
 */
using SelriLia;
using ValneZa;
using MELROZO.SharedCode;
using static MELROZO.SharedCode.LicenseInfo;
using System;
using System.Collections.Generic;
using System.Text;

namespace VerityCore.Licensing
{
    /// <summary>
    /// Inside this class the unqualified name FeatureChecker resolves to the private nested class
    /// at the bottom, so the shared factories from MELROZO.SharedCode must be written with their
    /// full names.
    /// </summary>
    internal static class LicenseInfoVerity
    {
        /// <summary>
        /// Read-only view of a product license; IsLicenseValid takes extra features beyond the
        /// product's own three, and a null message flag means messages are shown.
        /// </summary>
        public interface IRO : MELROZO.SharedCode.LicenseInfo.IRO
        {
            bool IsLicenseValid( List< Feature > featureList, bool? iShowMessages = null );
        }

        /// <summary>
        /// Full view that adds the startup flag decision and the expiration text, on top of the
        /// shared LicenseInfo.I contract.
        /// </summary>
        public interface I : IRO, MELROZO.SharedCode.LicenseInfo.I
        {
            void DecideLicenseFlagsAndShowDialogIfInternal( bool isClassGeneratorActive,
                                                            bool iIsScripterActive,
                                                            List<Feature> iFeaturesToAddButNotShow,
                                                            ref bool?     ioTurnContractsOn,
                                                            ref bool?     ioTurnContractWarningsOn,
                                                            ref bool      ioExposeInternalStuff,
                                                            ref bool      ioAllowControlLogging,
                                                            out Dictionary < Feature, Feature.Info.I > oAreFeatureEnabled );

            // A meta method that goes through a bunch of licensing magic and gets the expiration date, regardless
            // of whether it is related to a core or a product feature (which has a longer epiration date!)
            string GetExpirationDate();
        }

        /// <summary>
        /// The Verity core feature is not a fixed member but comes from
        /// Feature.GetEncryptionFeatureId(), the same id IsSeltevoLibraryCallable checks.
        /// </summary>
        public static I CreateVerity( string iProductName )
        {
            Feature productFeature         = Feature.VerityProduct;
            Feature productCoreFeature     = Feature.GetEncryptionFeatureId();
            Feature productMaintenance     = Feature.VerityMaintenance;

            return Create( productFeature, productCoreFeature, productMaintenance, iProductName );
        }

        /// <summary>
        /// Same wiring as CreateVerity, but with the three Romeo features.
        /// </summary>
        public static I CreateRomeo( string iProductName )
        {
            Feature productFeature         = Feature.RomeoProduct;
            Feature productCoreFeature     = Feature.RomeoCore;
            Feature productMaintenance     = Feature.RomeoMaintenance;

            return Create( productFeature, productCoreFeature, productMaintenance, iProductName );
        }

        /// <summary>
        /// Both public factories end here, so every instance they hand out is a LeicaConcrete.
        /// </summary>
        private static I Create( Feature iProductFeature,
                                 Feature iProductCoreFeature,
                                 Feature iProductMaintenance,
                                 string  iProductName )
        {
            return new LeicaConcrete( iProductFeature, iProductCoreFeature, iProductMaintenance, iProductName );
        }

        // This is a collection of static methods that was originally extracted out of AppLicenseLib
        // to be accessed from LeicaBridge because LeicaBridge can no longer talk to AppLicenseLib due to
        // Back Reference not being considered a valid relationship from CCPP-12158.

        internal static bool IsSeltevoLibraryCallable()
        {
            // Returns true when at least one of the two core features is active. The local flag
            // below starts true and is cleared by any active feature, so the result is the inverse
            // of that flag. Example: RomeoCore inactive and the encryption core active leads to
            // the flag being cleared, which returns true.
            bool returnValue = false;

            // Feature list to check - Romeo Core / RE Core
            List< Feature > FeaturesEnabledList = new List< Feature >()
                                                  {
                                                    { Feature.RomeoCore },
                                                    { Feature.GetEncryptionFeatureId() }
                                                  };

            // Get flags first
            LicensingFlagManager flags = LicensingFlagManager.Create();

            // Check each feature in the list
            bool atleastOneFeatureIsActive = true;
            foreach( Feature feature in FeaturesEnabledList )
            {
                // A new checker is made per feature from the shared flag manager created above;
                // both checks run even after one succeeds.
                MELROZO.SharedCode.LicenseInfo.FeatureChecker.I featureChecker = MELROZO.SharedCode.LicenseInfo.FeatureChecker.CreateOther( feature.Identifier, flags );

                // The error out value is not inspected; only the active state matters here.
                SelriLia.LicenseChecker.Error.I error = null;
                // If at least one feature evaluation is active then library is considered callable
                if( featureChecker.IsActive( out error ) )
                {
                    atleastOneFeatureIsActive = false;
                }
            }

            // Set return flag appropriately
            if( atleastOneFeatureIsActive )
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        internal static bool AreDllsUnencrypted()
        {
            // Creates a new flag manager just for this one query.
            return LicensingFlagManager.Create().AreDllsUnencrypted();
        }

        internal static bool IsFeatureEnabled( Feature feature )
        {
            // The checker's error output is discarded, so any failure reason is reduced to false.
            bool isEnabled = false;

            LicensingFlagManager flags = LicensingFlagManager.Create();

            MELROZO.SharedCode.LicenseInfo.FeatureChecker.I featureChecker = MELROZO.SharedCode.LicenseInfo.FeatureChecker.CreateOther( feature.Identifier, flags );
            SelriLia.LicenseChecker.Error.I error = null;
            if( featureChecker.IsActive( out error ) )
            {
                isEnabled = true;
            }

            return isEnabled;
        }

        // This version is callable from native.
        internal static void ShowVerityLicenseMessage( string appName )
        {
            // Passing null adds no extra features and true forces messages, so the user sees the
            // warning or error dialog; the validity result is ignored.
            IRO verityIRO = CreateVerity( appName );
            verityIRO.IsLicenseValid( null, true );
        }

        // This version is callable from native.
        internal static void ShowRomeoLicenseMessage( string appName )
        {
            // Same as the Verity version but built with the Romeo features.
            IRO romeoIRO = CreateRomeo( appName );
            romeoIRO.IsLicenseValid( null, true );
        }

        /// <summary>
        /// Static field initialized from the constants below; because they are const, their
        /// declaration order after this line does not matter. VerityCoreConcrete compares
        /// maintenance expiry against this value.
        /// </summary>
        private static DateTime sVerityReleaseDate = new DateTime( RELEASEDATE_YEAR, RELEASEDATE_MONTH, RELEASEDATE_DAY );
        private const int RELEASEDATE_YEAR = 2021;
        private const int RELEASEDATE_MONTH = 7;
        private const int RELEASEDATE_DAY = 8;
        /// <summary>
        /// Holds the three features and the product name and implements the validity check, the
        /// date checks, the warning text and the flag decision. Subclasses supply only the core
        /// feature checker and the way results are shown to the user.
        /// </summary>
        private abstract class Base : MELROZO.SharedCode.LicenseInfo.Base, I
        {
            private Feature mProductFeature;
            private Feature mProductCoreFeature;
            private Feature mProductMaintainenceFeature;
            private string  mProductName;

            /// <summary>
            /// Called from vGetLicenseInfoFor when the core feature is asked for, which lets each
            /// subclass choose how the core license is judged.
            /// </summary>
            protected abstract MELROZO.SharedCode.LicenseInfo.FeatureChecker.I vCreateCoreFeatureChecker( int iFeature, LicensingFlagManager iHasp );

            /// <summary>
            /// Called at the end of IsLicenseValid when messages are wanted, with the raw enabled
            /// result from before the date check.
            /// </summary>
            internal abstract void vShowMessageToUser( Response.IsEnabled.I isEnabledResult );

            public Base( Feature iProductFeature, Feature iProductCoreFeature, Feature iProductMaintenance, string iProductName )
            {
                mProductFeature           = iProductFeature;
                mProductCoreFeature       = iProductCoreFeature;
                mProductMaintainenceFeature = iProductMaintenance;
                mProductName              = iProductName;
            }

            /// <summary>
            /// Subscription warning keyed to the core feature; AddWarningMessage picks this one
            /// when the core expires first.
            /// </summary>
            public MessageLocalized.I GetLicenseWarningMessageForVerityCore()
            {
                return GetWarningMessage( MessageLocalized.Create( MessageLocalized.Component.LocalizableString.Create( "Your " + mProductName + " subscription" )), mProductCoreFeature );
            }

            /// <summary>
            /// Maintenance warning; AddWarningMessage always appends it after the subscription
            /// line.
            /// </summary>
            public MessageLocalized.I GetLicenseWarningMessageForVerityMaintenace()
            {
                return GetWarningMessage( MessageLocalized.Create( MessageLocalized.Component.LocalizableString.Create( "Your " + mProductName + " maintenance" )), mProductMaintainenceFeature );
            }

            /// <summary>
            /// Same wording as the core warning but keyed to the product feature's own date.
            /// </summary>
            public MessageLocalized.I GetLicenseWarningMessageForVerityProduct()
            {
                return GetWarningMessage( MessageLocalized.Create( MessageLocalized.Component.LocalizableString.Create( "Your " + mProductName + " subscription" ) ), mProductFeature );
            }

            /// <summary>
            /// Chooses the checker factory for a feature: the core feature goes through the
            /// subclass hook, the maintenance feature uses the nested maintenance checker, and any
            /// other feature uses the shared CreateOther.
            /// </summary>
            protected override MELROZO.SharedCode.LicenseInfo.FeatureChecker.I vGetLicenseInfoFor( Feature feature, LicensingFlagManager hasp )
            {
                Func< int, LicensingFlagManager, MELROZO.SharedCode.LicenseInfo.FeatureChecker.I > getter = null;
                if( feature == mProductCoreFeature )
                {
                    // A lambda is used because vCreateCoreFeatureChecker is an instance method
                    // with a protected virtual hook, while the other getters are static methods.
                    getter = ( int iFeature, LicensingFlagManager iHasp ) =>
                    {
                        return vCreateCoreFeatureChecker( iFeature, iHasp );
                    };
                }
                else if( feature == mProductMaintainenceFeature )
                {
                    // Refers to the private nested FeatureChecker, not the shared one.
                    getter = FeatureChecker.CreateVerityMaintenanceConcrete;
                }
                else
                {
                    getter = MELROZO.SharedCode.LicenseInfo.FeatureChecker.CreateOther;
                }

                if( null != getter )
                {
                    // The checker is keyed by the feature's integer identifier, not by the Feature
                    // object.
                    int featureID = feature.Identifier;
                    return getter( featureID, hasp );
                }
                else
                {
                    CONTRACTS.Fail( "getter is null" );
                    return null;
                }
            }

            protected String GetProductName()
            {
                return mProductName;
            }

            protected Feature GetMaintenanceFeature()
            {
                return mProductMaintainenceFeature;
            }

            protected Feature GetProductFeature()
            {
                return mProductFeature;
            }

            /// <summary>
            /// Checks the core, maintenance and product features together with any caller-supplied
            /// features through the inherited IsEnabled, then applies the date check to the
            /// product's own three features. The result is true only if all requested features are
            /// enabled and dates are associated with the three.
            /// </summary>
            public bool IsLicenseValid( List<Feature> featureList, bool? iShowMessages = null)
            {
                bool result = false;

                // The product's three features are always checked; caller features are added after
                // them and are not removed if repeated.
                List< Feature > featureListLocal = new List< Feature >()
                {
                    mProductCoreFeature,
                    mProductMaintainenceFeature,
                    mProductFeature
                };

                // Add any additional features required by the caller. There could be at least 1 more
                // product feature required by some apps (e.g. VerityBIM75 requires Revit or Navisworks)
                if( featureList != null )
                {
                    foreach( Feature feature in featureList )
                    {
                        featureListLocal.Add( feature );
                    }
                }

                Response.IsEnabled.I isEnabledResult = IsEnabled( featureListLocal );
                // A null iShowMessages means show; only an explicit false suppresses the dialog,
                // as vPullLicenseData does.
                bool shouldWeShowMessages = true;
                if( iShowMessages.HasValue )
                {
                    shouldWeShowMessages = iShowMessages.Value;
                }

                // If the core, product and maintenance are all enabled we know that they are not expired.
                // However, we need to make sure that the dates allow for usage.
                result = isEnabledResult.AreAllEnabled();
                bool isEnabledDueToDates    = result;
                bool isAnyDatesAssociated = false;
                Response.DateChecking.I dateResult = null;
                // May clear result to false when all features are enabled but none of the three
                // has a date associated.
                CheckCoreProductAndMaitenanceFeaturesForDates( ref result, ref isEnabledDueToDates, ref isAnyDatesAssociated, out dateResult );
                CONTRACTS.Assert( result == isEnabledDueToDates, "must be the same" );
                if( shouldWeShowMessages )
                {
                    // The message step gets the enabled result from before the date check, not the
                    // possibly cleared result.
                    vShowMessageToUser( isEnabledResult );
                }
                return result;
            }


            /// <summary>
            /// Does nothing useful when isEnabled arrives false apart from leaving the out result
            /// null. Otherwise it asks whether any of core, product or maintenance has a date
            /// associated; if one does, isEnabledDueToDates is set to true, and if none does,
            /// isEnabled is forced to false. Callers must not use iIsDateAssociatedResult without
            /// checking isEnabled, because it stays null on the disabled path.
            /// </summary>
            private void CheckCoreProductAndMaitenanceFeaturesForDates( ref bool isEnabled, ref bool isEnabledDueToDates, ref bool isAnyDatesAssociated, out Response.DateChecking.I iIsDateAssociatedResult )
            {
                iIsDateAssociatedResult = null;
                if( isEnabled )
                {
                    List<Feature> featureListLocal = new List<Feature>()
                    {
                        mProductCoreFeature,
                        mProductFeature,
                        mProductMaintainenceFeature
                    };
                    iIsDateAssociatedResult = IsADateAssociatedWithAnyOf( featureListLocal );
                    isAnyDatesAssociated  = iIsDateAssociatedResult.AreAnyDateAssociated();

                    if( isAnyDatesAssociated )
                    {
                        isEnabledDueToDates = true;
                    }
                    else
                    {
                        CONTRACTS.Assert( !isEnabled, "must be false" );
                        isEnabled = false;
                    }
                }
                else // Bug 1-6DRKFA
                {
                    CONTRACTS.Assert( !isEnabled, "must be false" );
                }
            }


            /// <summary>
            /// Message logic for the date-aware core checker: it reruns the date check, then builds
            /// a warning when the license is usable or an error text chosen by failure type when it
            /// is not. The error is shown with error severity and the warning with warning
            /// severity.
            /// </summary>
            protected void ShowGemaltoMessageToUser( Response.IsEnabled.I isEnabledResult )
            {
                bool isEnabled    = isEnabledResult.AreAllEnabled();
                bool isEnabledDueToDates = isEnabled; bool isAnyDatesAssociated = false; Response.DateChecking.I dateResult;
                // After this call, isEnabled being true means a date is associated with at least
                // one of the three features.
                CheckCoreProductAndMaitenanceFeaturesForDates( ref isEnabled, ref isEnabledDueToDates, ref  isAnyDatesAssociated, out dateResult );

                MessageLocalized.I errorMessage = MessageLocalized.Create();
                MessageLocalized.I warningMessage = MessageLocalized.Create();
                Feature earliestExpiringFeature = null;
                // Set only by GetFailureUserMessage on the disabled path; it stays None when the
                // license is enabled.
                Response.IsEnabled.UserMessageType type = Response.IsEnabled.UserMessageType.None;
                if( isEnabled )
                {
                    if( isAnyDatesAssociated )
                    {
                        earliestExpiringFeature = AddWarningMessage( ref warningMessage );
                    }
                    else
                    {
                        errorMessage = dateResult.GetFailureUserMessage();
                    }
                }
                else
                {
                    errorMessage = isEnabledResult.GetFailureUserMessage( false,
                                                                          GetProductName(),
                                                                          out type );
                }
                MessageLocalized.I customMessage = MessageLocalized.Create();
                if( !isEnabled )
                {
                    if( type == Response.IsEnabled.UserMessageType.NoKeyFound )
                    {
                        // The product name is inserted twice, into the not-found sentence and into
                        // the tool name.
                        string ixlaTorMessage = "No " + mProductName + " license was found on your computer. If you have not run the " + mProductName + " license tool, you can find it in the start menu here:\n";
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( ixlaTorMessage ) );
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( "\n" ) );

                        string leicaString = null;
                        leicaString = "Leica";
                        // The two bullet lines give start menu paths for the license tool; the
                        // escape is a bullet character.
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( "\x2022  Windows 7: " + leicaString + "/Verity/Tools/Verity License Tool\n" ) );
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( "\x2022  Windows 10: " + leicaString + "/Verity License Tool\n" ) );
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( "\n" ) );
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( "When the activation window opens, please type in your e-mailed activation code. If that does not solve the problem, please contact support." ) );
                    }
                    else if( type == Response.IsEnabled.UserMessageType.RemoteDesktopNotAllowed )
                    {
                        customMessage.Add( MessageLocalized.Component.LocalizableString.Create( mProductName + " does not support running over remote desktop." ) );
                    }
                    else if( type == Response.IsEnabled.UserMessageType.Expired )
                    {
                        // The expired text is only built when the failure message has content,
                        // because that message is appended after the fixed lead-in.
                        if( !errorMessage.IsEmpty() )
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.AppendLine( "Your " + mProductName + " license is expired. Please take a screen shot of this dialog and email it to Support." );
                            stringBuilder.AppendLine();
                            customMessage.Add( MessageLocalized.Component.LocalizableString.Create( stringBuilder.ToString() ) );
                            customMessage.Add( errorMessage );
                        }
                        else
                        {
                            CONTRACTS.Fail( "message is not valid" );
                        }
                    }
                    else
                    {
                        // Any other failure type with a disabled license produces no custom
                        // message, so nothing is shown on this path.
                        CONTRACTS.Fail( "there is no message even though the answer is not active" );
                    }
                }
                else
                {
                    if( !warningMessage.IsEmpty() )
                    {
                        ShowMessage( warningMessage, Response.Severity.Warning, earliestExpiringFeature );
                    }
                }
                if( !customMessage.IsEmpty() )
                {
                    // On the disabled path earliestExpiringFeature is still null here, because
                    // only the enabled branch assigns it.
                    ShowMessage( customMessage, Response.Severity.Error, earliestExpiringFeature );
                }
            }

            /// <summary>
            /// Appends a subscription warning for whichever of core or product expires first, then
            /// a newline and the maintenance warning, and returns that earliest feature. If the
            /// subscription part leaves the message empty, the maintenance warning replaces the
            /// whole message, so no leading newline appears.
            /// </summary>
            protected Feature AddWarningMessage( ref MessageLocalized.I warningMessage )
            {
                StringBuilder stringBuilder = new StringBuilder();
                Feature earliestExpiringFeature = GetEarliestExpiringFeature();
                MessageLocalized.I firstMessage = MessageLocalized.Create();
                if( earliestExpiringFeature == mProductCoreFeature )
                {
                    firstMessage = GetLicenseWarningMessageForVerityCore();
                }
                else
                {
                    firstMessage = GetLicenseWarningMessageForVerityProduct();
                }
                MessageLocalized.I thirdMessage = GetLicenseWarningMessageForVerityMaintenace();
                warningMessage.Add( firstMessage );
                // This tests the combined message, so text already present in the passed message
                // on entry also counts.
                if( !warningMessage.IsEmpty() )
                {
                    warningMessage.AddUnLocalizable( System.Environment.NewLine );
                    warningMessage.Add( thirdMessage );
                    return earliestExpiringFeature;
                }
                else
                {
                    warningMessage = thirdMessage;
                    return earliestExpiringFeature;
                }
            }

            /// <summary>
            /// Compares the core and product expiration dates with a strict less-than, so a tie
            /// picks the product feature. Example: core ends one month before product, so core is
            /// returned; equal dates return product.
            /// </summary>
            private Feature GetEarliestExpiringFeature()
            {
                Feature feature = null;
                DateTime coreExpirationDate = GetExpirationDateFor( mProductCoreFeature );
                DateTime productExpirationDate = GetExpirationDateFor( mProductFeature );
                if( DateTime.Compare( coreExpirationDate, productExpirationDate ) < 0 )
                {
                    feature = mProductCoreFeature;
                }
                else
                {
                    feature = mProductFeature;
                }
                // The chosen date must be a real date, not the MinValue or MaxValue placeholders.
                CONTRACTS.Assert( DateTime.MinValue != GetExpirationDateFor( feature ), "No valid earliest expiration date for Product and Core." );
                CONTRACTS.Assert( DateTime.MaxValue != GetExpirationDateFor( feature ), "No valid earliest expiration date for Product and Core." );
                return feature;
            }

            internal override string vGetApplicationName()
            {
                return mProductName;
            }

            /// <summary>
            /// Refreshes license data through the full validity check with messages turned off; the
            /// result is discarded.
            /// </summary>
            protected override void vPullLicenseData()
            {
                IsLicenseValid( null, false );
            }

            /// <summary>
            /// Records the enabled state of a fixed list of fourteen features by name and lets an
            /// internal user change those values and the runtime flags through a dialog. It then
            /// returns per-feature info with expiration dates, and finally adds any extra features
            /// the caller asked for. The ref flags are changed only when the class generator is not
            /// active.
            /// </summary>
            public void DecideLicenseFlagsAndShowDialogIfInternal( bool isClassGeneratorActive,
                                                                   bool iIsScripterActive,
                                                                   List < Feature > iFeaturesToAddButNotShow,
                                                                   ref bool?     turnContractsOn,
                                                                   ref bool?     turnContractWarningsOn,
                                                                   ref bool      exposeInternalStuff,
                                                                   ref bool      allowControlLogging,
                                                                   out Dictionary < Feature, Feature.Info.I > oLicenseFeatureInfos )
            {
                Dictionary< string , bool > nameVsValue = new Dictionary< string , bool >();

                List<Feature> FeaturesToBeOutput = new List< Feature >()
                {
                    Feature.IxlaTorProduct,
                    Feature.BrimetoProduct,
                    Feature.LeicaProduct,
                    Feature.VerityForNavisworks,
                    Feature.VerityForRevit,
                    Feature.VerityNotForResale,
                    Feature.TechPreview,
                    Feature.VerityCore,
                    Feature.VerityMaintenance,
                    Feature.VerityProduct,
                    Feature.VerityWebProduct,
                    Feature.RomeoCore,
                    Feature.RomeoMaintenance,
                    Feature.RomeoProduct
                };
                // Store the FeaturesToBeOutput to preserve the status of date related things
                Dictionary< Feature , bool > areFeaturesEnabledBeforeDatesAreConsidered = new Dictionary< Feature , bool >();
                // This snapshot is taken before the dialog can change nameVsValue, so later code
                // can tell which values the user switched.
                foreach( Feature verityFeature in FeaturesToBeOutput )
                {
                    bool IsFeatureEnabledLocal = IsEnabled( verityFeature );
                    areFeaturesEnabledBeforeDatesAreConsidered.Add( verityFeature , IsFeatureEnabledLocal );

                    nameVsValue.Add( verityFeature.Name , IsFeatureEnabledLocal );
                }
                if( !isClassGeneratorActive )
                {
                    // Holding the Internal feature turns exposeInternalStuff on but never turns it
                    // off; a caller value of true is kept.
                    bool isInternal = IsEnabled( Feature.Internal );
                    if( !exposeInternalStuff )
                    {
                        if( isInternal )
                        {
                            exposeInternalStuff = true;
                        }
                    }
                    CONTRACTS.Assert( !isClassGeneratorActive, "no need to run this part of the method" );
                    if( !iIsScripterActive )
                    {
                        // The dialog receives the name-to-state map by ref and may change both the
                        // feature values and the four runtime flags.
                        ApplicationRuntimeOptions.ShowDialogToAskInternalUser( ref turnContractsOn,
                                                                               ref turnContractWarningsOn,
                                                                               ref exposeInternalStuff,
                                                                               ref allowControlLogging,
                                                                               ref nameVsValue );
                    }
                    else
                    {
                        // When the scripter is active no dialog is shown and internal exposure is
                        // forced off, even if the Internal feature set it a moment ago.
                        exposeInternalStuff = false;
                    }
                }
                Dictionary<Feature, bool> featuresToBeOutput = new Dictionary< Feature , bool >();
                // Maps the possibly edited values back from names to Feature keys in list order; a
                // missing name leaves result at false, because TryGetValue sets its out value to
                // default.
                for( int i = 0; i < FeaturesToBeOutput.Count; i++ )
                {
                    Feature feature = FeaturesToBeOutput[ i ];
                    bool result;
                    // Key not found.
                    if( !nameVsValue.TryGetValue( feature.Name , out result ) )
                    {
                        CONTRACTS.Fail( "Key not found!" );
                    }
                    featuresToBeOutput.Add( feature , result );
                }

                oLicenseFeatureInfos = new Dictionary<Feature , Feature.Info.I>();
                foreach( var kvp in featuresToBeOutput )
                {
                    Feature.Info.I output = null;
                    if( kvp.Value )
                    {
                        // Compares the edited value with the snapshot taken before the dialog.
                        bool previousValue = areFeaturesEnabledBeforeDatesAreConsidered[ kvp.Key ];
                        DateTime? date = null;
                        // A feature that is enabled now but was disabled before the dialog gets no
                        // date, since its license never had one of its own.
                        if( previousValue != kvp.Value )
                        {
                            // This means that we could not have enabled the license without considering the dates (Gemalto)
                            CONTRACTS.Assert( !previousValue, "must be false by now" );
                            date = null;
                        }
                        else
                        {
                            // A feature that was already enabled gets its real expiration date.
                            date = GetExpirationDateFor( kvp.Key );
                        }
                        output = Feature.Info.CreateEnabled( date );
                    }
                    else
                    {
                        output = Feature.Info.CreateDisabled();
                    }
                    CONTRACTS.Assert( ( null != output ), "must not be null by this point" );
                    oLicenseFeatureInfos.Add( kvp.Key, output );
                }

                // Get the info for all the features the caller requires (e.g. VerityBIM75 wants Revit or Navisworks)
                if( iFeaturesToAddButNotShow != null )
                {
                    foreach( Feature feature in iFeaturesToAddButNotShow )
                    {
                        // Features already in the fixed list, and repeats in the caller's list,
                        // are skipped, so Add never sees a duplicate key here. These extra
                        // features skip the dialog and are evaluated directly.
                        if( !oLicenseFeatureInfos.ContainsKey( feature ) )
                        {
                            Feature.Info.I output = null;

                            if( IsEnabled( feature ) )
                            {
                                output = Feature.Info.CreateEnabled( GetExpirationDateFor( feature ) );
                            }
                            else
                            {
                                output = Feature.Info.CreateDisabled();
                            }
                            oLicenseFeatureInfos.Add( feature, output );
                        }
                    }
                }
            }

            /// <summary>
            /// Returns display text: an expiry sentence when the core feature is enabled, otherwise
            /// the product name with a not-active note. The date comes from the product feature
            /// unless that feature reports itself perpetual, in which case the core feature's date
            /// is used instead.
            /// </summary>
            public string GetExpirationDate()
            {
                // First determine if the license is enabled using the above method
                if( IsEnabled( new List< Feature >(){ mProductCoreFeature } ).AreAllEnabled() )
                {
                    // Then evaluate as to if the license is gemalto or new license
                    // based on the feature.
                    DateTime expirationDate;
                    bool isPerpetualFeatureLicense = false;
                    // The out flag tells whether the product feature has a perpetual license and
                    // decides which date is shown.
                    DateTime tempExpirationDate = GetExpirationDateFor( mProductFeature, out isPerpetualFeatureLicense );
                    // If we have a permanent license here, it means we have an old Gemalto license and the expiration date should not be accurate.
                    if( !isPerpetualFeatureLicense )
                    {
                        expirationDate = tempExpirationDate;
                        CONTRACTS.Assert( !isPerpetualFeatureLicense, "How can we have an expiration date when the license is perpetual?" );
                    }
                    else
                    {
                        CONTRACTS.Assert( isPerpetualFeatureLicense, "We must have got a perpetual license from feature, so try core now!" );
                        bool perp = false;
                        DateTime coreExpirationDate = GetExpirationDateFor( mProductCoreFeature, out perp );
                        CONTRACTS.Assert( !perp, "We must not have a perpetual license here!" );
                        expirationDate = coreExpirationDate;
                    }
                    if( CONTRACTS.ON )
                    {
                        // Extra check only when contracts are on: the core date must come after
                        // the product date. It compares against tempExpirationDate even when the
                        // core date was chosen.
                        CONTRACTS.Assert( ( 0 < DateTime.Compare( GetExpirationDateFor( mProductCoreFeature ), tempExpirationDate ) ), "Feature expiration date should be earlier than core expiration date." );
                    }
                    // Formatted with ToShortDateString, so the text follows the current culture's
                    // short date pattern.
                    return " Expires on : " + expirationDate.ToShortDateString();
                }
                else
                {
                    return mProductName + " is not active.";
                }
            }
        }

        /// <summary>
        /// The variant the factories create: the core feature uses the plain shared checker, and
        /// messages come from the enabled result alone, with no date rules.
        /// </summary>
        private class LeicaConcrete : Base
        {
            public LeicaConcrete( Feature iProductFeature,
                                  Feature iProductCoreFeature,
                                  Feature iProductMaintenance,
                                  string  iProductName )
                : base(  iProductFeature,
                         iProductCoreFeature,
                         iProductMaintenance,
                         iProductName )
            {

            }

            /// <summary>
            /// Judges the core feature like any other feature, with no maintenance or release date
            /// rules.
            /// </summary>
            protected override MELROZO.SharedCode.LicenseInfo.FeatureChecker.I vCreateCoreFeatureChecker(int iFeature, LicensingFlagManager iHasp)
            {
                return MELROZO.SharedCode.LicenseInfo.FeatureChecker.CreateOther( iFeature, iHasp );
            }

            internal override void vShowMessageToUser(Response.IsEnabled.I isEnabledResult)
            {
                // When all features are enabled, only an expiry warning is shown, and only if
                // AddWarningMessage produced text.
                if( isEnabledResult.AreAllEnabled() )
                {
                    MessageLocalized.I warningMessage = MessageLocalized.Create();
                    Feature earliestExpiringFeature = AddWarningMessage( ref warningMessage );
                    if( !warningMessage.IsEmpty() )
                    {
                        ShowMessage( warningMessage, Response.Severity.Warning, earliestExpiringFeature );
                    }
                }
                else
                {
                    MessageLocalized.I errorMessage = MessageLocalized.Create();
                    Response.IsEnabled.UserMessageType type;
                    bool addActivationMessage = true;
                    string productName = GetProductName();
                    // true asks the failure text to include activation guidance; the failure type
                    // returned is not used here.
                    errorMessage = isEnabledResult.GetFailureUserMessage( addActivationMessage, productName, out type );
                    if( !errorMessage.IsEmpty() )
                    {
                        ShowMessage( errorMessage, Response.Severity.Error, null );
                    }
                }
            }
        }

        /// <summary>
        /// Variant whose core check also requires valid maintenance and at least one associated
        /// date, and whose messages go through ShowGemaltoMessageToUser.
        /// </summary>
        private class GemaltoConcrete : Base
        {
            public GemaltoConcrete( Feature iProductFeature,
                                    Feature iProductCoreFeature,
                                    Feature iProductMaintenance,
                                    string  iProductName )
                : base( iProductFeature,
                        iProductCoreFeature,
                        iProductMaintenance,
                        iProductName )
            {
            }

            protected override MELROZO.SharedCode.LicenseInfo.FeatureChecker.I vCreateCoreFeatureChecker( int iFeature,
                                                                                                       LicensingFlagManager iHasp )
            {
                // Passes the maintenance and product features in, so the core checker can check
                // their dates as well.
                return FeatureChecker.CreateVerityCoreConcrete( iFeature, iHasp, GetMaintenanceFeature(), GetProductFeature() );
            }

            internal override void vShowMessageToUser( Response.IsEnabled.I isEnabledResult )
            {
                ShowGemaltoMessageToUser( isEnabledResult );
            }
        }

        /// <summary>
        /// Date-aware checkers built on the shared FeatureChecker.Base, which calls the overrides
        /// below with the feature id and flag manager.
        /// </summary>
        private static class FeatureChecker
        {
            public static MELROZO.SharedCode.LicenseInfo.FeatureChecker.I CreateVerityCoreConcrete( int featureId, LicensingFlagManager hasp,
                                                                                                 Feature iMaintenanceFeature, Feature iProductFeature )
            {
                return new VerityCoreConcrete( featureId, hasp, iMaintenanceFeature, iProductFeature );
            }

            public static MELROZO.SharedCode.LicenseInfo.FeatureChecker.I CreateVerityMaintenanceConcrete( int featureId,
                                                                                                        LicensingFlagManager hasp )
            {
                return new VerityMaintenanceConcrete( featureId, hasp );
            }

            /// <summary>
            /// Core checker that is active only when maintenance is valid for the release date and
            /// some date is known for core, maintenance or product.
            /// </summary>
            private class VerityCoreConcrete : MELROZO.SharedCode.LicenseInfo.FeatureChecker.Base
            {
                private Feature mMaintenanceFeature;
                private Feature mProductFeature;

                public VerityCoreConcrete( int featureId, LicensingFlagManager hasp, Feature iMaintenanceFeature, Feature iProductFeature )
                    : base( featureId, hasp )
                {
                    mMaintenanceFeature = iMaintenanceFeature;
                    mProductFeature = iProductFeature;
                }

                protected override bool vIsActive( int featureId, LicensingFlagManager hasp, ref SelriLia.LicenseChecker.Error.I oError )
                {
                    bool isActive = true;
                    // A separate maintenance checker is built on the same flag manager to read the
                    // maintenance expiry.
                    MELROZO.SharedCode.LicenseInfo.FeatureChecker.I maintenanceChecker = CreateVerityMaintenanceConcrete( mMaintenanceFeature.Identifier, hasp );
                    bool maintYep;
                    DateTime? maintenanceExpirationDate = maintenanceChecker.GetExpirationDate( out maintYep );
                    if( null != maintenanceExpirationDate )
                    {
                        // Maintenance that ends before sVerityReleaseDate makes the core inactive.
                        // Example: maintenance ending a day before that date fails, while
                        // maintenance ending on or after it passes this test.
                        if( maintenanceExpirationDate.Value.Ticks < sVerityReleaseDate.Ticks )
                        {
                            isActive = false;
                        }
                    }
                    else
                    {
                        SelriLia.LicenseChecker.Error.I error = null;
                        // With no maintenance date, the maintenance checker's own active test
                        // decides instead.
                        if( !maintenanceChecker.IsActive( out error ) )
                        {
                            isActive = false;
                        }
                    }

                    if( isActive )
                    {
                        bool coreYep;
                        DateTime? coreExpirationDate = this.GetExpirationDate( out coreYep );
                        bool featureYep;
                        DateTime? featureExpirationDate = MELROZO.SharedCode.LicenseInfo.FeatureChecker.CreateOther( mProductFeature.Identifier, hasp ).GetExpirationDate( out featureYep );
                        // Inactive only when all three dates are missing; any single known date
                        // keeps it active.
                        if( ( null == coreExpirationDate ) &&
                            ( null == maintenanceExpirationDate ) &&
                            ( null == featureExpirationDate ) )
                        {
                            isActive = false;
                        }
                    }

                    if( !isActive )
                    {
                        // Every failure path reports the same DateMatching error.
                        oError = Response.Error.Create( Response.Error.ErrorID.DateMatching );
                    }
                    return isActive;
                }

                /// <summary>
                /// The key is always accepted here; activity is judged only by vIsActive.
                /// </summary>
                protected override bool vIsKeyOkay( int mFeatureId, LicensingFlagManager mHasp )
                {
                    return true;
                }
            }

            /// <summary>
            /// Maintenance checker whose expiry comes straight from the flag manager and whose
            /// activity needs a permanent date on the key plus a good key.
            /// </summary>
            private class VerityMaintenanceConcrete : MELROZO.SharedCode.LicenseInfo.FeatureChecker.Base
            {
                public VerityMaintenanceConcrete( int featureId, LicensingFlagManager hasp )
                    : base( featureId, hasp )
                {
                }

                protected override DateTime? vGetExpirationDate( int featureId,
                                                                 LicensingFlagManager hasp, out bool isPerpetual )
                {
                    // isPerpetual is filled by the flag manager along with the date.
                    return hasp.GetExpirationDate( featureId, out isPerpetual );
                }

                protected override bool vIsActive( int featureId, LicensingFlagManager hasp, ref SelriLia.LicenseChecker.Error.I oError )
                {
                    // Checked first; without a permanent date the error is DateMatching and the
                    // key check is skipped.
                    bool isActive = hasp.CheckForPermanentDateOnKey( featureId );
                    if( !isActive )
                    {
                        oError = Response.Error.Create( Response.Error.ErrorID.DateMatching );
                    }
                    else
                    {
                        // Only reached when the date check passed; the key check may set its own
                        // error.
                        isActive = hasp.IsKeyOkay( ref oError );
                    }
                    return isActive;
                }

                protected override bool vIsKeyOkay( int featureId, LicensingFlagManager hasp )
                {
                    // The key error is discarded, so only the true or false answer reaches the
                    // caller.
                    SelriLia.LicenseChecker.Error.I error = null;
                    return hasp.IsKeyOkay( ref error );
                }
            }
        }
    }
}

/*
 * Answers license questions for features by checking an optional override dictionary first and
 * then a per-feature cache of results. The cache is filled on a miss through the subclass's
 * vGetLicenseInfoFor checker. Every query shares the single LicensingFlagManager created in the
 * constructor. Expiration dates, key ids and web credentials also go through the feature checker,
 * but those are not cached. Warnings are built as localized messages from the manager's day count.
 * RefreshLicenseData empties the overrides and the cache before the subclass pulls fresh data, so
 * results resolved before a refresh are never reused after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelriLia;
using ValneZa.CollageWeb;
namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        public abstract class Base : I,
                                     IRO
        {
            /// <summary>
            /// Subclass supplies the checker for a feature. GetLicenseInfoFor calls it only on a
            /// cache miss, while the expiration date, key id and credential lookups call it on
            /// every request.
            /// </summary>
            protected abstract LicenseInfo.FeatureChecker.I
                vGetLicenseInfoFor(LicenseInfo.Feature feature, LicensingFlagManager hasp);

            internal abstract string vGetApplicationName();

            protected abstract void vPullLicenseData();

            // end virtual methods

            public Base()
            {
                // Created once per instance and handed to every checker, so all feature queries of
                // this object run against the same manager.
                mHasp = LicensingFlagManager.Create();
            }
            
            /// <summary>
            /// Produces only the tail of a warning, or an empty message. Text is added only when
            /// the feature has no override and fewer than 30 whole days remain. Example: 5 days
            /// gives "expires in 5 days.", 1 gives "expires in 1 day." and 0 gives "expires
            /// today.".
            /// </summary>
            public SelriLia.MessageLocalized.I GetLicenseWarningMessageFor(LicenseInfo.Feature featureToCheckFor)
            {
                var warningMessage = MessageLocalized.Create();
                if (CheckingForOverrides(featureToCheckFor) == null)
                {
                    var numWholeDays = MessageLocalized.Component.IntegerComponent.Create(mHasp.GetNumberOfWholeDaysLeft(featureToCheckFor.Identifier), 15);
                    if (numWholeDays.CurrentValue < 30)
                    {
                        warningMessage.Add(MessageLocalized.Component.LocalizableString.Create("expires "));
                        if (numWholeDays.CurrentValue == 0)
                        {
                            warningMessage.Add(MessageLocalized.Component.LocalizableString.Create("today"));
                        }
                        else
                        {
                            warningMessage.Add(MessageLocalized.Component.LocalizableString.Create("in "));
                            warningMessage.Add(numWholeDays);
                            warningMessage.Add(MessageLocalized.Component.LocalizableString.Create(" day"));
                            if (numWholeDays.CurrentValue != 1)
                            {
                                warningMessage.Add(MessageLocalized.Component.LocalizableString.Create("s"));
                            }
                        }
                        warningMessage.Add(MessageLocalized.Component.LocalizableString.Create("."));
                    }
                }
                return warningMessage;

            }

            /// <summary>
            /// The title and a separating space are added only when there is warning text.
            /// Otherwise the empty message itself is returned, so callers can still test IsEmpty on
            /// the result.
            /// </summary>
            protected MessageLocalized.I GetWarningMessage(MessageLocalized.I title, LicenseInfo.Feature featureToCheck)
            {
                var warningMessage = GetLicenseWarningMessageFor(featureToCheck);
                if (warningMessage.IsEmpty() == false)
                {
                    var message = MessageLocalized.Create();
                    message.Add(title);
                    message.Add(MessageLocalized.Component.LocalizableString.Create(" "));
                    message.Add(warningMessage);
                    return message;
                }
                return warningMessage;
            }

            
            /// <summary>
            /// Each feature maps to true only when it has an override that carries an expiration
            /// date. Features with no override, or overrides with a null date, map to false. A
            /// feature listed twice makes Dictionary.Add throw ArgumentException.
            /// </summary>
            public LicenseInfo.Response.DateChecking.I IsADateAssociatedWithAnyOf(System.Collections.Generic.IEnumerable<LicenseInfo.Feature> featureList)
            {
                Dictionary<Feature, bool> results = new Dictionary<Feature, bool>();
                foreach (var feature in featureList)
                {
                    var result = false;

                    result = this.CheckForDateInOverrides(feature).HasValue;
                    results.Add(feature, result);

                }

                return LicenseInfo.Response.DateChecking.Create(results);
            }

            /// <summary>
            /// Each feature is resolved override-first, then through the cached license check. A
            /// feature listed twice keeps its first result. When contracts are on, a check confirms
            /// that the later result matches the first one.
            /// </summary>
            public LicenseInfo.Response.IsEnabled.I IsEnabled(System.Collections.Generic.IEnumerable<LicenseInfo.Feature> featureList)
            {
                Dictionary<Feature, LicenseChecker.IIsEnabledResult> results = new Dictionary<Feature, LicenseChecker.IIsEnabledResult>();
                foreach (var featureToCheck in featureList)
                {
                    var result = this.CheckingForOverrides(featureToCheck);

                    if (result == null)
                    {
                        result = this.GetLicenseInfoFor(featureToCheck, this.mHasp);
                    }

                    CONTRACTS.Assert(result != null, "Result should have value");

                    if (results.ContainsKey(featureToCheck))
                    {
                        if (CONTRACTS.ON)
                        {
                            CONTRACTS.Assert(results[featureToCheck].Equals(result), "Bad. The Same feature ID maps to more than one results.");
                        }
                    }
                    else
                    {
                        results.Add(featureToCheck, result);
                    }

                }

                

                // When user debug logging is enabled, a table of name, identifier and active flag
                // is built and passed to WriteToIfDifferent together with the fixed Guid.
                if ( DebugLogger.ENABLE_USER_DEBUG_LOGGING == true )
                {
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine("-----------------------------------------------------------------------------------------");
                    sb.AppendLine("Response.IsEnabled.I IsEnabled(IEnumerable<Feature> featureList)");
                    foreach (var result in results)
                    {
                        sb.AppendLine(result.Key.Name + " : " + result.Key.Identifier.ToString() + " : " + result.Value.IsActive().ToString());
                    }
                    sb.AppendLine("-----------------------------------------------------------------------------------------");
                    DebugLogger.WriteToIfDifferent(sb.ToString(),
                                                   Guid.Parse("5F13DCFF-6F3F-4311-B509-9BD49DC73298"));
                }
                
                return LicenseInfo.Response.IsEnabled.Create(results);
            }

            /// <summary>
            /// A null return means there is no override, which tells callers to fall through to the
            /// real license check. An override that is present becomes either the shared Active
            /// result or the shared NoFeatureFound result. A null override dictionary counts as no
            /// overrides.
            /// </summary>
            private SelriLia.LicenseChecker.IIsEnabledResult CheckingForOverrides(LicenseInfo.Feature faet)
            {
                SelriLia.LicenseChecker.IIsEnabledResult result = null;
                LicenseInfo.Feature.Info.I value = null;
                if (mIsEnabledOverrides != null && mIsEnabledOverrides.TryGetValue(faet, out value))
                {
                    if (value.IsEnabled())
                    {
                        result = LicenseInfo.Response.IsEnabled.Active;
                    }
                    else
                    {
                        result = LicenseInfo.Response.IsEnabled.NoFeatureFound;
                    }
                }
                return result;
            }



            /// <summary>
            /// Returns null when no overrides are set, when the feature has no entry, or when its
            /// entry has no date. Otherwise it returns the date stored in the override.
            /// </summary>
            private DateTime? CheckForDateInOverrides(LicenseInfo.Feature faet)
            {
                DateTime? result = null;
                if (mIsEnabledOverrides != null)
                {
                    LicenseInfo.Feature.Info.I value = null;
                    if (mIsEnabledOverrides.TryGetValue(faet, out value))
                    {
                        result = value.GetExpirationDate();
                    }
                }
                return result;
            }

            /// <summary>
            /// Turns the checker's verdict into one of the shared result instances. Success gives
            /// Active, and failure gives the error's mapped result. An inactive verdict that comes
            /// with no error trips a contract failure and reports KeyCorrupt.
            /// </summary>
            private static LicenseChecker.IIsEnabledResult GetIsEnabledResult(LicenseInfo.FeatureChecker.I info)
            {
                LicenseChecker.IIsEnabledResult result;
                LicenseChecker.Error.I oError = null;
                if (info.IsActive(out oError))
                {
                    result = LicenseInfo.Response.IsEnabled.Active;
                }
                else
                {
                    if (oError != null)
                    {
                        return oError.GetResult();
                    }
                    
                    CONTRACTS.Fail("should never be here");
                    return LicenseInfo.Response.IsEnabled.KeyCorrupt;
                }
                return result;
            }


            /// <summary>
            /// Uses the same override-then-cache order as the list overload. The comparisons with
            /// == work because every result is one of the static readonly instances declared in
            /// Response.IsEnabled.
            /// </summary>
            public bool IsEnabled(LicenseInfo.Feature product)
            {
             
                var result = CheckingForOverrides(product);
                if (result != null)
                {
                    if (result == LicenseInfo.Response.IsEnabled.Active)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                result = GetLicenseInfoFor(product, mHasp);

                if (result == LicenseInfo.Response.IsEnabled.Active)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }


            
            /// <summary>
            /// On a cache miss it asks the subclass for a checker, converts that checker's verdict
            /// and stores the result. Each feature therefore touches the key at most once until
            /// RefreshLicenseData clears the cache. A null feature returns NoFeatureFound after a
            /// contract failure and is not cached.
            /// </summary>
            private LicenseChecker.IIsEnabledResult GetLicenseInfoFor(LicenseInfo.Feature feature, LicensingFlagManager hasp)
            {
                var result = LicenseInfo.Response.IsEnabled.NoFeatureFound;
                if (feature != null)
                {
                    // A failed TryGetValue resets result to null before the branch reassigns it.
                    // The initial NoFeatureFound value therefore survives only on the null-feature
                    // path.
                    if (this.mIsEnabledState.TryGetValue(feature, out result) == false)
                    {
                        var featureInfo = this.vGetLicenseInfoFor(feature, hasp);
                        result = GetIsEnabledResult(featureInfo);
                        this.mIsEnabledState.Add(feature, result);
                    }
                }
                else
                {
                    CONTRACTS.Fail("Feature is null.");
                }

                return result;
            }

            /// <summary>
            /// Cache keyed by Feature reference. It is emptied only by RefreshLicenseData, so
            /// changes on the key are not seen until then.
            /// </summary>
            private IDictionary<Feature, LicenseChecker.IIsEnabledResult> mIsEnabledState = new Dictionary<Feature, LicenseChecker.IIsEnabledResult>();

            private FeatureChecker.I GetLicenseInfoFeatureChecker(LicenseInfo.Feature feature, LicensingFlagManager hasp)
            {
                return this.vGetLicenseInfoFor(feature, hasp);
            }



            /// <summary>
            /// A perpetual license is reported as DateTime.MaxValue, so callers comparing against
            /// "now" treat it as never expiring.
            /// </summary>
            public DateTime GetExpirationDateFor(LicenseInfo.Feature verityCore)
            {
                bool isPerpetual = false;
                DateTime expDate = this.GetExpirationDateFor(verityCore, out isPerpetual);
                if (isPerpetual)
                {
                    expDate = DateTime.MaxValue;
                }
                return expDate;
            }

            /// <summary>
            /// Not cached, so each call reads through a new checker. A null date becomes
            /// default(DateTime), which is 0001-01-01. With contracts on, the asserts require a
            /// date to be present exactly when the license is not perpetual.
            /// </summary>
            public DateTime GetExpirationDateFor(LicenseInfo.Feature iFeature, out bool oIsPerpetual)
            {
                oIsPerpetual = false;
                var expDate = GetLicenseInfoFeatureChecker(iFeature, mHasp).GetExpirationDate(out oIsPerpetual);
                if (CONTRACTS.ON)
                {
                    if (expDate.HasValue)
                    {
                        CONTRACTS.Assert(oIsPerpetual == false, "How can we have an expiration date when the license is perpetual?");
                    }

                    if (!expDate.HasValue)
                    {
                        CONTRACTS.Assert(oIsPerpetual == true, "We must have a perpetual license if the expiration date is null!");
                    }                    
                }
                return expDate.GetValueOrDefault();
            }

            public string GetKeyId(LicenseInfo.Feature iFeature)
            {
                return GetLicenseInfoFeatureChecker(iFeature, mHasp).GetKeyId();
            }

            /// <summary>
            /// Keeps the caller's dictionary itself rather than a copy. RefreshLicenseData later
            /// calls Clear on it, which empties the caller's dictionary too. Overrides take effect
            /// at once because they are consulted before the cache.
            /// </summary>
            public void SetIsEnabledOverrides(System.Collections.Generic.IDictionary<LicenseInfo.Feature, LicenseInfo.Feature.Info.I> iIsEnabledOverrides)
            {
                this.mIsEnabledOverrides = iIsEnabledOverrides;
            }

            //---------- interface IRO ---------------
            private LicensingFlagManager mHasp;

            private IDictionary<LicenseInfo.Feature, LicenseInfo.Feature.Info.I> mIsEnabledOverrides;
            /// <summary>
            /// Always reads through the VerityWebProduct checker and passes that feature's
            /// identifier. On failure the credential is set to null and false is returned after a
            /// contract failure.
            /// </summary>
            public bool TryGetWebCredentials(out Credential.I ioCredential)
            {
                var featureChecker = GetLicenseInfoFeatureChecker( LicenseInfo.Feature.VerityWebProduct, mHasp);
                byte[] credentials = null;
                var result = featureChecker.TryGetWebCredentials(  LicenseInfo.Feature.VerityWebProduct.Identifier,  out credentials);
                if (result == true)
                {
                    ioCredential = Credential.Create( credentials );
                    return result;
                }
                else
                {
                    ioCredential = null;
                    CONTRACTS.Fail("Unable to get credentials from the key.");
                    return result;
                }
            }

            /// the level will say which dialog to show
            protected void ShowMessage(MessageLocalized.I message, Response.Severity level, LicenseInfo.Feature iProductCoreFeature)
            {

                // Shows nothing when the application tools instance exists and has dialogs turned
                // off. When SingletonInstance is null, the dialog is still shown.
                if (ApplicationTools.SingletonInstance != null && ApplicationTools.SingletonInstance.ShowDialogsandHTMLReports == false)
                {
                    return;
                }

                var productName = this.vGetApplicationName();

                switch (level)
                {
                    case Response.Severity.None:
                        CONTRACTS.Fail("level not defined!");
                        break;
                    // The warning dialog also needs the core feature's expiration date and key id,
                    // so it triggers two more key reads. The error dialog needs neither.
                    case Response.Severity.Warning:
                        LicenseMessenger.Warning.Show(
                            message,
                            productName,
                            this.GetExpirationDateFor(iProductCoreFeature),
                            GetKeyId(iProductCoreFeature));

                        break;
                    case Response.Severity.Error:
                        LicenseMessenger.Error.Show(
                            message,
                            productName);
                        break;

                    default:
                        CONTRACTS.Fail("unexpected answer");
                        break;
                }
            }

            public PhoneHomeData.I GetPhoneHomeInfo()
            {
                return this.mHasp.GetPhoneHomeInfo();
            }

            /// <summary>
            /// Order matters: overrides and cache are cleared before vPullLicenseData, so nothing
            /// stale answers queries made after the refresh.
            /// </summary>
            public void RefreshLicenseData()
            {
                if (mIsEnabledOverrides != null)
                {
                    mIsEnabledOverrides.Clear();
                }
                mIsEnabledState.Clear();
                this.vPullLicenseData();
            }
        }
    }
}

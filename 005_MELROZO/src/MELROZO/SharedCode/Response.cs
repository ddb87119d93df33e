/*
 * Holds the result types that license queries return. IsEnabled declares a fixed set of shared
 * ConcreteResult instances, one per ID, which other code compares by reference. It also turns
 * per-feature results into a user-facing failure message. Error wraps an ErrorID and maps it onto
 * one of those shared results. DateChecking reports whether any feature's override carries a date.
 * Severity chooses which dialog ShowMessage opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelriLia;
namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        public partial class Response
        {
            public Response()
            {
            }

            public class DateChecking
            {
                internal static I Create(Dictionary<Feature, bool> results)
                {
                    return new DateCheckingConcrete(results);
                }

                private class DateCheckingConcrete : I
                {
                    private Dictionary<Feature, bool> results;
                    public DateCheckingConcrete(Dictionary<Feature, bool> results)
                    {
                        this.results = results;
                    }


                    /// <summary>
                    /// Stops at the first true value. An empty dictionary gives false.
                    /// </summary>
                    public bool AreAnyDateAssociated()
                    {
                        bool isAnyFeatureAssociatedWithDate = false;

                        foreach (bool iResult in this.results.Values)
                        {
                            if (iResult == true)
                            {
                                isAnyFeatureAssociatedWithDate = true;
                                break;
                            }
                        }

                        return isAnyFeatureAssociatedWithDate;
                    }


                    /// <summary>
                    /// Returns "Corrupt Key" when no feature has a date, which includes an empty
                    /// input. Returns null when at least one feature has a date, so callers must
                    /// handle null.
                    /// </summary>
                    public MessageLocalized.I GetFailureUserMessage()
                    {
                        if (AreAnyDateAssociated() == false)
                        {
                            MessageLocalized.I message = MessageLocalized.Create();
                            message.Add(MessageLocalized.Component.LocalizableString.Create("Corrupt Key"));
                            return message;
                        }
                        return null;
                    }

                }

                public interface I
                {
                    bool AreAnyDateAssociated();
                    MessageLocalized.I GetFailureUserMessage();
                }
            }


            public class IsEnabled
            {
                public static I Create(Dictionary<Feature, SelriLia.LicenseChecker.IIsEnabledResult> results)
                {
                    return new IsEnabledMessageConcrete(results);
                }

                /// <summary>
                /// The only result instances. Code elsewhere compares results with ==, so a new
                /// outcome must be declared here and not constructed where it is used. The second
                /// argument marks key errors, and GetFailureUserMessage uses that flag to choose
                /// description text.
                /// </summary>
                public static readonly SelriLia.LicenseChecker.IIsEnabledResult Active = 
                    new ConcreteResult(ID.Active, false);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoFeatureFound = 
                    new ConcreteResult(ID.NoFeatureFound, false);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult RemoteDesktop =
                    new ConcreteResult( ID.RemoteDesktop, true );

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoKeyFound =
                       new ConcreteResult(ID.NoKeyFound, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult KeyCorrupt =
                    new ConcreteResult(ID.KeyCorrupt, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult Expired =
                    new ConcreteResult(ID.Expired, false);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoConnectionToServer =
                    new ConcreteResult( ID.NoConnectionToServer, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoResponseFromServer =
                    new ConcreteResult( ID.NoResponseFromServer, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoLicenseFound =
                    new ConcreteResult(ID.NoLicenseFound, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult CorruptBuild =
                    new ConcreteResult(ID.CorruptBuild, true);

                public static readonly SelriLia.LicenseChecker.IIsEnabledResult NoDecryptionKeyFound =
                    new ConcreteResult(ID.NoDecryptionKeyFound, true);

                /// <summary>
                /// These values are used only inside this class, by the display switch and by the
                /// description lookup.
                /// </summary>
                enum ID
                {
                    NoFeatureFound = 0,
                    Expired = 1,
                    KeyCorrupt = 2,
                    Active = 3,
                    RemoteDesktop = 4,
                    NoKeyFound = 5,
                    NoConnectionToServer = 6,
                    NoResponseFromServer = 7,
                    NoLicenseFound = 8,
                    CorruptBuild = 9,
                    NoDecryptionKeyFound = 10,
                }

                private class IsEnabledMessageConcrete : I
                {
                    private Dictionary< Feature, SelriLia.LicenseChecker.IIsEnabledResult> mResults;
                    public IsEnabledMessageConcrete(Dictionary<Feature, SelriLia.LicenseChecker.IIsEnabledResult> results)
                    {
                        this.mResults = results;
                    }


                    /// <summary>
                    /// Compares each result by reference with the shared Active instance. An empty
                    /// result set counts as all enabled.
                    /// </summary>
                    public bool AreAllEnabled()
                    {
                        bool active = true;
                        foreach (var iResult in this.mResults.Values)
                        {
                            if (iResult != IsEnabled.Active)
                            {
                                active = false;
                                break;
                            }
                        }
                        return active;
                    }

                   

                    /// <summary>
                    /// Groups feature ids under their result, so features with the same outcome
                    /// share one line. The out value starts as Expired and only changes in the two
                    /// named single-outcome cases. It therefore stays Expired on every other path,
                    /// including an all-Active set.
                    /// </summary>
                    public MessageLocalized.I GetFailureUserMessage(bool iAddDescriptionToFeatureOutput, string iProductName, out UserMessageType oLicenseKeyWasFound)
                    {
                       
                        oLicenseKeyWasFound = UserMessageType.Expired;
                        

                        Dictionary<SelriLia.LicenseChecker.IIsEnabledResult, List<int>> results = new Dictionary<SelriLia.LicenseChecker.IIsEnabledResult, List<int>>();
                        foreach (var keyValuePair in this.mResults)
                        {
                            if (false == results.ContainsKey(keyValuePair.Value))
                            {
                                results.Add(keyValuePair.Value, new List<int>());
                            }

                            results[keyValuePair.Value].Add(keyValuePair.Key.Identifier);
                        }

                        // Special texts apply only when every feature has the same outcome. Mixed
                        // outcomes always fall through to the table below.
                        if (results.Count == 1)
                        {
                            if (results.First().Key == IsEnabled.NoFeatureFound ||
                                results.First().Key == IsEnabled.NoKeyFound )
                            {
                                oLicenseKeyWasFound = UserMessageType.NoKeyFound;
                                return MessageLocalized.Create(MessageLocalized.Component.LocalizableString.Create( "There was no key found."));
                            }
                            else if (results.First().Key == IsEnabled.RemoteDesktop)
                            {
                                oLicenseKeyWasFound = UserMessageType.RemoteDesktopNotAllowed;
                                return MessageLocalized.Create(MessageLocalized.Component.LocalizableString.Create("Remote Desktop is not allowed."));
                            }
                            else if (results.First().Key.IsAKeyError() == true )
                            {
                                var str = results.First().Key.GetDescription();
                                if (String.IsNullOrWhiteSpace(str) == false)
                                {
                                    return MessageLocalized.Create(MessageLocalized.Component.LocalizableString.Create(str));
                                }
                            }
                        }

                        // if all else fails - do the following to generate the dialog.
                        var sb = new StringBuilder();
                        // The header lines are added only when asked for. The product name is
                        // inserted as given, even when it is null or empty.
                        if (iAddDescriptionToFeatureOutput == true)
                        {
                            sb.AppendLine("Your " + iProductName + " license is not valid.");
                            sb.AppendLine("Take a screenshot of this dialog and send to support.");
                            sb.AppendLine();
                        }

                        foreach (var key in results)
                        {

                            var displayValue = GetDisplayValue(key.Key);

                            // Outcomes with a blank display value are left out of the table.
                            // Active is blank, and so are the IDs the display switch does not
                            // list, such as NoKeyFound, the server results, NoLicenseFound and
                            // CorruptBuild. Those outcomes can therefore only appear through the
                            // single-outcome texts above.
                            if (false == String.IsNullOrWhiteSpace(displayValue) )
                            {
                                StringBuilder values = new StringBuilder();
                                foreach (var feature in key.Value)
                                {
                                    values.Append(feature);
                                    values.Append(",");
                                }

                                // Drops the trailing comma. Example: ids 1 and 2 become "1,2".
                                if (values.Length > 0)
                                {
                                    values.Length = values.Length - 1;
                                }

                                // The display value is right-aligned in ten characters. Example:
                                // features 1 and 2, both Expired, produce the line "Feature
                                // Expired : 1,2", with no padding because the label is longer than
                                // ten characters.
                                sb.AppendFormat("{0,10} : {1}", displayValue, values);
                                sb.AppendLine();
                            }
                        }


                        return MessageLocalized.Create(MessageLocalized.Component.StringVerbatim.Create(sb.ToString()));
                    }
                    

                    private string GetDisplayValue(SelriLia.LicenseChecker.IIsEnabledResult key)
                    {
                        return ( key.GetDisplayValue());
                    }
                }


                private class ConcreteResult : SelriLia.LicenseChecker.IIsEnabledResult
                {
                    private ID mResultID;

                    private bool mIsAKeyError;

                    public ConcreteResult(IsEnabled.ID active, bool isAKeyError)
                    {
                        this.mResultID = active;
                        this.mIsAKeyError = isAKeyError;
                    }

                    /// <summary>
                    /// Active gives null and IDs with no case give an empty string. Both count as
                    /// blank in the table.
                    /// </summary>
                    public string GetDisplayValue()
                    {
                        var value = string.Empty;
                        switch (this.mResultID)
                        {
                            case ID.NoFeatureFound:
                                value = "No Feature";
                                break;

                            case ID.Expired:
                                value = "Feature Expired";
                                break;

                            case ID.KeyCorrupt:
                                value = "Corrupt Key";
                                break;

                            case ID.Active:
                                value = null;
                                break;

                            case ID.RemoteDesktop:
                                value = null;
                                CONTRACTS.Fail("should not reach here");
                                break;

                            case ID.NoDecryptionKeyFound:
                                value = "No decryption key found";
                                break;
                            default:
                                break;
                        }

                        return value;
                    }

                    /// <summary>
                    /// Active and Expired have no entry in the lookup, so they cause a contract
                    /// failure and return null. NoFeatureFound has an entry whose value is null.
                    /// </summary>
                    public string GetDescription()
                    {
                        var dict = GetDescriptionDictionary();
                        string targetString = null;
                        if (dict.TryGetValue(this.mResultID, out targetString))
                        {
                            return targetString;
                        }

                        CONTRACTS.Fail("unexpected value");
                        return null;
                    }

                    /// <summary>
                    /// The lookup is rebuilt on every call. Any ID without an entry takes the
                    /// contract-failure path in GetDescription.
                    /// </summary>
                    private Dictionary<IsEnabled.ID, string> GetDescriptionDictionary()
                    {
                        var descriptionLookup = new Dictionary<ID, string>()
                        {
                            {ID.NoKeyFound, "There was no key found."},
                            {ID.RemoteDesktop, "Remote Desktop is not allowed."},
                            {ID.NoFeatureFound, null },
                            {ID.NoConnectionToServer, "The License Server could not be found."},
                            {ID.NoResponseFromServer, "There was no response from the License Server."},
                            {ID.KeyCorrupt, "The key is in a corrupt state"},
                            {ID.NoLicenseFound, "There are no licenses left on server."},
                            {ID.CorruptBuild, "This build is invalid."},
                            {ID.NoDecryptionKeyFound, "There was no decription key found."}
                        };
                        return descriptionLookup;
                    }

                    public bool IsAKeyError()
                    {
                        return this.mIsAKeyError;
                    }

                    /// <summary>
                    /// Two results are equal only when both the ID and the key-error flag match.
                    /// Any other implementation of the interface compares unequal.
                    /// </summary>
                    public bool Equals(SelriLia.LicenseChecker.IIsEnabledResult iOtherResult)
                    {
                        bool equal;
                        var result = iOtherResult as ConcreteResult;
                        if (result == null)
                        {
                            equal = false;
                            if (CONTRACTS.ON)
                            {
                                CONTRACTS.Fail("Casting to ConcreteResult failed.");
                            }
                        }
                        else
                        {
                            bool hasResultMatch = this.mResultID == result.mResultID;
                            bool hasKeyMatch = this.mIsAKeyError == result.mIsAKeyError;
                            equal = hasResultMatch && hasKeyMatch;
                        }
                        return equal;
                    }


                    public bool IsActive()
                    {
                        return  this.mResultID == ID.Active;
                    }
                }

                public interface I
                {
                    bool AreAllEnabled();
                    MessageLocalized.I GetFailureUserMessage(bool iAddDescriptionToFeatureOutput, string iProductName, out UserMessageType oLicenseKeyWasFound);
                }

                public enum UserMessageType
                {
                    None,
                    NoKeyFound,
                    Expired,
                    RemoteDesktopNotAllowed
                }
            }

            public static partial class Error
            {
                internal static I Create(ErrorID iType)
                {

                    var toRet = new Concrete(iType);
                    if (CONTRACTS.ON)
                    {
                        CONTRACTS.Assert(toRet != null, "bdd cast");
                    }
                    return toRet;
                }

                private class Concrete :
                       I,
                        SelriLia.LicenseChecker.Error.I
                {
                    private ErrorID mError;

                    public Concrete(ErrorID iErrorID)
                    {
                        this.mError = iErrorID;
                    }


                    /// <summary>
                    /// Two errors are equal when their ErrorID values match. Other implementations
                    /// compare unequal after a contract failure.
                    /// </summary>
                    public bool Equals(SelriLia.LicenseChecker.Error.I iOther)
                    {
                        bool isSame;
                        var other = iOther as Concrete;
                        if (other == null)
                        {
                            CONTRACTS.Fail("Failed to convert Error.I to Concrete Error.");
                            isSame = false;
                        }
                        else
                        {
                            isSame = this.mError == other.mError;
                        }
                        return isSame;
                    }

                    /// <summary>
                    /// Builds a three-line text of the ID, the mapped display value and the mapped
                    /// description. Results without a description, such as Expired, show "No
                    /// Description".
                    /// </summary>
                    public string GetDisplayString()
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine("Error ID : " + mError.ToString());
                        var result = this.GetResult();
                        sb.AppendLine("Error Result : " + result.GetDisplayValue());

                        var resultDescription = result.GetDescription();
                        if (string.IsNullOrEmpty(resultDescription))
                        {
                            resultDescription = "No Description";
                        }
                        sb.AppendLine("Error Result Description : " + resultDescription);

                        return (sb.ToString());
                    }


                    /// <summary>
                    /// Maps each error onto the shared IsEnabled instance that IsActive's caller
                    /// returns. An ErrorID with no case, such as LicenseSystemError, keeps the
                    /// initial Active after a contract failure.
                    /// </summary>
                    public SelriLia.LicenseChecker.IIsEnabledResult GetResult()
                    {
                        var result = IsEnabled.Active;

                        switch (this.mError)
                        {
                            case ErrorID.DateMatching:
                                result = IsEnabled.KeyCorrupt;
                                break;

                            case ErrorID.FeatureNotFound:
                                result = IsEnabled.NoFeatureFound;
                                break;

                            case ErrorID.FeatureExpired:
                                result = IsEnabled.Expired;
                                break;

                            case ErrorID.KeyNotFound:
                                result = IsEnabled.NoKeyFound;
                                break;

                            case ErrorID.NoConnectionToServer:
                                result = IsEnabled.NoConnectionToServer;
                                break;

                            case ErrorID.NoResponseFromServer:
                                result = IsEnabled.NoResponseFromServer;
                                break;

                            case ErrorID.NoLicenseFound:
                                result = IsEnabled.NoLicenseFound;
                                break;

                            case ErrorID.CorruptBuild:
                                result = IsEnabled.CorruptBuild;
                                break;

                            case ErrorID.DecryptionKeyNotFound:
                                result = IsEnabled.NoDecryptionKeyFound;
                                break;
                            default:
                                CONTRACTS.Fail("unexpected value");
                                break;
                        }

                        return result;
                    }


                }
                
                public interface I : SelriLia.LicenseChecker.Error.I { }

                public enum ErrorID
                {
                    DateMatching,
                    FeatureNotFound,
                    FeatureExpired,
                    KeyNotFound,
                    NoConnectionToServer,
                    CorruptBuild,
                    LicenseSystemError,
                    NoResponseFromServer,
                    NoLicenseFound,
                    DecryptionKeyNotFound,
                }
            }

            /// <summary>
            /// ShowMessage treats None and any unlisted value as a contract failure and shows
            /// nothing.
            /// </summary>
            public enum Severity
            {
                None,
                Warning,
                Error,              
            }
        }
    }
}

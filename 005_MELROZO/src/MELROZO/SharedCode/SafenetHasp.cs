/*
 * Implements LicensingFlagManager on top of the Hasp API. Each query logs in to the key for a
 * feature id, reads session-info XML or a key file, and then logs out. mHasp holds the open
 * session between those steps, and a failed login leaves it null, which each reader checks before
 * touching the key. An expiration date comes from exp_date, or from time_start plus total_time,
 * with license_type marking perpetual licenses. For the maintenance feature it can optionally be
 * cross-checked against a date stored in the key's read-write file. Web credentials are read from
 * a read-only memory file whose id and size come from the key-info XML.
 */
using Aladdin.HASP;

using System;
using System.Xml.Linq;
using SelriLia;
namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        

        public class SafenetHasp : LicensingFlagManager
        {
            /// <summary>
            /// Default for the maintenance date cross-check. A non-null constructor argument
            /// replaces it per instance.
            /// </summary>
            private static bool DEFAULTVALUE_PERFOR_MAINTENANCE_DATE_CHECKING = true;

            private Hasp mHasp;

            private bool mPerformMainetenanceDateChecking = DEFAULTVALUE_PERFOR_MAINTENANCE_DATE_CHECKING;

            /// <summary>
            /// Requests the feature id, its license element and the key's id and type. The
            /// expiration and perpetual lookups read feature/license from the reply.
            /// </summary>
            private string mInfoFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                         "<haspformat root=\"hasp_info\">" +
                                         "    <feature>" +
                                         "        <attribute name=\"id\" />" +
                                         "        <element name=\"license\" />" +
                                         "        <hasp>" +
                                         "          <attribute name=\"id\" />" +
                                         "          <attribute name=\"type\" />" +
                                         "        </hasp>" +
                                         "    </feature>" +
                                         "</haspformat>";

            /// <summary>
            /// A null argument keeps the default of true.
            /// </summary>
            public SafenetHasp(bool? iPerformMainetenanceDateChecking = null)
            {
                if ( iPerformMainetenanceDateChecking != null )
                {
                    this.mPerformMainetenanceDateChecking = iPerformMainetenanceDateChecking.Value;
                }

                
            }

            /// <summary>
            /// The shared helper sets mHasp through ref. With contracts on, a null session must
            /// come with a status other than StatusOk. Passing true for iLogOutImmediately suits
            /// status-only probes that need no open session.
            /// </summary>
            protected HaspStatus GetStatus(int featureId, bool iLogOutImmediately)
            {
                var hasp = SharedSafenetHasp.LoginAndReturnStatusStatus(
                    featureId,
                    ref this.mHasp);

                if (CONTRACTS.ON && this.mHasp == null)
                {
                    CONTRACTS.Assert(hasp != HaspStatus.StatusOk, "something must not be okay");
                }

                if (iLogOutImmediately)
                {
                    this.Logout();
                }
                return hasp;
            }

            /// <summary>
            /// Only HaspNotFound and FeatureNotFound count as no key. Every other status, for
            /// example TerminalServiceDetected, returns true with a null error.
            /// </summary>
            protected override bool vIsAKeyFound(int featureId, out SelriLia.LicenseChecker.Error.I oError)
            {
                var currentStatus = GetStatus(featureId, true);
                

                oError = null;
                if (currentStatus == HaspStatus.HaspNotFound)
                {
                    oError = LicenseInfo.Response.Error.Create(LicenseInfo.Response.Error.ErrorID.KeyNotFound);
                    return false;
                }

            

                if (currentStatus == HaspStatus.FeatureNotFound)
                {
                    oError = LicenseInfo.Response.Error.Create(LicenseInfo.Response.Error.ErrorID.FeatureNotFound);
                    return false;
                }
           
        

                return true;
            }
            
            protected override bool vIsRemoteDesktopActive(int featureId)
            {
                if (GetStatus(featureId, true) == HaspStatus.TerminalServiceDetected)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Leaves the session open for the caller on StatusOk. Any other status clears mHasp,
            /// so callers test it for null.
            /// </summary>
            protected override void vLogin( int featureId )
            {
                var status = GetStatus(featureId, false);
                if (status != HaspStatus.StatusOk)
                {
                    this.mHasp = null;
                }
                else
                {
                    CONTRACTS.Assert(this.mHasp != null, "must be defined by now");
                }
            }

            /// <summary>
            /// mHasp is cleared only when logout reports StatusOk. After a failed logout the
            /// reference stays set.
            /// </summary>
            protected override void vLogout()
            {
                if (this.mHasp != null)
                {
                    var status = this.mHasp.Logout();
                    if (status == HaspStatus.StatusOk)
                    {
                        this.mHasp = null;
                    }
                }
            }

      
            /// <summary>
            /// Tries three sources in order: exp_date, then time_start plus total_time, then
            /// license_type. All times are seconds since the Unix epoch in UTC. Example: time_start
            /// 1000 and total_time 86400 give 1970-01-02 00:16:40 UTC. With none of them present
            /// the result is null and not perpetual.
            /// </summary>
            protected override DateTime? vGetExpirationDate(int featureId, out bool isPertetual)
            {
                DateTime? featureExpirationDate = null;
                isPertetual = false;
                // When the login fails mHasp is null, the parsing is skipped and the date stays
                // null.
                this.Login(featureId);
                if (this.mHasp != null)
                {
                    string outXmlInfo = null;
                    var st = this.mHasp.GetSessionInfo(mInfoFormat, ref outXmlInfo);
                    if (st == HaspStatus.StatusOk)
                    {
                        var wholeElement = XElement.Parse(outXmlInfo);
                        var wholeFeatureElement = wholeElement.Element("feature");

                        if (wholeFeatureElement != null)
                        {
                            var licenseElement = wholeFeatureElement.Element("license");

                            if (licenseElement != null)
                            {                                
                                var expirationWholeElement = licenseElement.Element("exp_date");
                                if (expirationWholeElement != null)
                                {
                                    double? expirationTimeInSeconds = GetNSecondsFrom(expirationWholeElement);

                                    if (expirationTimeInSeconds.HasValue)
                                    {
                                        // exp_date is taken as seconds since 1970-01-01 UTC. The
                                        // resulting DateTime has Kind Utc.
                                        featureExpirationDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                        featureExpirationDate = featureExpirationDate.Value.AddSeconds(expirationTimeInSeconds.Value);
                                    }
                                    else
                                    {
                                        CONTRACTS.Fail("no time string available");                                     
                                    }
                                }
                                else
                                {
                                    // There is no need to check whether exp_date exists, but since my checkin accidentally
                                    // added dates to some of the files on key ( on the key; I do not know why ), we need to first
                                    // see if those elements exist, and if they do, do not assume they are supposed to be there
                                    var startTimeElement = licenseElement.Element( "time_start" );
                                    // Both elements must be present, because the end date is their
                                    // sum.
                                    var totalTimeElement = licenseElement.Element( "total_time" );


                                    if ( startTimeElement != null && totalTimeElement != null)
                                    {
                                        var startAsDouble = GetNSecondsFrom(startTimeElement);
                                        var totalDurationAsDouble = GetNSecondsFrom(totalTimeElement);

                                        if ( startAsDouble.HasValue && totalDurationAsDouble.HasValue )
                                        {
                                            featureExpirationDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                            featureExpirationDate = featureExpirationDate.Value.AddSeconds(startAsDouble.Value);
                                            featureExpirationDate = featureExpirationDate.Value.AddSeconds(totalDurationAsDouble.Value);
                                           
                                        }
                                        else
                                        {
                                            CONTRACTS.Fail("invalid date");
                                        }                                        
                                    }
                                    else
                                    {
                                        var typeElement = licenseElement.Element("license_type");
                                        if ( typeElement != null ) 
                                        {
                                            // Only the exact lowercase text "perpetual" sets the
                                            // flag. Other license types leave it false with a null
                                            // date.
                                            if ( typeElement.Value == "perpetual" )
                                            {
                                                isPertetual = true;
                                            }
                                        }   
                                    }
                                }
                            }
                            else
                            {
                                CONTRACTS.Fail("license element not found");
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("feature element not found");
                        }
                    }
                }
                // Logs out before the cross-check, because GetDataStoredOnKey opens its own
                // session.
                this.Logout();

                // hack in case the expiration date is not found.  The date on key should be there now.
                if ( this.mPerformMainetenanceDateChecking == true)
                {
                    // This branch is entered only when no date was found in the session info. Of
                    // the comparisons below, only the ones with an empty featureExpirationDate can
                    // run, so the result is either null or the date stored on the key.
                    if (featureId == LicenseInfo.Feature.VerityMaintenance.Identifier && featureExpirationDate.HasValue == false)
                    {
                        var featureExpirationDateFromKey = new DateTime?();

                        var dataOnKey = this.GetDataStoredOnKey();
                        if (dataOnKey != null)
                        {
                            featureExpirationDateFromKey = dataOnKey.Date;
                        }

                        if (featureExpirationDate.HasValue == false && featureExpirationDateFromKey.HasValue == false)
                        {
                            return null;
                        }
                        else if (featureExpirationDate.HasValue && featureExpirationDateFromKey.HasValue == false)
                        {
                            CONTRACTS.Fail("dateOnKey has no value");
                            return featureExpirationDate.Value;
                        }
                        else if (featureExpirationDate.HasValue == false && featureExpirationDateFromKey.HasValue)
                        {
                            CONTRACTS.Fail("featureExpirationDate has no value");
                            return featureExpirationDateFromKey.Value;
                        }
                        else if (featureExpirationDateFromKey.Value == featureExpirationDate.Value)
                        {
                            return featureExpirationDateFromKey.Value;
                        }
                        else if (featureExpirationDateFromKey.Value < featureExpirationDate.Value)
                        {
                            CONTRACTS.Fail("the dates do not match!");
                            return featureExpirationDateFromKey.Value;
                        }
                        else
                        {
                            CONTRACTS.Fail("the dates do not match!");
                            return featureExpirationDate.Value;
                        }



                    }
                }

                return featureExpirationDate;

            }

            /// <summary>
            /// Parses the element text as seconds with double.TryParse under the current culture.
            /// Blank or unparsable text returns null after a contract failure.
            /// </summary>
            private double? GetNSecondsFrom(XElement expirationDateElement)
            {
                double? retVal = null;
                string expirationDateAsString = expirationDateElement.Value;

                if ( string.IsNullOrWhiteSpace(expirationDateAsString) == false )
                {
                    double secondsFromEpoch;
                    if (double.TryParse(expirationDateAsString, out secondsFromEpoch))
                    {
                        retVal = secondsFromEpoch;
                    }
                    else
                    {
                        CONTRACTS.Fail("invalid format for seconds");   
                    }
                }
                else
                {
                    CONTRACTS.Fail("no time string available");   
                }
                
                return retVal;
            }

            /// <summary>
            /// Finds the read-only memory description under keyspec/hasp in the key-info XML,
            /// parses its fileid and size as integers, and reads that many bytes from the file. Any
            /// step that finds nothing leaves the result false and the bytes null.
            /// </summary>
            protected override bool vTryGetWebCredentials(int featureId, out byte[] oCredentials)
            {
                var gotCredentials = false;
                oCredentials = null;
                this.Login(featureId);
                if (this.mHasp != null)
                {
                    string outXmlInfo = null;
                    this.mHasp.GetSessionInfo(Hasp.KeyInfo, ref outXmlInfo);

                    var wholeElement = XElement.Parse(outXmlInfo);
                    if (wholeElement != null)
                    {
                        var keySpec = wholeElement.Element("keyspec");
                        if (keySpec != null)
                        {
                            var haspElement = keySpec.Element("hasp");

                            if (haspElement != null)
                            {
                                var memoryElement = GetWriteOnceMemoryInfo(haspElement);
                                if (memoryElement != null)
                                {
                                    var fileIdAsString = memoryElement.Element("fileid").Value;
                                    var fileSizeAsString = memoryElement.Element("size").Value;

                                    var fileIdAsInt = Int32.Parse(fileIdAsString);
                                    var fileSizeAsInt = Int32.Parse(fileSizeAsString);

                                    gotCredentials = ParseFileAndGetByteArray(fileIdAsInt, fileSizeAsInt, out oCredentials);
                                }
                                else
                                {
                                    CONTRACTS.Fail("element for dynamic memory was null!");
                                }

                            }
                        }

                    }
                }
                this.Logout();
                return gotCredentials;
            }

            /// <summary>
            /// Allocates a buffer of the reported size and reads it in one call. When the read
            /// status is not ok or the read throws, the result is false but the out parameter still
            /// receives the allocated buffer. A null file gives null bytes.
            /// </summary>
            private bool ParseFileAndGetByteArray(int fileIdAsInt, int fileSizeAsInt, out byte[] oCredentials)
            {
                
                bool gotCredentials = false;
                byte[] credentials = null;
                var hFile = mHasp.GetFile(fileIdAsInt);
                if (null != hFile)
                {
                    try
                    {
                        int length = fileSizeAsInt;
                        credentials = new byte[fileSizeAsInt];
                        var st0 = hFile.Read(credentials, 0, length);

                        if (st0 != HaspStatus.StatusOk)
                        {
                            CONTRACTS.Fail("failed to read the file!");                          
                        }
                        else
                        {
                            gotCredentials = true;
                        }
                    }
                    catch (System.Exception ex)
                    {

                        CONTRACTS.Fail(ex.Message);
                    }
                }
                oCredentials = credentials;
                return gotCredentials;
            }



            /// <summary>
            /// Picks the first memoryinfo child whose first node serializes exactly as the
            /// read-only name element. Returns null when there is none.
            /// </summary>
            private XElement GetWriteOnceMemoryInfo(XElement iElement)
            {
                XElement foundElement = null;
                foreach (var child in iElement.Elements())
                {
                    if (child.Name == "memoryinfo" &&
                        child.FirstNode.ToString().Equals("<name>read-only</name>"))
                    {
                        foundElement = child;
                        break;
                    }
                }
                return foundElement;
            }


            /// <summary>
            /// Uses a narrower scope format that asks only for the key's id attribute. Returns null
            /// when login fails, the status is not ok, or the hasp element is absent.
            /// </summary>
            protected override string vGetKeyId(int featureId)
            {
                string outXmlInfo = null;
                string keyId = null;
                var mKeyInfoFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                          "<haspformat root=\"haspscope\">" +
                                          "    <hasp>" +
                                          "        <attribute name=\"id\" />" +
                                          "    </hasp>" +
                                          "</haspformat>";

                this.Login(featureId);
                if (this.mHasp != null)
                {
                    
                    var st = this.mHasp.GetSessionInfo(mKeyInfoFormat, ref outXmlInfo);

                    if (st != HaspStatus.StatusOk)
                    {
                      
                        CONTRACTS.Fail("mHasp status is not ok.");                        
                    }
                    else
                    {
                        var wholeElement = XElement.Parse(outXmlInfo);
                        var hasp = wholeElement.Element("hasp");
                        if (hasp != null)
                        {
                            var keyIdAsString = hasp.Attribute("id");
                            keyId = keyIdAsString.Value;
                        }
                    }


                }
                else
                {
                    CONTRACTS.Fail("mHasp is null, could not retrieve key id.");
                }

                this.Logout();
                return keyId;
            }

            /// <summary>
            /// A feature counts as present exactly when a login for its id produces a session.
            /// </summary>
            protected override bool vIsFeaturePresent(int featureId)
            {
                DebugLogger.WriteTo(" SafenetHasp vIsFeaturePresent(): featureID : " + featureId.ToString());
                Login(featureId);
                var positive = this.mHasp != null;
                Logout();

                DebugLogger.WriteTo(" SafenetHasp vIsFeaturePresent(): featureID : " + featureId.ToString() + " : is Present : " + positive.ToString());
                return positive;

 
            }

            /// <summary>
            /// Returns true only when feature/license/license_type reads exactly "perpetual".
            /// Returns false when login fails or the status is not ok.
            /// </summary>
            protected override bool vIsFeaturePerpetual(int featureId)
            {
                
                bool positive = false;
                Login(featureId);
                if (this.mHasp != null)
                {
              
                    string outXmlInfo = null;
                    var st = this.mHasp.GetSessionInfo(mInfoFormat, ref outXmlInfo);
                    if (st == HaspStatus.StatusOk)
                    {
                        var elemetn = XElement.Parse(outXmlInfo);
                        positive = (elemetn.Element("feature").Element("license").Element("license_type").Value.Equals("perpetual"));
                    }
                }

                Logout();
                return positive;
            }

            /// <summary>
            /// Logs in with feature id 0 and reads the first 8 bytes of the read-write file as an
            /// Int64. DateTime.FromBinary turns that Int64 into the stored date. An all-zero value
            /// returns null, meaning no date is stored.
            /// </summary>
            protected override VerityHaspData vGetDataStoredOnKey()
            {
                this.Login(0);
                if (this.mHasp != null)
                {

                    var dateFile = this.mHasp.GetFile(HaspFileId.ReadWrite);

                    var mDateBuffer = new byte[8];
                    var status = dateFile.Read(mDateBuffer, 0, mDateBuffer.Length);
                    if (status != HaspStatus.StatusOk)
                    {
                        CONTRACTS.Fail("status not okay!");
                        return null;
                    }
                    else
                    {
                        this.Logout();
                        var longValue = System.BitConverter.ToInt64(mDateBuffer, 0);
                        if (longValue != 0 )
                        {
                            return new VerityHaspData(System.DateTime.FromBinary(longValue));
                        }
                        else
                        {
                            return null;
                        }

                    }
                }
                else
                {
                    CONTRACTS.Fail("should be able to log in successfully by now.");
                    return null;
                }


            }

            /// <summary>
            /// Reports true when a login for the feature from GetEncryptionFeatureId returns
            /// StatusOk. Any other status gives false.
            /// </summary>
            protected override bool vAreDllsUnencypted()
            {
                var featureId = LicenseInfo.Feature.GetEncryptionFeatureId().Identifier;
                var status = this.GetStatus(featureId, true);
                if (status == HaspStatus.StatusOk)
                {
                    return true;
                }

                return false;
            }



            /// <summary>
            /// Ignores the error argument and accepts every key, so IsActive's key-okay stage never
            /// fails with this manager.
            /// </summary>
            protected override bool vIsKeyOkay(ref LicenseChecker.Error.I oError)
            {
                // always true for our purposes...
                return true;
            }



            /// <summary>
            /// Collects the feature's expiration date and perpetual flag together with the date
            /// stored on the key. With contracts on, it asserts that a non-perpetual feature with
            /// no date reports as expired.
            /// </summary>
            private void GetExpirationDatesOnKey(int  featureId, out DateTime? featureExpirationDate, out DateTime? dateOnKey, out bool isPerpetual)
            {

                featureExpirationDate = this.GetExpirationDate(featureId, out isPerpetual);
                if (CONTRACTS.ON)
                {
                    if (featureExpirationDate.HasValue == false && isPerpetual == false)
                    {
                        CONTRACTS.Assert(IsFeatureExpired(featureId) == true, "must be expired");
                    }
                }
                var data = GetDataStoredOnKey();
                if (data == null)
                {
                    dateOnKey = null;
                }
                else
                {
                    dateOnKey = data.Date;
                }


            }

            /// <summary>
            /// This manager has no phone-home data and returns null.
            /// </summary>
            protected override SelriLia.PhoneHomeData.I vGetPhoneHomeInfo()
            {                
                return null;
            }
               

            /// <summary>
            /// Returns false when either date is missing on a non-perpetual license, or when both
            /// dates exist but their ticks differ. Returns true for a perpetual license or when the
            /// ticks match exactly. Example: equal dates give true, while dates one tick apart give
            /// false.
            /// </summary>
            protected override bool vCheckForPermanentDateOnKey(int iMaintenenceID)
            {
                bool isPerpetual = false;
                DateTime? expirationDate = null;
                DateTime? dateOnKey = null;
                this.GetExpirationDatesOnKey(iMaintenenceID, out expirationDate, out dateOnKey, out isPerpetual);
                
                bool? result = null;
                if (expirationDate.HasValue == false || dateOnKey.HasValue == false)
                {
                    if (isPerpetual == false )
                    {
                        result = false;
                    }
                }
                else if (
                    expirationDate.HasValue &&
                    dateOnKey.HasValue)
                {
                    if (expirationDate.Value.Ticks != dateOnKey.Value.Ticks)
                    {
                        result = false;
                    }
                    else
                    {
                       //dates match
                    }
                }
                else
                {
                    CONTRACTS.Fail("there is another possibility?");
                }

               

                if (result.HasValue == false)
                {
                    result = true;
                }
                else 
                {
                    CONTRACTS.Assert(result.Value == false, "must be false");
                }


                return result.Value;

            }
        }
    }
}

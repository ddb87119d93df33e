/*
 * Wraps a usage-analytics SDK behind the PhoneHomeCaller.I interface so that a license check can
 * be reported as a tracked event. Create hands out a Concrete instance, and all instances share
 * the one static SDK handle. On PhoneHome the SDK is built, configured and given product data in
 * that order, with each step checking the SDK state the one before left. It is then started and
 * polled until it is running. The license data is packed into name/value pairs through
 * RevulyticsCustomPropertyCodec and sent as one custom event, after which the SDK is stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ValneZa;
using RUISDK_5_5_1;
using NorvoRa;
using SelriLia;

namespace RevulyticsBridge
{
    internal static class RevulyticsPhoneHomeCaller
    {
        /// <summary>
        /// Single SDK instance shared by all Concrete objects; PhoneHome treats null as not yet
        /// started, and InstantiateSDK replaces it.
        /// </summary>
        private static RUISDK_5_5_1.RUISDK m_RUISDK;

        internal static PhoneHomeCaller.I Create()
        {
            return new Concrete();
        }

        private static uint sCustomPropertyId = 1u;

        //===============================
        //      Implementation
        //================================

        private class Concrete : PhoneHomeCaller.I
        {
            /// <summary>
            /// Category and name under which every license report is tracked by TrackEventCustom.
            /// </summary>
            private const string EVENT_CATEGORY_NAME = "License";
            private const string EVENT_NAME = "Check";


            /// <summary>
            /// Runs the three setup steps in order and returns false at the first failure; each
            /// step expects the SDK state the previous one leaves, so reordering them makes the
            /// later state checks fail.
            /// </summary>
            private bool InitializeRevulyticsSDK(string iConfigurationFilePath, Product.I iProduct)
            {
                bool result = false;

                result = InstantiateSDK();
                if (result)
                {
                    result = CreateConfig(iConfigurationFilePath);
                    if (result)
                    {
                        result = SetProductData(iProduct);
                    }
                    else
                        return false;
                }
                else
                    return result;


                return result;
            }


            /// <summary>
            /// Builds a new SDK with logging on, writing a log named ruiSDK_5.5.1 into the folder
            /// of the executing assembly. Success means the new instance reports notStarted; only
            /// RUISDKCreationException is caught here, and other exceptions reach the catch in
            /// TryStartSDK.
            /// </summary>
            private bool InstantiateSDK()
            {
                bool result = false;

                bool enableLog = true;
                string logFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string logFileName = "ruiSDK_5.5.1";

                try
                {
                    RevulyticsPhoneHomeCaller.m_RUISDK = new RUISDK_5_5_1.RUISDK(enableLog, logFilePath, logFileName);

                    if (RevulyticsPhoneHomeCaller.m_RUISDK == null)
                    {
                        CONTRACTS.Fail("There is a problem constructing the SDK instance.");
                        result = false;
                    }
                    else
                    {
                        RUIState state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                        // notStarted is the only state accepted for a freshly constructed
                        // instance, and it is the state CreateConfig requires next.
                        if (state == RUIState.notStarted)
                        {
                            result = true;
                        }
                        else
                        {
                            CONTRACTS.Fail("Instance should be successfully created but not yet successfully configured (CreateConfig).");
                            result = false;
                        }
                    }
                }
                catch (RUISDKCreationException e)
                {
                    SelriLia.CONTRACTS.Fail("There is a problem constructing the SDK instance: " + e.Message);
                    result = false;
                }

                return result;
            }


            /// <summary>
            /// Requires the notStarted state left by InstantiateSDK, then calls CreateConfig with
            /// fixed identifiers and the caller's config path. After result_ok the state must be
            /// errorCreateArtifacts or errorArtifactsAlreadyExist for this step to count as done;
            /// any other state returns false, and SetProductData checks for the same two states.
            /// </summary>
            private bool CreateConfig(string iConfigurationFilePath)
            {
                bool result = false;

                RUIState state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();

                if (state != RUIState.notStarted)
                {
                    CONTRACTS.Fail("SDK is not in an instantiated but not configured yet status: " + state.ToString());
                    result = false;
                }
                else
                {
                    string wdcRootFolder = MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath();

                    string corporateID = "YOUR_CORPORATE_ID";
                    string appName = "VerityAlpha";
                    string server = "analytics-server.example";
                    int appType = 1;
                    string appVersion = "YOUR_PRODUCT_ID";
                    bool custompropID = false;
                    bool appendProductDataToConfig = true;

                    // The last two flags pass false for the custom property id and true for
                    // appending product data to the config.
                    RUIResult configResult = RevulyticsPhoneHomeCaller.m_RUISDK.CreateConfig(iConfigurationFilePath, corporateID, appName,
                                                                                         server, appType, appVersion, custompropID,
                                                                                         appendProductDataToConfig);
                    if (configResult == RUIResult.result_ok)
                    {
                        state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                        if (RUIState.errorCreateArtifacts == state ||
                            RUIState.errorArtifactsAlreadyExist == state)
                        {
                            result = true;
                        }
                        else
                        {
                            CONTRACTS.Fail("Should be successfully configured (CreateConfig) and not yet started (StartSDK).");
                            result = false;
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Configuration fails to be created: " + configResult.ToString());
                        result = false;
                    }

                }

                return result;
            }

            /// <summary>
            /// Passes the product's application name, version tag and build id to the SDK, with the
            /// language fixed to English. It runs only in the two post-CreateConfig states;
            /// otherwise it returns false without calling the SDK.
            /// </summary>
            private bool SetProductData(Product.I iProduct)
            {
                bool result = false;

                RUIState state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();

                if (RUIState.errorCreateArtifacts == state ||
                    RUIState.errorArtifactsAlreadyExist == state)
                {
                    string appName = iProduct.GetApplicationName();
                    string language = "English";
                    string appVersion = iProduct.GetSoftwareVersionManager().GetApplicationVersionTag();
                    string buildVersion = iProduct.GetBuildIdString();

                    RUIResult setProdDataResult = RevulyticsPhoneHomeCaller.m_RUISDK.SetProductData(appName, language,
                                                                                                appVersion, buildVersion);
                    if (setProdDataResult != RUIResult.result_ok)
                    {
                        CONTRACTS.Fail("Product data set request failed: " + setProdDataResult.ToString());
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else
                {
                    CONTRACTS.Fail("SDK not in a configured (CreateConfig) and not yet started status.");
                    result = false;
                }

                return result;
            }


            /// <summary>
            /// Stops the SDK only when it is started (startedNewreg or startedNewregRunning),
            /// allowing up to 10 seconds for pending tasks, and returns true only if the state
            /// afterwards is stopped. In any other state nothing is stopped and true is returned,
            /// so PhoneHome does not report a never-started SDK as a stop failure.
            /// </summary>
            private bool TryStop()
            {
                bool result = true;

                RUIState state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();

                if (RUIState.startedNewregRunning == state ||
                    RUIState.startedNewreg == state)
                {
                    int maxWaitTimeAllTasksToFinishInSeconds = 10;
                    RevulyticsPhoneHomeCaller.m_RUISDK.StopSDK(maxWaitTimeAllTasksToFinishInSeconds);
                    state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                    if (state == RUIState.stopped)
                    {
                        result = true;
                    }
                    else
                    {
                        CONTRACTS.Fail("Not stopped successfully.");
                        result = false;
                    }
                }
                else
                {
                    CONTRACTS.Fail("SDK not started yet or already stopped.");
                    result = true;
                }

                return result;
            }


            /// <summary>
            /// Initializes and starts the SDK and returns only once the state reaches
            /// startedNewreg. Any exception thrown during setup or start is caught, reported
            /// through CONTRACTS.Fail and turned into false.
            /// </summary>
            private bool TryStartSDK(string iConfigurationFilePath, Product.I iProduct)
            {
                bool result = false;

                try
                {
                    if (InitializeRevulyticsSDK(iConfigurationFilePath, iProduct))
                    {
                        RevulyticsPhoneHomeCaller.m_RUISDK.StartSDK();

                        // Validate the SDK has been started
                        RUIState state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                        // Polls once per second until startedNewreg; every state seen before that
                        // is asserted to be startedNewregRunning.
                        while (RUIState.startedNewreg != state)
                        {
                            SelriLia.CONTRACTS.Assert(RUIState.startedNewregRunning == state, "State is not startedNewRegRunning as expected");
                            System.Threading.Thread.Sleep(1000); //1000 milliseconds
                            state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                        }

                        result = true;
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail("Failed to initialize SDK.");
                        result = false;
                    }
                }
                catch (Exception e)
                {
                    SelriLia.CONTRACTS.Fail(e.Message);
                    result = false;
                }
                return result;
            }


            /// <summary>
            /// Builds the event payload: a Version pair from the codec comes first, then one pair
            /// for each data id in allKeys. Each pair is named by the enum value's ToString and
            /// valued by encoding a list holding only that id. With the seven ids listed, the
            /// result holds eight pairs in this order.
            /// </summary>
            private static List<RUINameValuePair> GetInfoListForUpload(SelriLia.PhoneHomeData.I iLicenseInfo)
            {
                var allKeys = new List<SelriLia.PhoneHomeData.DataId>()
                {
                    SelriLia.PhoneHomeData.DataId.RngSeed,
                    SelriLia.PhoneHomeData.DataId.LicenseType,
                    SelriLia.PhoneHomeData.DataId.ExpirationDate,
                    SelriLia.PhoneHomeData.DataId.CheckCode,
                    SelriLia.PhoneHomeData.DataId.CheckCodeMustEqual,
                    SelriLia.PhoneHomeData.DataId.EncodingKey,
                    SelriLia.PhoneHomeData.DataId.EncodingKeyMustEqual
                };

                List<RUINameValuePair> infoList = new List<RUINameValuePair>
                {
                    new RUINameValuePair("Version", RevulyticsCustomPropertyCodec.GetVersion().ToString())
                };
                    
                
                foreach (var aDataId in allKeys)
                {
                    String val = RevulyticsCustomPropertyCodec.Encode(new List<SelriLia.PhoneHomeData.DataId>{ aDataId }, iLicenseInfo);
                    infoList.Add(new RUINameValuePair(aDataId.ToString(), val));
                }


                return infoList;
            }


            //==============================================================
            //      PhoneHomeCaller.I implementation methods


            public void PhoneHome(SelriLia.PhoneHomeData.I iLicenseInfo, string iConfigurationFilePath, Product.I iProduct)
            {
                // A null license info makes PhoneHome do nothing, including no start or stop of
                // the SDK.
                if (iLicenseInfo != null)
                {
                    // Stays true when an SDK instance already exists, so setup is skipped and the
                    // existing instance is used as is.
                    bool phoneHomeDone = true;

                    // start Revulytics SDK only if not already started
                    if (RevulyticsPhoneHomeCaller.m_RUISDK == null)
                    {
                        phoneHomeDone = TryStartSDK(iConfigurationFilePath, iProduct);
                    }

                    if (phoneHomeDone)
                    {
                        // track  event
                        List<RUINameValuePair> infoList = GetInfoListForUpload(iLicenseInfo);
                        RUIState state;

                        // Decode to ensure decode(encode(x)) == x
                        if (CONTRACTS.ON)
                        {
                            // Encodes all keys the license info reports and checks that decoding
                            // gives back an equal object; this runs only when contracts are on, so
                            // it does not change what is uploaded.
                            string val = RevulyticsCustomPropertyCodec.Encode(iLicenseInfo.GetKeys(), iLicenseInfo);

                            CONTRACTS.Assert(iLicenseInfo.Equals(RevulyticsCustomPropertyCodec.Decode(val)),
                                        "Encoded phone home data does not equal decoded phone home data. The encoding, decoding, or both broke.");
                        }

                        state = RevulyticsPhoneHomeCaller.m_RUISDK.GetState();
                        // The event is sent only in the startedNewreg state that TryStartSDK waits
                        // for; a non-ok result is reported but not retried.
                        if (RUIState.startedNewreg == state)
                        {
                            RUIResult result = RevulyticsPhoneHomeCaller.m_RUISDK.TrackEventCustom(EVENT_CATEGORY_NAME, EVENT_NAME, infoList, "");
                            if (result != RUIResult.result_ok)
                            {
                                SelriLia.CONTRACTS.Fail("Failed to set custom property.");
                            }
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("SDK not in a configured (CreateConfig) and not yet started status.");
                        }
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail("Failed to phone home.");
                    }

                    // Runs whether or not the event was sent, so the SDK is stopped after every
                    // PhoneHome call with non-null license info.
                    if (TryStop() == false)
                    {
                        SelriLia.CONTRACTS.Fail("Failed to stop revulytics sdk.");
                    }

                }
            }

        }
    }
}

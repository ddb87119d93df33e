using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace RUISDK_5_5_1
{
    public class RUISDK : IDisposable
    {
        private bool disposed = false; // To detect redundant calls to dispose
        private IntPtr dllHandle;
        private IntPtr sdk;

        private RUIReachOutHandler handler; // local copy for us to access handler methods
        private RUIReachOutHandlerDelegate handlerDelegate;
        private RUIReachOutCloserDelegate closerDelegate;
        private RUIReachOutGetReadyForNextDelegate getReadyForNextDelegate;


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr ruiCreateInstanceDelegate
        (
            uint shimTypeID,
            bool registerDefaultGraphicalReachOutHandler
        );
        ruiCreateInstanceDelegate ruiCreateInstanceI = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiDestroyInstanceDelegate
        (
            IntPtr sdk
        );
        ruiDestroyInstanceDelegate ruiDestroyInstanceI = null;

        /* Gets the SDK version as a string */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiGetSDKVersionDelegate
        (
            IntPtr sdk,
            out IntPtr sdkVersion
        );
        ruiGetSDKVersionDelegate ruiGetSDKVersionI = null;

        /* Gets the state of the SDK as an integer. */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiGetStateDelegate
        (
            IntPtr sdk
        );
        ruiGetStateDelegate ruiGetStateI = null;

        /* Gets the client ID */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiGetClientIDDelegate
        (
            IntPtr sdk,
            out IntPtr clientID
        );
        ruiGetClientIDDelegate ruiGetClientIDI = null;

        /* Creates the configuration for the RUI SDK.
         * configFilePath: The path to the active resource to override default
         *                 configuration settings.
         * productID:      The product ID given by Reporting UI.
         * appName:        The product name. Should be no more than 32 bytes.
         * serverURL:      The Reporting UI server URL.
         * protocol:       The protocol to use for communication with the 
         *                 server. AUTOPROTOCOL = 0, HTTP = 80, HTTPS = 443.
         * aesKeyHex:      The AES key used to encrypt the message.
         * multiSessionEnabled: Whether or not to allow multiple sessions.
         * reachOutOnAutoSync:  Whther or not to get a Reach Out from auto-syncs.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiCreateConfigDelegate
        (
            IntPtr sdk,
            IntPtr configFilePath,
            string productID,
            IntPtr appName,
            IntPtr serverURL,
            int protocol,
            string aesKeyHex,
            bool multiSessionEnabled,
            bool reachOutOnAutoSync
        );
        ruiCreateConfigDelegate ruiCreateConfigI = null;

        /* Sets the SDK to use the given proxy to connect with the server.
         * address:     The proxy address in IP:Port format.
         * port:        The port to use. If set to 0, address is assumed to be
         *              in a combined address:port format.
         * username:    The username to use to connect to the proxy (if needed)
         * password:    The password to use to connect to the proxy (if needed)
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProxyDelegate
        (
            IntPtr sdk,
            IntPtr address,
            ushort port,
            IntPtr username,
            IntPtr password
        );
        ruiSetProxyDelegate ruiSetProxyI = null;

        /* Sets the flag to request Reach Outs during auto-syncs, overriding
         * the value given at configuration. Request Reach Out flag set by
         * client calls to Sync() will not be changed.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetReachOutOnAutoSyncDelegate
        (
            IntPtr sdk,
            bool reachOutOnAutoSyncSetting
        );
        ruiSetReachOutOnAutoSyncDelegate ruiSetReachOutOnAutoSyncI = null;

        /* Sets the product data */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProductDataDelegate
        (
            IntPtr sdk,
            IntPtr productEdition,
            IntPtr productLanguage,
            IntPtr productVersion,
            IntPtr productBuildNum
        );
        ruiSetProductDataDelegate ruiSetProductDataI = null;

        /* Sets the product edition string */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProductEditionDelegate
        (
            IntPtr sdk,
            IntPtr productEdition
        );
        ruiSetProductEditionDelegate ruiSetProductEditionI = null;

        /* Sets the product language string */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProductLanguageDelegate
        (
            IntPtr sdk,
            IntPtr productLanguage
        );
        ruiSetProductLanguageDelegate ruiSetProductLanguageI = null;

        /* Sets the product version string */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProductVersionDelegate
        (
            IntPtr sdk,
            IntPtr productVersion
        );
        ruiSetProductVersionDelegate ruiSetProductVersionI = null;

        /* Sets the product build number string */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetProductBuildNumberDelegate
        (
            IntPtr sdk,
            IntPtr productBuildNum
        );
        ruiSetProductBuildNumberDelegate ruiSetProductBuildNumberI = null;

        /* Sets the license data for the product */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetLicenseDataDelegate
        (
            IntPtr sdk,
            int keyType,
            int keyExpired,
            int keyActivated,
            int keyBlacklisted,
            int keyWhitelisted,
            IntPtr sessionID
        );
        ruiSetLicenseDataDelegate ruiSetLicenseDataI = null;

        /* Sets a custom property for the SDK */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetCustomPropertyDelegate
        (
            IntPtr sdk,
            uint customPropertyID,
            IntPtr customValue
        );
        ruiSetCustomPropertyDelegate ruiSetCustomPropertyI = null;

        /* Sets the handler method */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetReachOutHandlerDelegate
        (
            IntPtr sdk,
            IntPtr handler,
            IntPtr closer,
            IntPtr getReadyForNext,
            IntPtr arg
        );
        ruiSetReachOutHandlerDelegate ruiSetReachOutHandlerI = null;

        /* Starts the SDK. */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiStartSDKDelegate
        (
            IntPtr sdk
        );
        ruiStartSDKDelegate ruiStartSDKI = null;
        /* Stops the session if one is in progress and flushes the current
         * message queue. Do not call if Start() has not been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiStopSDKDelegate
        (
            IntPtr sdk,
            int doSync
        );
        ruiStopSDKDelegate ruiStopSDKI = null;
        /* Syncs with the server. */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSyncDelegate
        (
            IntPtr sdk,
            bool getReachOut
        );
        ruiSyncDelegate ruiSyncI = null;
        /* Starts the default session and timer. */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiStartSessionDelegate
        (
            IntPtr sdk,
            IntPtr sessionID
        );
        ruiStartSessionDelegate ruiStartSessionI = null;
        /* Stops the default session and timer. */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiStopSessionDelegate
        (
            IntPtr sdk,
            IntPtr sessionID
        );
        ruiStopSessionDelegate ruiStopSessionI = null;

        /* Structure for an exception event */
        private struct RUIExceptionEventPrivate
        {
            public IntPtr className;
            public IntPtr methodName;
            public IntPtr exceptionMessage;
            public IntPtr stackTrace;
        }
        /* Tracks an exception generated by the SDK */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTrackExceptionDelegate
        (
            IntPtr sdk,
            RUIExceptionEventPrivate exceptionData,
            IntPtr sessionID
        );
        ruiTrackExceptionDelegate ruiTrackExceptionI = null;
        /* Tracks an event generated by the SDK. Do not call if Start() has not
         * been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTrackEventDelegate
        (
            IntPtr sdk,
            IntPtr eventCategory,
            IntPtr eventName,
            IntPtr sessionID
        );
        ruiTrackEventDelegate ruiTrackEventI = null;
        /* Tracks an event generated by the SDK, with custom numeric data. Do
         * not call if Start() has not been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTrackEventNumericDelegate
        (
            IntPtr sdk,
            IntPtr eventCategory,
            IntPtr eventName,
            double customValue,
            IntPtr sessionID
        );
        ruiTrackEventNumericDelegate ruiTrackEventNumericI = null;
        /* Tracks an event generated by the SDK, with custom string data. Do
         * not call if Start() has not been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTrackEventTextDelegate
        (
            IntPtr sdk,
            IntPtr eventCategory,
            IntPtr eventName,
            IntPtr customValue,
            IntPtr sessionID
        );
        ruiTrackEventTextDelegate ruiTrackEventTextI = null;

        /* Structure for a Name-Value pair */
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct RUINameValuePairPrivate
        {
            public IntPtr name;
            public IntPtr value;
        }
        /* Tracks an event generated by the SDK, with custom multi-row data. Do
         * not call if Start() has not been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTrackEventCustomDelegate
        (
            IntPtr sdk,
            IntPtr eventCategory,
            IntPtr eventName,
            RUINameValuePairPrivate[] customValues,
            uint numValues,
            IntPtr sessionID
        );
        ruiTrackEventCustomDelegate ruiTrackEventCustomI = null;

        /* Sends test info to the middleware. Do not call if Start() has not
         * been called first.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiTestConnectionDelegate
        (
            IntPtr sdk
        );
        ruiTestConnectionDelegate ruiTestConnectionI = null;

        /* Opts out the RUI client from data collection for this product */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiOptOutDelegate
        (
            IntPtr sdk
        );
        ruiOptOutDelegate ruiOptOutI = null;

        /* Checks to see if there's anything to show. If so,
         * show() will be called.  The client should always call
         * the handler compatable with its system. 
         * The sdk can include handlers in the binary,
         * but the client can use their own alternative.
         *
         * This method will return
         * RUI_RESULT_OK if a Reach Out is returned. The
         * message receipt and clearing will be handled automatically,
         * so do not make a call to Sync() unless an error occured
         * and needs to be reported.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiCheckForReachOutDelegate
        (
            IntPtr sdk,
            out IntPtr message,
            out int messageCount,
            out int messageType
        );
        ruiCheckForReachOutDelegate ruiCheckForReachOutI = null;

        /* Checks to see if there's anything of a certain type
         * to show. If so,
         * show() will be called.  The client should always call
         * the handler compatable with its system. 
         * The sdk can include handlers in the binary,
         * but the client can use their own alternative.
         *
         * This method will return
         * RUI_RESULT_OK if a Reach Out of the specified type is returned.
         * The message receipt and clearing will be handled automatically,
         * so do not make a call to Sync() unless an error occured
         * and needs to be reported.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiCheckForReachOutOfTypeDelegate
        (
            IntPtr sdk,
            out IntPtr message,
            out int messageCount,
            int messageTypeExpected
        );
        ruiCheckForReachOutOfTypeDelegate ruiCheckForReachOutOfTypeI = null;

        /* Checks the given key against the current key.
         * Returns a pointer to an array of license key state values.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiCheckLicenseKeyDelegate
        (
            IntPtr sdk,
            IntPtr licenseKey,
            out IntPtr licenseArray
        );
        ruiCheckLicenseKeyDelegate ruiCheckLicenseKeyI = null;

        /* ruiSetLicenseKey Changes the key stored in the RUI SDK to the
         * new key specified. It also updates the key state for each new
         * key.  Arguments: Argument[0]: the key the client wants to replac
         * the old key with.  Argument[1]: The session ID, if set.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiSetLicenseKeyDelegate
        (
            IntPtr sdk,
            IntPtr newKey,
            out IntPtr licenseArray,
            IntPtr sessionID
        );
        ruiSetLicenseKeyDelegate ruiSetLicenseKeyI = null;

        /* Frees memory that the SDK allocated for results returned by the
         * above methods.
         */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ruiFreeDelegate
        (
            IntPtr arg
        );
        ruiFreeDelegate ruiFreeI = null;


        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)]string libraryName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        /* Constructor for client to use to create the SDK
         * Runs steps to declare the instance then returns the result
         */
        public RUISDK(bool registerDefaultGraphicalReachOutHandler, string sdkDLLPath, string sdkDLLName = "ruiSDK_5.5.1")
        {
            // Null path and name are treated as empty, so a null path makes the DLL load by bare
            // file name.
            if (sdkDLLPath == null) { sdkDLLPath = ""; }
            if (sdkDLLName == null) { sdkDLLName = ""; }

            this.disposed      = false;
            String dllPath     = sdkDLLPath;

            // If this doesn't have a trailing backslash, we need to add one.
            if (sdkDLLPath.Length > 0 && sdkDLLPath[sdkDLLPath.Length - 1] != '\\') { dllPath += '\\'; }
            
            // Now add the SDK DLL Name.
            dllPath += sdkDLLName;

            // Detect 64-bit vs. 32-bit and add our .x64 or .x86
            if (IntPtr.Size == 8)   { dllPath += ".x64.dll"; }
            else                    { dllPath += ".x86.dll"; }

            try
            {
                LoadDLLAndDelegates(dllPath);
            }
            catch (RUISDKCreationException)
            {
                // A library loaded before a missing export was found is released again.
                if (dllHandle != IntPtr.Zero) { FreeLibrary(dllHandle); }
                throw;
            }

            // The first argument is a shim type identifier passed through to the native factory
            // unchanged. A zero result means the native instance could not be created.
            sdk           = ruiCreateInstanceI(2, registerDefaultGraphicalReachOutHandler);
            
            if (sdk.ToInt64() == 0) 
            {
                FreeLibrary(dllHandle);
                throw new RUISDKCreationException("Create instance failed.");
            }

            // The adapter delegates are stored in fields so they stay reachable for as long as
            // this object lives. Native code holds function pointers obtained from them, and a
            // collected delegate would leave those pointers dangling.
            handlerDelegate       = new RUIReachOutHandlerDelegate(ReachOutHandlerAdapterCS);
            closerDelegate        = new RUIReachOutCloserDelegate(ReachOutCloserAdapterCS);
            getReadyForNextDelegate = new RUIReachOutGetReadyForNextDelegate(ReachOutGetReadyForNextAdapterCS);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~RUISDK()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// The native instance is destroyed before the library is unloaded, because
        /// ruiDestroyInstanceI lives in that library. This method also runs from the finalizer,
        /// where it touches only unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (disposed)
                return;

            // disposed becomes true only inside this branch, so an object whose sdk is already
            // zero never unloads the library here.
            if (sdk.ToInt64() != 0)
            {
                ruiDestroyInstanceI(sdk);
                sdk = IntPtr.Zero;

                FreeLibrary(dllHandle);
                disposed = true;
            }
        }

        /* Gets the SDK version as a string */
        public String GetSDKVersion()
        {
            IntPtr strPtr = IntPtr.Zero;
            // The pointer is handed to ruiFree even on failure; it may still be zero at that
            // point.
            if (ruiGetSDKVersionI(sdk, out strPtr) != (int)RUIResult.RUI_RESULT_OK)
            {
                ruiFreeI(strPtr);
                return "";
            }

            // The version string is read as ANSI, unlike the reach-out text, which is read as
            // UTF-8.
            String sdkVersion = Marshal.PtrToStringAnsi(strPtr);
            ruiFreeI(strPtr);
            return sdkVersion;
        }

        /* Gets the state of the SDK as an RUIState enum value. */
        public RUIState GetState()
        {
            // The raw native integer is cast without range checking, so a value with no RUIState
            // member still comes back as that number.
            return (RUIState)ruiGetStateI(sdk);
        }

        /* Gets the client ID */
        public String GetClientID()
        {
            IntPtr strPtr = IntPtr.Zero;
            if (ruiGetClientIDI(sdk, out strPtr) != (int)RUIResult.RUI_RESULT_OK)
            {
                ruiFreeI(strPtr);
                return "";
            }

            String clientID = Marshal.PtrToStringAnsi(strPtr);
            ruiFreeI(strPtr);
            return clientID;
        }

        /* Sets the handler method */
        public RUIResult SetReachOutHandler(RUIReachOutHandler handler)
        {
            // Stored before the native side receives callback pointers, because the adapters
            // dereference this field as soon as native code invokes them.
            this.handler = handler;

            // The three pointers come from delegates created in the constructor, so they remain
            // the same across repeated calls to this method.
            IntPtr funcPtr           = Marshal.GetFunctionPointerForDelegate(handlerDelegate);
            IntPtr closerPtr         = Marshal.GetFunctionPointerForDelegate(closerDelegate);
            IntPtr getReadyNextPtr   = Marshal.GetFunctionPointerForDelegate(getReadyForNextDelegate);

            // A zero user argument is passed; the adapters ignore arg and route every call to this
            // instance's handler field.
            return (RUIResult)ruiSetReachOutHandlerI(sdk, funcPtr, closerPtr,
                                                    getReadyNextPtr, IntPtr.Zero);
        }

        /* Creates the configuration for the RUI SDK.
         * configFilePath: The path to the config XML file to override default
         *                 configuration settings. If  settings are available in both 
         *                 the config XML file and the local registry, the settings 
         *                 in the config XML file will take precedence.
         * productID:      The product ID given by Reporting UI.
         * appName:        The product name. Should be no more than 32 bytes.
         * serverURL:      The Reach Out middleware URL.
         * protocol:       The protocol to use for communication with the 
         *                 server. AUTOPROTOCOL = 0, HTTP = 80, HTTPS = 443.
         * aesKeyHex:      The AES key used to encrypt the message.
         * multiSessionEnabled: Whether or not to allow multiple sessions.
         * reachOutOnAutoSync:  Whther or not to get a Reach Out from auto-syncs.
         *
         */
        public RUIResult CreateConfig(String configFilePath,
                                   String productID,
                                   String appName,
                                   String serverURL,
                                   int protocol,
                                   String aesKeyHex,
                                   bool multiSessionEnabled,
                                   bool reachOutOnAutoSync)
        {
            // Null strings become empty strings because the UTF-8 wrapper cannot encode null, and
            // the native side then receives an empty string instead of a null pointer. The same
            // rule applies in every setter below.
            if (configFilePath == null) { configFilePath = ""; }
            if (productID == null) { productID = ""; }
            if (appName == null) { appName = ""; }
            if (serverURL == null) { serverURL = ""; }
            if (aesKeyHex == null) { aesKeyHex = ""; }

            var pConfigFile  = new StringToPtrUtf8(configFilePath);
            var pAppName     = new StringToPtrUtf8(appName);
            var pServer      = new StringToPtrUtf8(serverURL);

            // productID and aesKeyHex go through default string marshalling, while the other
            // strings are passed as UTF-8 pointers. The wrappers created above are kept alive
            // until this call has returned, so their finalizers cannot free the buffers first.
            var result = (RUIResult)ruiCreateConfigI(sdk, pConfigFile.GetPtrUtf8(), productID, 
                                                pAppName.GetPtrUtf8(), pServer.GetPtrUtf8(),
                                                protocol, aesKeyHex, multiSessionEnabled,
                                                reachOutOnAutoSync);
            GC.KeepAlive(pConfigFile);
            GC.KeepAlive(pAppName);
            GC.KeepAlive(pServer);
            return result;
        }

        /* Sets the SDK to use the given proxy to connect with the server.
         * address:     The proxy address in IP:Port format.
         * port:        The port to use. If set to 0, address is assumed to be
         *              in a combined address:port format.
         * username:    The username to use to connect to the proxy (if needed)
         * password:    The password to use to connect to the proxy (if needed)
         */
        public RUIResult SetProxy(String address, ushort port,
                                String username, String password)
        {
            if (address == null)  { address = ""; }
            if (username == null) { username = ""; }
            if (password == null) { password = ""; }

            // Each wrapper is kept alive until the call has returned, so its finalizer cannot
            // free the buffer while the native side reads it.
            var pAddress  = new StringToPtrUtf8(address);
            var pUsername = new StringToPtrUtf8(username);
            var pPassword = new StringToPtrUtf8(password);
            var result = (RUIResult)ruiSetProxyI(sdk, pAddress.GetPtrUtf8(),
                                                port, pUsername.GetPtrUtf8(),
                                                    pPassword.GetPtrUtf8());
            GC.KeepAlive(pAddress);
            GC.KeepAlive(pUsername);
            GC.KeepAlive(pPassword);
            return result;
        }

        /* Sets the flag to request Reach Outs during auto-syncs, overriding
         * the value given at configuration. Request Reach Out flag set by
         * client calls to Sync() will not be changed.
         */
        public RUIResult SetReachOutOnAutoSync(Boolean reachOutOnAutoSyncSetting)
        {
            return (RUIResult)ruiSetReachOutOnAutoSyncI(sdk, reachOutOnAutoSyncSetting);
        }

        /* Sets the product data */
        public RUIResult SetProductData(String productEdition,
                                        String productLanguage,
                                        String productVersion,
                                        String productBuildNum)
        {
            if (productEdition == null)  { productEdition = ""; }
            if (productLanguage == null) { productLanguage = ""; }
            if (productVersion == null)  { productVersion = ""; }
            if (productBuildNum == null) { productBuildNum = ""; }

            var pProductEdition  = new StringToPtrUtf8(productEdition);
            var pProductLanguage = new StringToPtrUtf8(productLanguage);
            var pProductVersion  = new StringToPtrUtf8(productVersion);
            var pProductBuildNum = new StringToPtrUtf8(productBuildNum);
            var result = (RUIResult)ruiSetProductDataI(sdk, pProductEdition.GetPtrUtf8(),
                                                      pProductLanguage.GetPtrUtf8(),
                                                      pProductVersion.GetPtrUtf8(),
                                                      pProductBuildNum.GetPtrUtf8());
            GC.KeepAlive(pProductEdition);
            GC.KeepAlive(pProductLanguage);
            GC.KeepAlive(pProductVersion);
            GC.KeepAlive(pProductBuildNum);
            return result;
        }

        /* Sets the product edition string */
        public RUIResult SetProductEdition(String productEdition)
        {
            if (productEdition == null)  { productEdition = ""; }

            var pProductEdition = new StringToPtrUtf8(productEdition);
            var result = (RUIResult)ruiSetProductEditionI(sdk, pProductEdition.GetPtrUtf8());
            GC.KeepAlive(pProductEdition);
            return result;
        }

        /* Sets the product language string */
        public RUIResult SetProductLanguage(String productLanguage)
        {
            if (productLanguage == null) { productLanguage = ""; }

            var pProductLanguage = new StringToPtrUtf8(productLanguage);
            var result = (RUIResult)ruiSetProductLanguageI(sdk, pProductLanguage.GetPtrUtf8());
            GC.KeepAlive(pProductLanguage);
            return result;
        }

        /* Sets the product version string */
        public RUIResult SetProductVersion(String productVersion)
        {
            if (productVersion == null)  { productVersion = ""; }

            var pProductVersion = new StringToPtrUtf8(productVersion);
            var result = (RUIResult)ruiSetProductVersionI(sdk, pProductVersion.GetPtrUtf8());
            GC.KeepAlive(pProductVersion);
            return result;
        }

        /* Sets the product build number string */
        public RUIResult SetProductBuildNumber(String productBuildNum)
        {
            if (productBuildNum == null) { productBuildNum = ""; }

            var pProductBuildNum = new StringToPtrUtf8(productBuildNum);
            var result = (RUIResult)ruiSetProductBuildNumberI(sdk, pProductBuildNum.GetPtrUtf8());
            GC.KeepAlive(pProductBuildNum);
            return result;
        }

        /* Sets the license data for the product */
        public RUIResult SetLicenseData(int keyType, int keyExpired, int keyActivated, int keyBlacklisted, 
                                        int keyWhitelisted, String sessionID = "")
        {
            if (sessionID == null)  { sessionID = ""; }

            var pSessionID = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiSetLicenseDataI(sdk, keyType, keyExpired, keyActivated, keyBlacklisted, 
                                                       keyWhitelisted, pSessionID.GetPtrUtf8());
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Sets a custom property for the SDK */
        public RUIResult SetCustomProperty(uint customPropertyID,
                                        String customValue)
        {
            if (customValue == null) { customValue = ""; }

            var pCustomValue = new StringToPtrUtf8(customValue);
            var result = (RUIResult)ruiSetCustomPropertyI(sdk, customPropertyID,
                                                     pCustomValue.GetPtrUtf8());
            GC.KeepAlive(pCustomValue);
            return result;
        }

        /* Starts the SDK.
         */
        public RUIResult StartSDK()
        {
            return (RUIResult)ruiStartSDKI(sdk);
        }

        /* Stops the session if one is in progress and flushes the current
         * message queue. Do not call if Start() has not been called first.
         *
         * doSync: Set to 1 if the SDK should launch a final sync after
         *         shutdown, or 0 if no last sync is necessary.
         */
        public RUIResult StopSDK(int doSync)
        {
            return (RUIResult)ruiStopSDKI(sdk, doSync);
        }

        /* Syncs messages with the specified middleware. Do not call if Start() has not
         * been called first.  This method will also do a check for Reach Outs
         * after the sync with the SDK handler unless clearReachOutHandler()
         * has been called first.  This method does not auto stop, so for handing
         * over a nested call from a child to parent session, need to call 
         *     stopSession(sessionID)
         * manually before calling sync.
         *
         */
        public RUIResult Sync(bool getReachOut)
        {
            return (RUIResult)ruiSyncI(sdk, getReachOut);
        }

        /* Starts the session for the given session ID and begins an internal usage
         * timer for the session that is stopped when stopSession() is called.
         *
         * String, sessionID: To use the default session ID, set to NULL.  Otherwise
         * all session IDs need to be claimed by a product, and if so they are
         * stored in a file for recall on later usage of the SDK.  The format of
         * the ID is: "5 alphanumeric digits" + "-" + "5 alphanumeric digits".
         *
         * Normally, start() and stop() are called at the beginning and end of the
         * entire application, so no extra code is needed for this feture.  But in cases
         * where only sub-parts of a larger product are being tracked, 
         * start/stopSession can be used.
         *
         * This method will attempt to sync after the timer is started.  The sync
         * message will be decorated with a start session message, which alerts the
         * middleware to the existance of the session.  This allows the
         * middleware to detect incomplete sessions and make sure that the "child" session
         * data does not get deleted when the "parent" session is stopped.
         *
         * If the sync attempt was successful, standard decoration operations will happen
         * (attempt sync after stopSession), otherwise the message is left in the cache for
         * syncing after standard timer, or some later sync like sync() or start().
         */
        public RUIResult StartSession(String sessionID)
        {
            if (sessionID == null)  { sessionID = ""; }
            var pSessionID = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiStartSessionI(sdk, pSessionID.GetPtrUtf8());
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Stop the session for the given session ID when the session is ended
         * and begins also triggers a sync after the timer is stopped.
         * 
         * Normally, start() and stop() are called at the beginning and end of the
         * entire application, so no extra code is needed for this feture.  But in cases
         * where only sub-parts of a larger product are being tracked, 
         * start/stopSession can be used.
         *
         * This method will attempt to sync after the timer is stopped.  The sync
         * message will be decorated with a stop session message, which alerts the
         * middleware and allows the middleware to fully process all session dependent 
         * tasks.
         *
         * This is a no-op function if the SDK has not been started.
         */
        public RUIResult StopSession(String sessionID)
        {
            if (sessionID == null)  { sessionID = ""; }

            var pSessionID = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiStopSessionI(sdk, pSessionID.GetPtrUtf8());
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Tracks an exception generated by the SDK. Do not call if Start() has not
         * been called first.
         */
        public RUIResult TrackException(RUIExceptionEvent exceptionData, String sessionID = "")
        {
            if (sessionID == null)  { sessionID = ""; }

            if (exceptionData.className == null)        { exceptionData.className = ""; }
            if (exceptionData.methodName == null)       { exceptionData.methodName = ""; }
            if (exceptionData.exceptionMessage == null) { exceptionData.exceptionMessage = ""; }
            if (exceptionData.stackTrace == null)       { exceptionData.stackTrace = ""; }

            RUIExceptionEventPrivate objPrivate;
            var pClassName        = new StringToPtrUtf8(exceptionData.className);
            var pMethodName       = new StringToPtrUtf8(exceptionData.methodName);
            var pExceptionMessage = new StringToPtrUtf8(exceptionData.exceptionMessage);
            var pStackTrace       = new StringToPtrUtf8(exceptionData.stackTrace);
            var pSessionID        = new StringToPtrUtf8(sessionID);
            objPrivate.className        = pClassName.GetPtrUtf8();
            objPrivate.methodName       = pMethodName.GetPtrUtf8();
            objPrivate.exceptionMessage = pExceptionMessage.GetPtrUtf8();
            objPrivate.stackTrace       = pStackTrace.GetPtrUtf8();


            // The struct is passed by value, so the native side receives its four string pointers
            // directly. The wrappers are kept alive until the call has returned.
            var result = (RUIResult)ruiTrackExceptionI(sdk, objPrivate, pSessionID.GetPtrUtf8());
            GC.KeepAlive(pClassName);
            GC.KeepAlive(pMethodName);
            GC.KeepAlive(pExceptionMessage);
            GC.KeepAlive(pStackTrace);
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Tracks an event generated by the SDK. Do not call if Start() has not
         * been called first.
         */
        public RUIResult TrackEvent(String eventCategory, String eventName, String sessionID = "")
        {
            if (eventCategory == null) { eventCategory = ""; }
            if (eventName == null) { eventName = ""; }
            if (sessionID == null) { sessionID = ""; }

            var pEventCategory = new StringToPtrUtf8(eventCategory);
            var pEventName     = new StringToPtrUtf8(eventName);
            var pSessionID     = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiTrackEventI(sdk, pEventCategory.GetPtrUtf8(),
                                            pEventName.GetPtrUtf8(),
                                            pSessionID.GetPtrUtf8());
            GC.KeepAlive(pEventCategory);
            GC.KeepAlive(pEventName);
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Tracks an event generated by the SDK, with custom numeric data. Do
         * not call if Start() has not been called first.
         */
        public RUIResult TrackEventNumeric(String eventCategory, 
            String eventName,
            double customValue,
            String sessionID = "")
        {
            if (eventCategory == null) { eventCategory = ""; }
            if (eventName == null) { eventName = ""; }
            if (sessionID == null) { sessionID = ""; }

            var pEventCategory = new StringToPtrUtf8(eventCategory);
            var pEventName     = new StringToPtrUtf8(eventName);
            var pSessionID     = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiTrackEventNumericI(sdk, pEventCategory.GetPtrUtf8(),
                                                    pEventName.GetPtrUtf8(), 
                                                    customValue,
                                                     pSessionID.GetPtrUtf8());
            GC.KeepAlive(pEventCategory);
            GC.KeepAlive(pEventName);
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Tracks an event generated by the SDK, with custom string data. Do
         * not call if Start() has not been called first.
         */
        public RUIResult TrackEventText(String eventCategory, 
            String eventName,
            String customValue,
            String sessionID = "")
        {
            if (eventCategory == null) { eventCategory = ""; }
            if (eventName == null) { eventName = ""; }
            if (sessionID == null) { sessionID = ""; }
            if (customValue == null) { customValue = ""; }

            var pEventCategory = new StringToPtrUtf8(eventCategory);
            var pEventName     = new StringToPtrUtf8(eventName);
            var pCustomValue   = new StringToPtrUtf8(customValue);
            var pSessionID     = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiTrackEventTextI(sdk, pEventCategory.GetPtrUtf8(),
                                                 pEventName.GetPtrUtf8(),
                                                 pCustomValue.GetPtrUtf8(),
                                                 pSessionID.GetPtrUtf8());
            GC.KeepAlive(pEventCategory);
            GC.KeepAlive(pEventName);
            GC.KeepAlive(pCustomValue);
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Tracks an event generated by the SDK, with custom generic multi-row data.
         * Do not call if Start() has not been called first.
         */
        public RUIResult TrackEventCustom(String eventCategory,
            String eventName,
            List<RUINameValuePair> customValues,
            String sessionID = "")
        {
            if (eventCategory == null) { eventCategory = ""; }
            if (eventName == null) { eventName = ""; }
            if (sessionID == null) { sessionID = ""; }


            // customValues is used without a null check. An empty list yields a zero-length array
            // with a count of 0.
            RUINameValuePairPrivate[] customValuesPriv = new RUINameValuePairPrivate[customValues.Count];
            // The pairs' wrappers are held here until the call has returned.
            StringToPtrUtf8[] customValueWrappers = new StringToPtrUtf8[2 * customValues.Count];

            for (int i = 0; i < customValues.Count; i++)
            {
                RUINameValuePairPrivate nvpp;
                // As with the other strings, a null name or value becomes an empty string.
                customValueWrappers[2 * i] = new StringToPtrUtf8(customValues[i].name ?? "");
                customValueWrappers[2 * i + 1] = new StringToPtrUtf8(customValues[i].value ?? "");
                nvpp.name = customValueWrappers[2 * i].GetPtrUtf8();
                nvpp.value = customValueWrappers[2 * i + 1].GetPtrUtf8();

                customValuesPriv[i] = nvpp;
            }

            // The count passed must match the array length, because the native side sizes its
            // reading from numValues.
            uint numValues = (uint)customValues.Count;
            var pEventCategory = new StringToPtrUtf8(eventCategory);
            var pEventName     = new StringToPtrUtf8(eventName);
            var pSessionID     = new StringToPtrUtf8(sessionID);
            var result = (RUIResult)ruiTrackEventCustomI(sdk, pEventCategory.GetPtrUtf8(),
                                                 pEventName.GetPtrUtf8(),
                                                 customValuesPriv, numValues, pSessionID.GetPtrUtf8());
            GC.KeepAlive(customValueWrappers);
            GC.KeepAlive(pEventCategory);
            GC.KeepAlive(pEventName);
            GC.KeepAlive(pSessionID);
            return result;
        }

        /* Sends test info to the middleware. Do not call if Start() has not
         * been called first.
         */

        public RUIResult TestConnection()
        {
            return (RUIResult)ruiTestConnectionI(sdk);
        }

        /* Opts out the RUI client from data collection for this product */
        public RUIResult OptOut()
        {
            return (RUIResult)ruiOptOutI(sdk);
        }

        /* Checks to see if there's anything to show. If so,
         * show() will be called.  The client should always call
         * the handler compatable with its system. 
         * The sdk can include handlers in the binary,
         * but the client can use their own alternative.
         *
         * This method will return
         * RUI_RESULT_OK if a Reach Out is returned. The
         * message receipt and clearing will be handled automatically,
         * so do not make a call to Sync() unless an error occured
         * and needs to be reported.
         */
        public RUIResult CheckForReachOut(out string message, out int messageCount, out int messageType)
        {
            IntPtr strPtr = IntPtr.Zero;
            // The out pointer starts at zero, so when no message is returned the free call
            // receives zero.
            RUIResult result = (RUIResult)ruiCheckForReachOutI(sdk, out strPtr, out messageCount, out messageType);
            if (result != RUIResult.RUI_RESULT_OK)
            {
                ruiFreeI(strPtr);
                message = "";
                return result;
            }

            // Only a successful result yields the message text; every other result gives an empty
            // string while passing back the native result code.
            message = PtrToStringUtf8(strPtr);
            ruiFreeI(strPtr);
            return result;
        }

        /* Checks to see if there's anything of a certain message type to show. If so,
         * show() will be called.  The client should always call
         * the handler compatable with its system. 
         * The sdk can include handlers in the binary,
         * but the client can use their own alternative.
         * The message type should correspond to one of the values in RUIReachOutType.
         *
         * This method will return
         * RUI_RESULT_OK if a Reach Out of the specified type is returned. The
         * message receipt and clearing will be handled automatically,
         * so do not make a call to Sync() unless an error occured
         * and needs to be reported.
         */
        public RUIResult CheckForReachOutOfType(out string message, out int messageCount, int messageTypeExpected)
        {
            IntPtr strPtr = IntPtr.Zero;
            // The expected type is meant to be a RUIReachOutType value passed as an int; the
            // native result tells whether a message of that type was found.
            RUIResult result = (RUIResult)ruiCheckForReachOutOfTypeI(sdk, out strPtr, out messageCount, messageTypeExpected);
            if (result != RUIResult.RUI_RESULT_OK)
            {
                ruiFreeI(strPtr);
                message = "";
                return result;
            }

            message = PtrToStringUtf8(strPtr);
            ruiFreeI(strPtr);
            return result;
        }

        /* Checks the given key against the current key.
         * Returns the five license key state values reported by the SDK.
         */
        public RUIResult CheckLicenseKey(String licenseKey, out List<int>licenseArray)
        {
           if (licenseKey == null) { licenseKey = ""; }

           // The out list is assigned before any native call, so callers always get a non-null
           // list, which stays empty on failure.
           licenseArray = new System.Collections.Generic.List<int>();  // create an empty list for the out parameter
           IntPtr licenseArrayPtr = IntPtr.Zero;

           RUIResult result = (RUIResult)ruiCheckLicenseKeyI(sdk, new StringToPtrUtf8(licenseKey).GetPtrUtf8(), out licenseArrayPtr);
           if (result != RUIResult.RUI_RESULT_OK)
           {
               ruiFreeI(licenseArrayPtr);
               return result;
           }

           // The native side is expected to return exactly five ints; Marshal.Copy reads five
           // values from the pointer without knowing the real length.
           int licenseLength = 5;
           int []optionsArray = new int[licenseLength];
   
           // The -1 pre-fill is overwritten in full by the copy that follows.
           for (int i=0 ;i<licenseLength; i++)
              optionsArray[i] = -1;

           Marshal.Copy(licenseArrayPtr, optionsArray, 0, licenseLength);
           // The native array is freed right after copying, so only the managed copy remains
           // valid.
           ruiFreeI(licenseArrayPtr);

           for (int i = 0; i < licenseLength; i++)
              licenseArray.Add(optionsArray[i]);

           return result;
        }

        /* ruiSetLicenseKey Changes the key stored in the RUI SDK to the
         * new key specified. It also updates the key state for each new
         * key.  Arguments: Argument[0]: the key the client wants to replac
         * the old key with.  Argument[1]: The session ID, if set.
         * Returns the five license key state values reported by the SDK.
         */
        public RUIResult SetLicenseKey(String newKey, out List<int> licenseArray, String sessionID = "")
        {
            if (newKey == null)   { newKey = ""; }
            if (sessionID == null) { sessionID = ""; }

            licenseArray = new System.Collections.Generic.List<int>(); // create an empty list for the out parameter
            IntPtr licenseArrayPtr = IntPtr.Zero;

            RUIResult result = (RUIResult)ruiSetLicenseKeyI(sdk, new StringToPtrUtf8(newKey).GetPtrUtf8(),  
                                                            out licenseArrayPtr, new StringToPtrUtf8(sessionID).GetPtrUtf8());
            if (result != RUIResult.RUI_RESULT_OK)
            {
                ruiFreeI(licenseArrayPtr);
                return result;
            }

            // Same fixed five-value layout as CheckLicenseKey; the native buffer is copied and
            // then released through ruiFree.
            int licenseLength = 5;
            int[] optionsArray = new int[licenseLength];

            for (int i = 0; i < licenseLength; i++)
                optionsArray[i] = -1;

            Marshal.Copy(licenseArrayPtr, optionsArray, 0, licenseLength);
            ruiFreeI(licenseArrayPtr);

            for (int i = 0; i < licenseLength; i++)
                licenseArray.Add(optionsArray[i]);

            return result;
        }

/*******************************************************************************
 ****** PRIVATE RUISDK Methods
 ******************************************************************************/
        /* Bridge methods for handling between .NET CS side and C++ side. Arguments
         * arrive as IntPtrs.  These methods just capture the IntPtr (void*) generic
         * pointers and convert them to usable .NET types or a delegate to run
         * the specific handler.
         */
        private void ReachOutHandlerAdapterCS(IntPtr arg, IntPtr width, IntPtr height,
                                          int position, IntPtr message)
        {
            // Width and height arrive as ANSI strings, while the message text arrives as UTF-8.
            string strWidth  = Marshal.PtrToStringAnsi(width);      // This should be an decimal number, possibly in the form n%
            string strHeight = Marshal.PtrToStringAnsi(height);     // " "
            string showText  = PtrToStringUtf8(message);

            // Each callback assumes SetReachOutHandler has run; before that, handler is null.
            handler.Handle(strWidth, strHeight, position, showText);
        }

        private void ReachOutCloserAdapterCS(IntPtr arg)
        {
            handler.Close();
        }

        private int ReachOutGetReadyForNextAdapterCS(IntPtr arg)
        {
            return handler.GetReadyForNext(); 
        }

        private void LoadDLLAndDelegates(String dllName)
        {
            // Load failure leaves dllHandle as zero and throws before any delegate is bound, so no
            // instance is ever created from a partially loaded library.
            dllHandle = LoadLibrary(dllName);
            if (dllHandle == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find SDK DLL: " + dllName);

            // The ShimToShim entry point is used for creation instead of the plain create
            // function. Every export below is required, and the first one that is missing aborts
            // construction with RUISDKCreationException.
            IntPtr funcPtr = GetProcAddress(dllHandle, "ruiCreateInstanceShimToShim"); // We don't include ruiCreateInstance, because
            // we want to have access to the ruiSDK_ShimToShim interface in this one instance.
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiCreateInstanceShimToShim.");
            ruiCreateInstanceI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                            typeof(ruiCreateInstanceDelegate)) as ruiCreateInstanceDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiDestroyInstance");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiDestroyInstance.");
            ruiDestroyInstanceI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiDestroyInstanceDelegate)) as ruiDestroyInstanceDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiGetSDKVersion");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiGetSDKVersion.");
            ruiGetSDKVersionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiGetSDKVersionDelegate)) as ruiGetSDKVersionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiGetState");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiGetState.");
            ruiGetStateI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiGetStateDelegate)) as ruiGetStateDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiGetClientID");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiGetClientID.");
            ruiGetClientIDI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiGetClientIDDelegate)) as ruiGetClientIDDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiCreateConfig");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiCreateConfig.");
            ruiCreateConfigI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiCreateConfigDelegate)) as ruiCreateConfigDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetProxy");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetProxy.");
            ruiSetProxyI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProxyDelegate)) as ruiSetProxyDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetReachOutOnAutoSync");
            if (funcPtr == IntPtr.Zero)
               throw new RUISDKCreationException("Count not find function ruiSetReachOutOnAutoSync");
         ruiSetReachOutOnAutoSyncI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                              typeof(ruiSetReachOutOnAutoSyncDelegate)) as ruiSetReachOutOnAutoSyncDelegate;
 
            funcPtr = GetProcAddress(dllHandle, "ruiSetProductData");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiProductData.");
            ruiSetProductDataI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProductDataDelegate)) as ruiSetProductDataDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetProductEdition");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiProductEdition.");
            ruiSetProductEditionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProductEditionDelegate)) as ruiSetProductEditionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetProductLanguage");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetProductLanguage.");
            ruiSetProductLanguageI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProductLanguageDelegate)) as ruiSetProductLanguageDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetProductVersion");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetProductVersion.");
            ruiSetProductVersionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProductVersionDelegate)) as ruiSetProductVersionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetProductBuildNumber");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetBuildNumber.");
            ruiSetProductBuildNumberI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetProductBuildNumberDelegate)) as ruiSetProductBuildNumberDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetLicenseData");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetLicenseData.");
            ruiSetLicenseDataI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetLicenseDataDelegate)) as ruiSetLicenseDataDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetCustomProperty");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetCustomProperty.");
            ruiSetCustomPropertyI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetCustomPropertyDelegate)) as ruiSetCustomPropertyDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetReachOutHandler");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetReachOutHandler.");
            ruiSetReachOutHandlerI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetReachOutHandlerDelegate)) as ruiSetReachOutHandlerDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiStartSDK");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiStartSDK.");
            ruiStartSDKI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiStartSDKDelegate)) as ruiStartSDKDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiStopSDK");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiStopSDK.");
            ruiStopSDKI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiStopSDKDelegate)) as ruiStopSDKDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSync");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSync.");
            ruiSyncI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSyncDelegate)) as ruiSyncDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiStartSession");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiStartSession.");
            ruiStartSessionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiStartSessionDelegate)) as ruiStartSessionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiStopSession");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiStopSession.");
            ruiStopSessionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiStopSessionDelegate)) as ruiStopSessionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTrackException");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTrackException.");
            ruiTrackExceptionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTrackExceptionDelegate)) as ruiTrackExceptionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTrackEvent");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTrackEvent.");
            ruiTrackEventI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTrackEventDelegate)) as ruiTrackEventDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTrackEventNumeric");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTrackEventNumeric.");
            ruiTrackEventNumericI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTrackEventNumericDelegate)) as ruiTrackEventNumericDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTrackEventText");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTrackEventText.");
            ruiTrackEventTextI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTrackEventTextDelegate)) as ruiTrackEventTextDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTrackEventCustom");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTrackEventCustom.");
            ruiTrackEventCustomI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTrackEventCustomDelegate)) as ruiTrackEventCustomDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiTestConnection");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiTestConnection.");
            ruiTestConnectionI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiTestConnectionDelegate)) as ruiTestConnectionDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiOptOut");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiOptOut.");
            ruiOptOutI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiOptOutDelegate)) as ruiOptOutDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiCheckForReachOut");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiCheckForReachOut.");
            ruiCheckForReachOutI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiCheckForReachOutDelegate)) as ruiCheckForReachOutDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiCheckForReachOutOfType");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiCheckForReachOutOfType.");
            ruiCheckForReachOutOfTypeI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiCheckForReachOutOfTypeDelegate)) as ruiCheckForReachOutOfTypeDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiCheckLicenseKey");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiCheckLicenseKey.");
            ruiCheckLicenseKeyI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiCheckLicenseKeyDelegate)) as ruiCheckLicenseKeyDelegate;

            funcPtr = GetProcAddress(dllHandle, "ruiSetLicenseKey");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiSetLicenseKey.");
            ruiSetLicenseKeyI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiSetLicenseKeyDelegate)) as ruiSetLicenseKeyDelegate;

            // ruiFree must come from the same library that allocated the strings and arrays it
            // releases, which is why it is resolved from this handle rather than a managed
            // allocator.
            funcPtr = GetProcAddress(dllHandle, "ruiFree");
            if (funcPtr == IntPtr.Zero)
                throw new RUISDKCreationException("Could not find function ruiFree.");
            ruiFreeI = Marshal.GetDelegateForFunctionPointer(funcPtr,
                                typeof(ruiFreeDelegate)) as ruiFreeDelegate;
        }

        /* Helper method for converting a UTF-8 IntPtr string to a .NET
         * string.
         */
        public static String PtrToStringUtf8(IntPtr stringPtr)
        {
            // Scans byte by byte up to the first NUL, so the pointer must reference a
            // NUL-terminated UTF-8 string. A zero pointer is not checked before it is read.
            int len = 0;

            while (Marshal.ReadByte(stringPtr, len) != 0) len++;
            byte[] buffer = new byte[len];
            Marshal.Copy(stringPtr, buffer, 0, buffer.Length);
            // Decoding as UTF-8 keeps non-ASCII text intact, where PtrToStringAnsi would go
            // through the system code page.
            return Encoding.UTF8.GetString(buffer);
        }

        /* Helper class for converting a .NET string to a UTF-8
         * IntPtr string. The native buffer is freed when the object is finalized.
         */
        public class StringToPtrUtf8  
        {
            /// <summary>
            /// Owns an unmanaged buffer allocated with AllocHGlobal; the UTF-8 encoding is done by
            /// hand so the native side receives UTF-8 bytes rather than the ANSI code page that
            /// default string marshalling would produce.
            /// </summary>
            IntPtr NativeUtf8 { get; set; }  /* Required, as we have no way to pass Encoding.UTF8 to MarshalAs */

            public StringToPtrUtf8(String managedStr)
            {         
                // One extra byte is reserved for the NUL terminator; the array is zero-filled on
                // creation, so the last byte is always 0. For example, "é" encodes to 2 bytes, so
                // the buffer is 3 bytes long.
                byte[] encodedBuffer = new byte[Encoding.UTF8.GetByteCount(managedStr) + 1];
                Encoding.UTF8.GetBytes(managedStr, 0, managedStr.Length, encodedBuffer, 0);
 
                // The pointer stays valid only while this object is reachable, because the
                // finalizer releases it; a caller has to hold the wrapper until the native call
                // that uses the pointer has returned.
                NativeUtf8 = Marshal.AllocHGlobal(encodedBuffer.Length);
                Marshal.Copy(encodedBuffer, 0, NativeUtf8, encodedBuffer.Length);
            }
 
            /// <summary>
            /// The buffer is released only at finalization, never deterministically, so each
            /// wrapper holds native memory until the garbage collector runs.
            /// </summary>
            ~StringToPtrUtf8()
            {
                Marshal.FreeHGlobal(NativeUtf8);
            }

            public IntPtr GetPtrUtf8()
            {
                return NativeUtf8;
            }
        }
    }
}

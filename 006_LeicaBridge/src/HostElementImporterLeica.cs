/*
 * Registers a CloudWorx-based point cloud importer with the ValneZa importer manager, but only
 * after the environment passes a check. Initialize builds a singleton and asks it two things: is
 * the CloudWorx control DLL present at a supported version, and does the native bridge load? If
 * either answer is no, it drops the singleton. When the DLL is missing, a pairing dialog is shown
 * once, and the "already shown" flag is kept as a key:value line in a small data file in the
 * application data folder. After registration, the importer's binder hands each CloudWorx id
 * string to LeicaPointCloud.Create.
 */
using SelriLia;
using ValneZa.HostElementImporter;
using ValneZa.HostElementImporter.Binding.DataSource;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace LeicaBridge
{
    public static class HostElementImporterLeica
    {
        /// <summary>
        /// Set only when the importer passed CanLoadNativeResources; on failure it goes back to
        /// null, so a later Initialize call builds and checks a new one.
        /// </summary>
        private static Concrete sSingleton;

        ///////////////////////////////////////////////////////////////////////////////
        internal static void Initialize()
        {
            if (sSingleton == null)
            {
                sSingleton = new Concrete();
                if (!sSingleton.CanLoadNativeResources())
                {
                    DebugLogger.WriteTo("unable to load Leica native resources.");
                    sSingleton = null;
                }
                else
                {
                    DebugLogger.WriteTo("loaded Leica Bridge");
                }
            }

            if (sSingleton != null)
            {
                // Registration happens on every call that finds a singleton, not only on the call
                // that created it.
                ValneZa.HostElementImporter.Manager.Register(sSingleton);
            }
        }

        private class Concrete
            : ValneZa.HostElementImporter.Base
        {
            /// <summary>
            /// Lowest accepted DLL version, with major 2020, minor 0 and build 820, compared
            /// against the version read from the DLL file.
            /// </summary>
            private static readonly LeicaProductVersion.IRO MINIMUM_EPCA_SDK_VERSION = LeicaProductVersion.Create(2020, 0, 820);
            // If you update this, we need to update the Leica bundles.
            private static readonly LeicaProductVersion.IRO MAXIMUM_EPCA_SDK_VERSION = null;
            /// <summary>
            /// Key of the single line in the data file; the reader accepts only this key, the
            /// delimiter and a bool, e.g. HasShownCloudWorxIsInstalledDialog:True.
            /// </summary>
            private const string DATAFILE_KEY_HASSHOWNCLOUDWORX_WARNING_BEFORE = "HasShownCloudWorxIsInstalledDialog";
            private const char DELIMITER = ':';
            /// <summary> The required version of Cloudworx to be installed. </summary>
            private const string REQUIRED_CLOUDWORX_VERSION = "2020.0.0";

            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR

            public Concrete()
            {
                // do nothing.
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PROTECTED
            //
            //------------------------------------------------------------------------------
            #region PROTECTED

            protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateBinder(ValneZa.HostElementImporter.Factory.IRO iFactory)
            {
                DebugLogger.WriteTo("binder created");
                // The factory wraps a Creator, so the point data of each scan is built through
                // LeicaPointCloud.
                return iFactory.CreateLeicaScan(new Creator());
            }
            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PRIVATE NESTED
            //
            //------------------------------------------------------------------------------
            #region PRIVATE NESTED

            private class Creator
                : ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.Base
            {
                protected override PointSetGetter.I vCreatePointSetGetter(String iIDString, System.Windows.Media.Media3D.Matrix3D iPointTransform, ValneZa.Units iUnits)
                {
                    // The id string reaches LeicaPointCloud as its CloudWorx file name, together
                    // with the units and the transform that it applies to every point it returns.
                    return LeicaPointCloud.Create(iIDString, iUnits, iPointTransform);
                }
            }

            #endregion

            /// <summary>
            /// This is called when the resources need to load. this is a total hack to see if we can even use these resources.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public bool CanLoadNativeResources()
            {
                // Starts false, so the result is true only when the version check passes and the
                // bridge reports that it can load.
                bool value = false;
                if (!HasCorrectVersionOfCloudWorx())
                {
                    value = false;
                }
                else
                {
                    try
                    {
                        // Inside try because loading the bridge and its native parts can throw;
                        // the callee is not inlined, so such a failure happens at this call and is
                        // caught here.
                        value = LeicaPointCloud.CanLoadNativeResources();
                    }
                    catch(Exception e)
                    {
                        value = false;
                        // The user sees a warning, and the exception message goes to the contract
                        // failure report; value is already false.
                        PopupMessenger.ShowSimpleDialog("Load Error: Could not load the ability to import Cloudworx clouds.", "Warning");
                        CONTRACTS.Fail(e.Message);
                    }
                    
                }

                return value;
            }

            /// <summary>
            /// Check to see if the Cloudworx CwControls2015u.dll is the version that we want it to be...
            /// </summary>
            /// <returns> True if it is the right version, False otherwise. </returns>
            private bool HasCorrectVersionOfCloudWorx()
            {
                // Three states: null means no branch has decided yet, and the end of the method
                // treats that as false.
                bool? isCorrectVersion = null;  // True if the leica SDK is the correct version, False otherwise.

                // Choose which DLL to look at
                var cloudWorxBundleDllLocation = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"..\CwControls2015u.dll");

                var tools = ApplicationTools.SingletonInstance;
                var navisYear = tools.GetNavisworksYear();
                // The installed path ends in a folder named for the host application's year, and
                // it is checked before the copy one folder above this assembly's directory.
                var cloudWorxInstalledDllLocation = Path.Combine(@"C:\ProgramData\Autodesk\ApplicationPlugins\CloudWorxNavis.bundle\" + navisYear, @"CwControls2015u.dll");

                string cloudworxToCheck = "";


                if (File.Exists(cloudWorxInstalledDllLocation))
                {
                    cloudworxToCheck = cloudWorxInstalledDllLocation;
                }
                else if (File.Exists(cloudWorxBundleDllLocation))
                {
                    cloudworxToCheck = cloudWorxBundleDllLocation;
                }
                else
                {
                    CONTRACTS.Fail("CwControls2015u is not found! Too bad!");
                    // With neither file present, the installed path is kept, so the File.Exists
                    // test below fails and the not-installed branch runs.
                    cloudworxToCheck = cloudWorxInstalledDllLocation;
                }
                
                if (File.Exists(cloudworxToCheck))
                {
                    // Get the version
                    var cloudWorxVersion = LeicaProductVersion.TryCreate(cloudworxToCheck);

                    if (cloudWorxVersion != null)
                    {
                        DebugLogger.WriteTo("Leica SDK minVersion = " + MINIMUM_EPCA_SDK_VERSION.GetHumanReadableVersionString());
                        DebugLogger.WriteTo("Leica SDK version = " + cloudWorxVersion.GetHumanReadableVersionString());


                        // The result is nullable, and null is handled as "failed to compare". If
                        // the parts are ordered major, then minor, then build, as the self-test in
                        // LeicaProductVersion expects, then 2020.0.900 gives true and 2019.5.900
                        // gives false.
                        bool? result = MINIMUM_EPCA_SDK_VERSION.IsLessThanOrEqualTo(cloudWorxVersion);

                        if (result != null)
                        {
                            if (result == true)
                            {
                                // This is good, also make sure we do not have a maximum.
                                if (MAXIMUM_EPCA_SDK_VERSION != null)
                                {
                                    // Reached only with a configured maximum;
                                    // MAXIMUM_EPCA_SDK_VERSION is null here, so any version at or
                                    // above the minimum passes.
                                    bool? maxResult = MAXIMUM_EPCA_SDK_VERSION.IsGreaterThanOrEqualTo(cloudWorxVersion);
                                    if (maxResult != null)
                                    {
                                        if (maxResult == true)
                                        {
                                            isCorrectVersion = true;
                                        }
                                        else
                                        {
                                            isCorrectVersion = false;
                                        }
                                    }
                                    else
                                    {
                                        CONTRACTS.Fail("unable to compare.");
                                        isCorrectVersion = false;
                                    }
                                }
                                else
                                {
                                    // No maximum version, carry on.
                                    isCorrectVersion = true;
                                }


                            }
                            else
                            {
                                // This is bad.
                                isCorrectVersion = false;
                                // A DLL that is too old brings up this warning every time the
                                // check runs, unlike the not-installed dialog, which is shown
                                // once.
                                PopupMessenger.ShowSimpleDialog("Version Mismatch: The Cloudworx version is not new enough.", "Warning");
                                CONTRACTS.Fail("CloudWorx version is not supported.");
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("failed to compare");
                            isCorrectVersion = false;
                        }
                    }
                    else
                    {
                        DebugLogger.WriteTo("Leica SDK version is null");

                        // TryCreate returns null only for a missing file, which the File.Exists
                        // test above has already ruled out unless the file vanished in between.
                        isCorrectVersion = false;
                        CONTRACTS.Fail("should not be here");
                    }
                }
                else
                {
                    isCorrectVersion = false;
                    // The flag is written before the dialog is built, so it appears at most once
                    // per data file; with no usable data folder nothing is read or written, and
                    // the dialog appears on every check.
                    if (!HasShownCloudworxIsNotInstalledWarningBefore())
                    {
                        SetHasShownCloudworxIsNotInstalledWarning(true);

                        // Show a popup telling the user about pairing with CloudWorx
                        StringBuilder messageToUser = new StringBuilder();
                        messageToUser.AppendLine("You could be getting more out of Verity, powered by JetStream by pairing it with CloudWorx for Navisworks.");
                        messageToUser.AppendLine();
                        messageToUser.AppendLine("Tap into the expansive JetStream ecosystem. Learn more or contact sales for a demo.");

                        // The plain text becomes one localizable component for the dialog; the
                        // action passed with it opens a product web page when the user picks More
                        // Info.
                        MessageLocalized.I lMessage = MessageLocalized.Create();

                        lMessage.Add(MessageLocalized.Component.LocalizableString.Create(messageToUser.ToString()));

                        Action action = () => { WebsiteOpener.Open("https://leica-geosystems.com/products/laser-scanners/software/leica-cloudworx/leica-cloudworx-navisworks"); };
                        PopupMessenger.ShowSimpleDialogWithContactButton(lMessage, "Verity powered by JetStream", action, "More Info");
                    }
                    
                    CONTRACTS.Fail("CloudWorx version not found. Too bad!");
                }

                // Every branch above assigns isCorrectVersion, so the fallback below is reached
                // only if that stops being true.
                if (isCorrectVersion != null)
                {
                    DebugLogger.WriteTo("Leica SDK version is correct = " + isCorrectVersion.ToString());

                    return (bool)isCorrectVersion;
                }

                DebugLogger.WriteTo("Leica SDK version does not have a value");
                CONTRACTS.Fail("not set.");
                return false;
            }

            private void SetHasShownCloudworxIsNotInstalledWarning(bool iValue)
            {
                // Overwrites the whole file (append is false) with one key line; nothing is
                // written when no data file path is available.
                string filename = GetDataFileNameWithFullPath();
                if(!String.IsNullOrWhiteSpace(filename))
                {
                    using (StreamWriter sw = new StreamWriter(filename, false))
                    {
                        sw.WriteLine(DATAFILE_KEY_HASSHOWNCLOUDWORX_WARNING_BEFORE + DELIMITER + iValue.ToString());
                    }
                }
                
            }
            /// <summary>
            /// Check to see if we have show the Cloudworx is not installed warning message before.
            /// </summary>
            /// <returns>True if we have show the messsage before, False if the message has never been shown.</returns>
            private bool HasShownCloudworxIsNotInstalledWarningBefore()
            {
                bool? datafileValue = null;
                string filename = GetDataFileNameWithFullPath();
                // A missing path or file counts as never shown. The first matching line whose
                // value parses as a bool decides the result and ends the scan.
                if (!String.IsNullOrWhiteSpace(filename) && File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // A value that contains ':' splits into more than two parts, so such a
                            // line is skipped, as are lines with other keys.
                            string[] values = line.Split(DELIMITER);
                            if (values.Length == 2 && values[0] == DATAFILE_KEY_HASSHOWNCLOUDWORX_WARNING_BEFORE)
                            {
                                bool datFileValue;
                                // Boolean.TryParse ignores case and surrounding whitespace, so the
                                // "True" written by SetHasShownCloudworxIsNotInstalledWarning
                                // parses back.
                                if (Boolean.TryParse(values[1], out datFileValue))
                                {
                                    CONTRACTS.Assert(datafileValue == null, "must not have value before");
                                    datafileValue = datFileValue;
                                    break;
                                }
                                else
                                {
                                    CONTRACTS.Fail("entry is not a bool");
                                }

                            }
                        }
                    }
                }

                // An absent or unreadable entry gives false, which lets the dialog be shown.
                bool returnValue = false;

                if(datafileValue != null)
                {
                    returnValue = (bool) datafileValue;
                }

                return returnValue;
            }

            private string GetDataFileNameWithFullPath()
            {
                string filePathAndName = null;
                // Returns null when the folder path is empty or the directory does not exist;
                // callers then skip both reading and writing.
                var folder = MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath();
                string mFileName = "LeicaBridge.c3dat";
                if (!String.IsNullOrEmpty(folder))
                {
                    if (Directory.Exists(folder))
                    {
                        filePathAndName = Path.Combine(folder, mFileName);
                    }
                    else
                    {
                        CONTRACTS.Fail("directory does nto exist");
                    }

                }
                return filePathAndName;
            }
        }
    }
}

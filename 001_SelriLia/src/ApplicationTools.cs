/*
 * Holds process-wide application settings and lazily created managers behind one instance reached
 * through SingletonInstance. The logging and command managers are created on first request and
 * then reused. The directory, dialog and year settings are plain values that keep their defaults
 * (null, true, 0) until a setter runs.
 */
namespace SelriLia
{
    public class ApplicationTools
    {

        private static ApplicationTools mSingletonInstance;
        /// <summary>
        /// Created on first access and kept for the life of the process; because the constructor is
        /// private, this is the only way to get an instance.
        /// </summary>
        public static ApplicationTools SingletonInstance
        {
            get
            {
                if (mSingletonInstance == null)
                {
                    mSingletonInstance = Create();
                }
                return mSingletonInstance;
            }
        }

        private static ApplicationTools Create()
        {
            return new ApplicationTools();
        }

        private Command.Manager.I mCommandManager = null;
        private LoggingManager.I mLoggingManager = null;
        private string mDefaultInputDirectory = null;
        private string mDefaultOutputDirectory = null;
        private bool mShowDialogsandHTMLReports = true;
        private int mNavisworksYear = 0;


        private ApplicationTools()
        {

        }


        /// <summary>
        /// Both manager getters create their manager on the first call and return that same
        /// instance on every later call.
        /// </summary>
        public LoggingManager.I GetLoggingManager()
        {
            if (mLoggingManager == null)
            {
                mLoggingManager = LoggingManager.Create();
            }
            return mLoggingManager;
        }

        public Command.Manager.I GetCommandManager()
        {
            if (mCommandManager == null)
            {
                mCommandManager = Command.Manager.Create();
            }
            return mCommandManager;
        }

        public void SetShowDialogsandHTMLReports(bool iValue)
        {
            this.mShowDialogsandHTMLReports = iValue;
        }

        public bool ShowDialogsandHTMLReports
        {
            get
            {
                return mShowDialogsandHTMLReports;
            }
        }

        public void SetDefaultInputDirectory(string iInputDir)
        {
            this.mDefaultInputDirectory = iInputDir;
        }

        public string GetDefaultInputDirectory()
        {
            return mDefaultInputDirectory;
        }

        public void SetDefaultOutputDirectory(string iOutputDir)
        {
            this.mDefaultOutputDirectory = iOutputDir;
        }

        public string GetDefaultOutputDirectory()
        {
            return mDefaultOutputDirectory;
        }

        public void SetNavisworksYearFromApiMajor(int iNavisworksApiMajor)
        {
            // Stores the major number plus 2003; GetNavisworksYear returns 0 until this has been
            // called.
            this.mNavisworksYear = iNavisworksApiMajor + 2003;
        }

        public int GetNavisworksYear()
        {
            return mNavisworksYear;
        }

    }
}

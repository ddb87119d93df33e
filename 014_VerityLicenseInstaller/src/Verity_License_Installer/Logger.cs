/*
 * On first use, the static constructor opens a standalone file logger named LicenseInstaller.log,
 * whose name is appended directly to the app-data folder path with no separator. WriteTo forwards
 * every message to that logger.
 */
using System.IO;
namespace Verity_License_Installer
{
    public static class Logger
    {
        static SelriLia.StandAloneLogger.I sLogger;
        static Logger()
        {
            string tFilePath = SelriLia.MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath() + "LicenseInstaller.log";
            sLogger = SelriLia.StandAloneLogger.Create(tFilePath);
        }

        public static void WriteTo(string iMessage)
        {
            sLogger.WriteTo(iMessage);
        }
    }
}

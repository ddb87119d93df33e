using System.IO;

namespace SelriLia
{
    public static class MELROZOProgramFilesDirectoryGetter
    {
        private static string GetFileNameToOpen()
        {
            string manufacturerName = "IxlaTor";
            // since we still want to load data published to IxlaTor we are temporarily (until 2019)
            // making this program published to IxlaTor load data from Alrinor. 
            manufacturerName = "Alrinor";
            // Fixed absolute path to a text file whose first line holds the install directory.
            string specialExeLocationFile = "C:\\ProgramData\\" + manufacturerName + "\\Verity\\ExeDirectoryLocation.txt";
            return specialExeLocationFile;
        }

        /// <summary>
        /// Returns null, after logging a contract failure, when the location file is missing.
        /// </summary>
        public static DirectoryInfo Get()
        {
            string fileName = GetFileNameToOpen();
            if (File.Exists(fileName))
            {
                StreamReader sr = new StreamReader(fileName);
                string exeLocation = sr.ReadLine();
                sr.Close();

                // An empty file makes ReadLine return null, and DirectoryInfo then throws.
                DirectoryInfo exeInfo = new DirectoryInfo(exeLocation);
                return exeInfo;
            }
            else
            {
                CONTRACTS.Fail("file not found");
                return null;
            }
        } 
    }
}

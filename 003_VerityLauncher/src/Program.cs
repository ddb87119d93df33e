/*
 * Finds and starts a Navisworks Roamer.exe, passing a plugin-running switch followed by the
 * launcher's own arguments. Main runs four lookup steps in a fixed order: default install folders,
 * the path saved by the last successful run, the registry's nwf open command, then asking the
 * user. The steps share a started flag and a started path through ref parameters, and each step
 * does nothing once the flag is true, so the first launch that succeeds wins. Every launch goes
 * through OpenFile, which sets the flag and path only when Process.Start does not throw. At the
 * end, the started path is saved under the roaming application data folder so the next run can
 * reuse it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace VerityLauncher
{
    class Program
    {
        #region fields definition
        /// <summary>
        /// Each prefix keeps a trailing space so that appending a year gives a folder name such as
        /// "Navisworks Manage 2021".
        /// </summary>
        private static List<string> mDefaultProductBase = new List<string>() { "Navisworks Manage ", "Navisworks Simulate " };
        private const string mDefaultPath = @"C:\Program Files\Autodesk\";
        private const string mExecutableName = "Roamer.exe";
        /// <summary>
        /// The year range is inclusive and is searched from mEndingYear down to this value, so
        /// newer installs are tried first.
        /// </summary>
        private const int mBeginningYear = 2016;
        private const int mEndingYear = 2021;

        /// <summary>
        /// Name of the file, inside the application data folder, whose first line holds the last
        /// executable path that started.
        /// </summary>
        private const string LAST_FILE_OPENED_REPO_FILENAME = "VerityLauncher.txt";
        #endregion

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool anExecutableHasBeenStarted = false;
            string pathToTheExecutableWhichWasStarted = null;
            CheckInDefaultLocations(ref pathToTheExecutableWhichWasStarted, ref anExecutableHasBeenStarted, args);
            OpenFileInTextFile(ref anExecutableHasBeenStarted, ref pathToTheExecutableWhichWasStarted, args);
            AskRegistryForApplication(ref anExecutableHasBeenStarted, ref pathToTheExecutableWhichWasStarted, args);
            AskUserWhereAppIs(ref anExecutableHasBeenStarted, ref pathToTheExecutableWhichWasStarted, args);
            //should be last action, to save executable full path
            SaveExecutableLocationIfHasStarted(pathToTheExecutableWhichWasStarted, anExecutableHasBeenStarted);
        }

        /// <summary>
        /// Reads the default value of the nwf open command and takes the text between its first two
        /// double quotes as the executable path. It returns without launching when the value is
        /// missing, when it has fewer than two quotes, or when the path does not end with
        /// Roamer.exe.
        /// </summary>
        private static void AskRegistryForApplication(ref bool ioHasStarted, ref string oExecutableStarted, string[] args)
        {
            if (!ioHasStarted)
            {
                //open the friendly registry way
                object value = Registry.GetValue(@"HKEY_CLASSES_ROOT\nwf\shell\open\command", string.Empty, null);
                if (value == null)
                {
                    return;
                }
                string text = Convert.ToString(value);
                //need to extract file manually
                int begin = text.IndexOf(@"""");
                if (begin == -1)
                {
                    return;
                }
                // The end index is counted from begin + 1, so it serves as the length in the
                // Substring call below; for the value "C:\A\Roamer.exe" "%1", begin is 0, end is
                // 15, and Substring(1, 15) yields C:\A\Roamer.exe.
                int end = text.Substring(begin + 1).IndexOf(@"""");
                if (end == -1)
                {
                    return;
                }
                string filename = text.Substring(begin + 1, end);
                //ensure filename is are navisworks executable
                if (!filename.EndsWith(mExecutableName))
                {
                    return;
                }
                OpenFile(filename, ref ioHasStarted, ref oExecutableStarted, args);
            }
        }

        private static void SaveExecutableLocationIfHasStarted(string iExecutableStarted, bool iAnExecutableHasBeenStarted)
        {
            // if an executable has been started
            // and the executable local path is set
            // save it in appdataworking directory
            if (iAnExecutableHasBeenStarted && !string.IsNullOrWhiteSpace(iExecutableStarted))
            {
                // StreamWriter replaces any earlier content, so the file always holds a single
                // path.
                using (StreamWriter sw = new StreamWriter(GetFullPathTextFileName()))
                {
                    sw.WriteLine(iExecutableStarted);
                }
            }
        }

        /// <summary>
        /// Only runs when every earlier step failed. Cancel in the message box or in the file
        /// dialog leaves the flag false, so nothing is saved afterwards.
        /// </summary>
        private static void AskUserWhereAppIs(ref bool ioAnExecutableHasBeenStarted, ref string oPathToTheExecutableWhichWasStarted, string[] args)
        {
            //this code is executed only if navisworks was not found in default installation folder
            if (!ioAnExecutableHasBeenStarted)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("A Navisworks application was not found in the default installation location.");
                sb.AppendLine();
                sb.AppendLine("Click OK to provide the location of your Navisworks.");

                if (MessageBox.Show(sb.ToString(), "Verity", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    //then ask the user where is the file !
                    OpenFileDialog openFileDlg = new OpenFileDialog();
                    // The filter limits the dialog to files named exactly Roamer.exe.
                    openFileDlg.Filter = @"Navisworks Executable (Roamer.exe) | Roamer.exe";
                    openFileDlg.InitialDirectory = @"C:\Program Files\";
                    if (openFileDlg.ShowDialog() == DialogResult.OK)
                    {

                        //last chance !
                        string filename = openFileDlg.FileName;
                        if (!string.IsNullOrWhiteSpace(filename))
                        {
                            OpenFile(filename, ref ioAnExecutableHasBeenStarted, ref oPathToTheExecutableWhichWasStarted, args);
                            return;
                        }
                        // Reached only when the dialog returns OK with an empty or whitespace file
                        // name.
                        throw new ArgumentException("filename to open");
                    }
                }
            }
        }

        /// <summary>
        /// Relaunches the path stored by a previous run. If that path no longer works, OpenFile
        /// shows the error and leaves the flag false, so the registry lookup runs next.
        /// </summary>
        private static void OpenFileInTextFile(ref bool ioAnExecutableHasBeenStarted, ref string oPathToTheExecutableWhichWasStarted, string[] args)
        {
            if (!ioAnExecutableHasBeenStarted)
            {
                string textFileNameFullPath = GetFullPathTextFileName();
                if (File.Exists(textFileNameFullPath))
                {
                    string lastFileOpened = null;
                    using (StreamReader sr = new StreamReader(textFileNameFullPath))
                    {
                        // Only the first line is read, which matches the single line written when
                        // the path is saved.
                        lastFileOpened = sr.ReadLine();
                    }
                    OpenFile(lastFileOpened, ref ioAnExecutableHasBeenStarted, ref oPathToTheExecutableWhichWasStarted, args);
                }
            }
        }

        /// <summary>
        /// Builds paths such as C:\Program Files\Autodesk\Navisworks Manage 2021\Roamer.exe, trying
        /// all Manage years before any Simulate year.
        /// </summary>
        private static void CheckInDefaultLocations(ref string oPathToTheExecutableWhichWasStarted, ref bool ioAnExecutableHasBeenStarted, string[] args)
        {
            // loop over all known Autodesk products
            // then loop on all supported years
            // open a known location
            if (!ioAnExecutableHasBeenStarted)
            {
                foreach (var item in mDefaultProductBase)
                {
                    for (int year = mEndingYear; year >= mBeginningYear; year--)
                    {
                        // The loops keep running after a launch, but this check stops any second
                        // executable from being started.
                        if (!ioAnExecutableHasBeenStarted)
                        {
                            string pathToApplication = mDefaultPath + item + year + System.IO.Path.DirectorySeparatorChar + mExecutableName;
                            if (File.Exists(pathToApplication))
                            {
                                OpenFile(pathToApplication, ref ioAnExecutableHasBeenStarted, ref oPathToTheExecutableWhichWasStarted, args);
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each argument in double quotes and escapes inner quotes with a backslash, so the
        /// argument my file.nwd becomes "my file.nwd" after the plugin switch. On any exception it
        /// shows the message and leaves both ref outputs unchanged.
        /// </summary>
        private static void OpenFile(string iPathToExecutableToBeStarted, ref bool ioExecutableWasStarted, ref string oPathToExecutableWhichWasStarted, string[] args)
        {
            StringBuilder commandLineArgs = new StringBuilder();
            foreach (string arg in args)
            {
                commandLineArgs.Append(" ");
                commandLineArgs.Append("\"" + arg.Replace("\"", "\\\"") + "\"");
            }
            try
            {
                Process.Start(iPathToExecutableToBeStarted, @"-ExecuteAddInPlugin NavisWorksPlugin.OpenVerity.OBDALIX" + commandLineArgs.ToString());
                // Set only after Process.Start returns, so a failed start never counts as a
                // launch.
                ioExecutableWasStarted = true;
                oPathToExecutableWhichWasStarted = iPathToExecutableToBeStarted;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private static string GetAppDataFolder()
        {

            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Adds a trailing separator when needed so the subfolder names join into a valid path.
            if (!appDataFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) { appDataFolder += System.IO.Path.DirectorySeparatorChar; }
            appDataFolder += @"IxlaTor" + System.IO.Path.DirectorySeparatorChar;
            appDataFolder += @"Verity" + System.IO.Path.DirectorySeparatorChar;
            if (!Directory.Exists(appDataFolder))
            {
                // Creating the folder here lets the save step open its file for writing without
                // checking the folder first.
                Directory.CreateDirectory(appDataFolder);
            }
            return appDataFolder;
        }

        private static string GetFullPathTextFileName()
        {
            return GetAppDataFolder() + LAST_FILE_OPENED_REPO_FILENAME;
        }
    }
}

/*
 * Builds the per-user application data path with an IxlaTor subfolder and creates the folder if it
 * is missing. The path ends in a directory separator, so callers can append file names directly.
 * DebugLogger calls this at startup and on every file write.
 */
using System;
using System.IO;

namespace SelriLia
{
    public class MELROZOApplicationDataFolderGetter
    {
        public static string GetSeltevoAppDataFolderPath()
        {
            string folderParent = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            if(!folderParent.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folderParent = folderParent + Path.DirectorySeparatorChar;
            }

            string folderName = "IxlaTor" + Path.DirectorySeparatorChar;

            string folderPath = folderParent + folderName;

            if (!Directory.Exists(folderPath))
            {
                DirectoryInfo folder = Directory.CreateDirectory(folderPath);
                bool exists = folder.Exists;
                CONTRACTS.Assert(exists, "must exists");
            }

            return folderPath;
        }
    }
}

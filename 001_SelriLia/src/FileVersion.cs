/*
 * Wraps a four-part file version (major, minor, build, private) in a VersionBase.Base so that
 * versions can be compared. The version comes either from a file's version resource or from four
 * given numbers. A static self-check runs only when CONTRACTS.ON is set, and it confirms the order
 * in which the parts are weighed.
 */
namespace SelriLia
{
    using System.Diagnostics;
    using System.IO;

    public static partial class FileVersion
    {
        /// <summary>
        /// Returns null when no file exists at the path. Otherwise it returns the four File*Part
        /// numbers of the file's version resource, in that order.
        /// </summary>
        public static IRO TryCreate(string iFullPathToFile)
        {
            IRO fileVersion = null;
            if(File.Exists(iFullPathToFile))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(iFullPathToFile);
                int fileMajorPart = versionInfo.FileMajorPart;
                int fileMinorPart = versionInfo.FileMinorPart;
                int fileBuildPart = versionInfo.FileBuildPart;
                int filePrivatePart = versionInfo.FilePrivatePart;

                fileVersion = new Concrete(fileMajorPart, fileMinorPart, fileBuildPart, filePrivatePart);
            }

            return fileVersion;
        }

        static FileVersion()
        {
            if (CONTRACTS.ON)
            {
                int major = 1;
                int minor = 1;
                int thirdSpot = 1;
                int forthSpot = 1;
                IRO lesser = Create(major, minor, thirdSpot, forthSpot);
                IRO greater = Create(major, minor+1, thirdSpot-1, forthSpot);
                CONTRACTS.Assert(lesser.IsLessThanOrEqualTo(greater).GetValueOrDefault(), "must be greater");

                IRO otherGreater = Create(major, minor, thirdSpot-1, forthSpot+1);
                CONTRACTS.Assert(!lesser.IsLessThanOrEqualTo(otherGreater).GetValueOrDefault(), "must be lesser");

            }
        }

        public static IRO Create(int major, int minor, int third, int forth)
        {
            return new Concrete(major, minor, third, forth);
        }

        private class Concrete : VersionBase.Base, IRO
        {
            private const int NUMBER_OF_INTS_IN_ARRAY = 4;
            public Concrete(int major, int minor, int third, int forth)
                : base(NUMBER_OF_INTS_IN_ARRAY, new int[] { major, minor, third, forth })
            {
			}
			protected override bool vIsSameType(VersionBase.IRO iOtherVersion)
			{
				// Answers true only when the other version was also built by this class.
				return iOtherVersion is FileVersion.Concrete;
			}
		}
    }
}

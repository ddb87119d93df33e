/*
 * Builds three-part versions (major, minor, build) that are compared through SelriLia.VersionBase.
 * TryCreate reads the parts from a file's version resource and Create takes plain numbers; both
 * produce the same Concrete type. Comparisons return bool?, and callers treat null as "could not
 * compare". When contracts are on, the static constructor checks the ordering once, before first
 * use.
 */
using SelriLia;
using System.Diagnostics;
using System.IO;

namespace LeicaBridge
{
    public static partial class LeicaProductVersion
    {
        static LeicaProductVersion()
        {
            // Self-test: 1.1.1 must be at most 1.2.0 even though its build is higher, and 0.1.2
            // must come below 1.1.1, so major outranks minor, which outranks build; a version must
            // also compare equal to itself both ways.
            if (CONTRACTS.ON)
            {
                int mMajor = 1;
                int mMinor = 1;
                int mBuild = 1;
                var version = Create(mMajor, mMinor, mBuild);
                var newerVersion = Create(mMajor, mMinor + 1, mBuild - 1);

                CONTRACTS.Assert(version.IsLessThanOrEqualTo(newerVersion) == true, "must be greater");
                CONTRACTS.Assert(version.IsGreaterThanOrEqualTo(newerVersion) != true, "must be greater");
                CONTRACTS.Assert(newerVersion.IsGreaterThanOrEqualTo(version) == true, "must be greater");
                CONTRACTS.Assert(newerVersion.IsGreaterThanOrEqualTo(newerVersion) == true, "must be greater");
                CONTRACTS.Assert(newerVersion.IsLessThanOrEqualTo(newerVersion) == true, "must be greater");

                //regression.
                var olderVersion = Create(mMajor - 1, mMinor, mBuild + 1);
                CONTRACTS.Assert(version.IsLessThanOrEqualTo(olderVersion) != true, "must be lesser");
                CONTRACTS.Assert(version.IsGreaterThanOrEqualTo(olderVersion) == true, "must be lesser");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        public static LeicaProductVersion.IRO TryCreate(string iFullPathToFile)
        {
            LeicaProductVersion.IRO value = null;

            // A missing file gives null, which the caller handles as "no version found".
            if (File.Exists(iFullPathToFile))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(iFullPathToFile);

                // Major and minor come from the product version, but build comes from the file
                // version's fourth part; a file version of 2020.0.0.820 gives build 820.
                var major = versionInfo.ProductMajorPart;
                var minor = versionInfo.ProductMinorPart;
                var build = versionInfo.FilePrivatePart;

                value = new Concrete(major, minor, build);
            }

            return value;
        }

        ///////////////////////////////////////////////////////////////////////////////
        public static IRO Create(int iMajorVersion, int MinorVersion, int iBuildNumber)
        {
            return new Concrete(iMajorVersion, MinorVersion, iBuildNumber);
        }

        /// <summary>
        /// This is the implementation of the versioning class.
        /// </summary>
        private class Concrete
            : SelriLia.VersionBase.Base,
            LeicaProductVersion.IRO
        {
            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR

            private const int NUMBER_OF_INTS_IN_ARRAY = 3;
            /// <summary>
            /// The base receives the part count and then the parts, most significant first.
            /// </summary>
            public Concrete(int iMajorVersion, int MinorVersion, int iBuildNumber)
                : base(NUMBER_OF_INTS_IN_ARRAY, new[] {  iMajorVersion,
                                                         MinorVersion ,
                                                         iBuildNumber })
            {
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PROTECTED
            //
            //------------------------------------------------------------------------------
            #region PROTECTED

            /// <summary>
            /// returns true if the object is of the appropriate type.
            /// </summary>
            protected override bool vIsSameType(SelriLia.VersionBase.IRO iOtherVersion)
            {
                // Only versions built by this class count as the same kind, so a different
                // VersionBase type is not treated as one.
                return iOtherVersion is Concrete;
            }

            #endregion
        }
    }
}

/*
 * Builds the version information from a System.Version, keeping it and deriving the tag from it on
 * each call.
 */
using System;

namespace ValneZa
{
    public static partial class SoftwareVersionManager
    {
        /// <summary>The version tag is iVersion's major and minor number (e.g. 2021.1).</summary>
        public static IRO Create(Version iVersion)
        {
            return new Concrete(iVersion);
        }

        private class Concrete : IRO
        {
            private readonly Version mVersion;

            public Concrete(Version iVersion)
            {
                mVersion = iVersion;
            }

            public string GetApplicationVersionTag()
            {
                // ToString(2) keeps only major and minor, so 2021.1.3.0 gives "2021.1".
                return mVersion.ToString(2);
            }
        }
    }
}

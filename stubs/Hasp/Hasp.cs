// Stand-in for the HASP licence runtime (Aladdin.HASP), with only the members 005 (MELROZO) and 014
// (VerityLicenseInstaller) call. It ALWAYS REFUSES: no key is ever found, so every Login answers
// FeatureNotFound whatever the feature or vendor code, every licence update answers HaspNotFound, and
// nothing (key, switch, date or setting) lets it pass. Everything else answers as a runtime with no key
// would: there is never an open session, so session information and key files cannot be read.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk,
        HaspNotFound,
        FeatureNotFound,
        TerminalServiceDetected,
        AccessDenied,
    }

    public enum HaspFileId
    {
        ReadWrite,
    }

    /// <summary>A licence feature on a key, by its number.</summary>
    public struct HaspFeature
    {
        private readonly int mFeatureId;

        private HaspFeature(int featureId)
        {
            mFeatureId = featureId;
        }

        public static HaspFeature FromFeature(int featureId)
        {
            return new HaspFeature(featureId);
        }
    }

    /// <summary>A session with the key for one feature; it never logs in.</summary>
    public class Hasp
    {
        /// <summary>Format asking the session for the key's description.</summary>
        public const string KeyInfo = "<haspformat format=\"keyinfo\"/>";

        private readonly HaspFeature mFeature;

        public Hasp(HaspFeature feature)
        {
            mFeature = feature;
        }

        /// <summary>No key holds any feature here.</summary>
        public HaspStatus Login(string vendorCode)
        {
            return HaspStatus.FeatureNotFound;
        }

        /// <summary>There is no session to close, so it is closed.</summary>
        public HaspStatus Logout()
        {
            return HaspStatus.StatusOk;
        }

        /// <summary>Without a session nothing is read; info is left as it was.</summary>
        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            return HaspStatus.AccessDenied;
        }

        /// <summary>A licence update (V2C) finds no key to go to, so it is never applied.</summary>
        public static HaspStatus Update(string updateData, ref string acknowledgeData)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile();
        }

        public HaspFile GetFile(int fileId)
        {
            return new HaspFile();
        }
    }

    /// <summary>A memory file on the key; with no session it cannot be read.</summary>
    public class HaspFile
    {
        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.AccessDenied;
        }
    }
}

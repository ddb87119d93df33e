/*
 * Supplies per-reseller branding and licensing settings (icon, logo, button colours, registry key
 * path and an optional bundled V2C path) behind one read-only interface. Company.Create builds the
 * Alrinor variant, keeps it in a static field and returns it as I. Base implements each public
 * getter by forwarding to a protected abstract hook, and each subclass answers those hooks from
 * readonly fields set at construction. The encryption feature id is the one value that is not a
 * hook: Base reads it from the shared LicenseInfo feature table, so it is the same for every
 * reseller.
 */
using static MELROZO.SharedCode.LicenseInfo;
using SelriLia;
using System.Drawing;
using Verity_License_Installer.Properties;

namespace Verity_License_Installer
{
    internal static partial class Company
    {
        /// <summary>
        /// Overwritten on each Create call, so it refers to the most recently built instance.
        /// </summary>
        private static I sCompany;

        /// <summary>
        /// Always builds the Alrinor branding, so every call returns a CompanyAlrinor. Switching
        /// resellers means changing this one line.
        /// </summary>
        internal static I Create()
        {
            sCompany = CompanyAlrinor.Create();
            return sCompany;
        }

        /// <summary>
        /// Read-only accessors. Every value is fixed when the implementing object is constructed,
        /// so repeated calls return the same result.
        /// </summary>
        internal interface IRO
        {
            Icon GetIcon();
            Bitmap GetBackgroundLogoImage();
            Color GetActivateButtonBackColor();
            string GetRegistryString();
            Color GetOpenVerityButtonBackColor();
            Color GetRTEInstallButtonBackColor();
            /// <summary>
            /// Returns a path fragment that LicenseInstaller appends straight onto the install
            /// path, or null when the reseller bundles no license update file.
            /// </summary>
            string TryGetV2CToApply();
            /// <summary>
            /// LicenseInstaller treats a null result as a contract failure and installs nothing.
            /// </summary>
            int? TryGetEncryptionFeatureID();
        }

        /// <summary>
        /// Adds no members to IRO. It is the type that Create and each subclass factory return.
        /// </summary>
        internal interface I : IRO { }

        /// <summary>
        /// Template base: the public getters are non-virtual and only delegate, so a subclass
        /// changes behaviour solely through the protected v-prefixed hooks below.
        /// </summary>
        public abstract class Base : I, IRO
        {
            public Base()
            {
            }

            public Color GetActivateButtonBackColor()
            {
                return vGetActivateButtonBackColor();
            }

            public Bitmap GetBackgroundLogoImage()
            {
                return vGetBackgroundLogoImage();
            }

            public Icon GetIcon()
            {
                return vGetIcon();
            }

            public Color GetOpenVerityButtonBackColor()
            {
                return vGetOpenVerityButtonBackColor();
            }

            public string GetRegistryString()
            {
                return vGetRegistryString();
            }

            public Color GetRTEInstallButtonBackColor()
            {
                return vGetRTEInstallButtonBackColor();
            }

            public string TryGetV2CToApply()
            {
                return vTryGetV2CToApply();
            }

            /// <summary>
            /// Not routed through a hook. The answer comes from Feature.GetEncryptionFeatureId() in
            /// LicenseInfo (imported with using static), so subclasses cannot override it.
            /// </summary>
            public int? TryGetEncryptionFeatureID()
            {
                return Feature.GetEncryptionFeatureId().Identifier;
            }

            /// <summary>
            /// Each concrete company must supply all seven hooks; the encryption feature id is not
            /// among them.
            /// </summary>
            protected abstract Color vGetActivateButtonBackColor();
            protected abstract Bitmap vGetBackgroundLogoImage();
            protected abstract Icon vGetIcon();
            protected abstract Color vGetOpenVerityButtonBackColor();
            protected abstract string vGetRegistryString();
            protected abstract Color vGetRTEInstallButtonBackColor();
            protected abstract string vTryGetV2CToApply();
        }

    }

    /// <summary>
    /// Default branding with system highlight colours and a registry key under IxlaTor.
    /// </summary>
    class CompanyIxlaTor : Company.Base
    {

        /// <summary>
        /// Factory mirroring Company.Create; it returns a fresh instance on each call.
        /// </summary>
        internal static Company.I Create()
        {
            return new CompanyIxlaTor();
        }


        private readonly Icon mIcon = Resources.Verity_Icon;
        private readonly Bitmap mBackgroundLogoImage = Resources.VerityLogoText;
        /// <summary>
        /// HotTrack follows the current Windows colour scheme instead of a fixed RGB value, so the
        /// button colour changes with the user's theme.
        /// </summary>
        private readonly Color mActivateButtonBackColor = SystemColors.HotTrack;


        private readonly Color mOpenVerityButtonBackColor = SystemColors.HotTrack;
        private readonly Color mRTEInstallButtonBackColor = SystemColors.HotTrack;
        /// <summary>
        /// The string includes the hive prefix, not just the subkey path.
        /// </summary>
        private readonly string mRegistryString = @"HKEY_LOCAL_MACHINE\SOFTWARE\IxlaTor\Verity\Settings";

        internal CompanyIxlaTor()
        {
        }

        protected override Color vGetActivateButtonBackColor()
        {
            return mActivateButtonBackColor;
        }

        protected override Bitmap vGetBackgroundLogoImage()
        {
            return mBackgroundLogoImage;
        }

        protected override Icon vGetIcon()
        {
            return mIcon;
        }

        protected override Color vGetOpenVerityButtonBackColor()
        {
            return mOpenVerityButtonBackColor;
        }

        protected override string vGetRegistryString()
        {
            return mRegistryString;
        }

        protected override Color vGetRTEInstallButtonBackColor()
        {
            return mRTEInstallButtonBackColor;
        }

        protected override string vTryGetV2CToApply()
        {
            // Null means there is no bundled V2C, so LicenseInstaller skips the apply step even
            // when the encryption feature is missing.
            return null;
        }

    }

    class CompanyAlrinor : Company.Base
    {
        internal static Company.I Create()
        {
            return new CompanyAlrinor();
        }

        private readonly Icon mIcon = Resources.Alrinor_Verity_Icon;
        private readonly Bitmap mBackgroundLogoImage = Resources.AlrinorVerityLogo;
        /// <summary>
        /// Fixed RGB (18, 69, 122) is used for all three buttons. CompanyBrimeto uses the same
        /// value.
        /// </summary>
        private readonly Color mActivateButtonBackColor = Color.FromArgb(18, 69, 122);
        private readonly Color mOpenVerityButtonBackColor = Color.FromArgb(18, 69, 122);
        private readonly Color mRTEInstallButtonBackColor = Color.FromArgb(18, 69, 122);
        private readonly string mRegistryString = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alrinor\Verity\Settings";

        internal CompanyAlrinor()
        {
        }

        protected override Color vGetActivateButtonBackColor()
        {
            return mActivateButtonBackColor;
        }

        protected override Bitmap vGetBackgroundLogoImage()
        {
            return mBackgroundLogoImage;
        }

        protected override Icon vGetIcon()
        {
            return mIcon;
        }

        protected override Color vGetOpenVerityButtonBackColor()
        {
            return mOpenVerityButtonBackColor;
        }

        protected override string vGetRegistryString()
        {
            return mRegistryString;
        }

        protected override Color vGetRTEInstallButtonBackColor()
        {
            return mRTEInstallButtonBackColor;
        }

        protected override string vTryGetV2CToApply()
        {
            // Begins with a backslash because LicenseInstaller joins it to the install path by
            // plain concatenation. For example, "C:\Verity" becomes
            // "C:\Verity\Tools\AlrinorVerityProd_Unlocked.v2c".
            return @"\Tools\AlrinorVerityProd_Unlocked.v2c";
        }
    }

    /// <summary>
    /// Same colours as Alrinor but no bundled license update file.
    /// </summary>
    class CompanyBrimeto : Company.Base
    {
        internal static Company.I Create()
        {
            return new CompanyBrimeto();
        }

        private readonly Icon mIcon = Resources.Brimeto_Verity_Icon;
        private readonly Bitmap mBackgroundLogoImage = Resources.BrimetoVerityLogo;
        /// <summary>
        /// Same fixed RGB (18, 69, 122) as Alrinor, used for all three buttons.
        /// </summary>
        private readonly Color mActivateButtonBackColor = Color.FromArgb(18, 69, 122);


        private readonly Color mOpenVerityButtonBackColor = Color.FromArgb(18, 69, 122);
        private readonly Color mRTEInstallButtonBackColor = Color.FromArgb(18, 69, 122);
        private readonly string mRegistryString = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeto\Verity\Settings";

        internal CompanyBrimeto()
        {

        }

        protected override Color vGetActivateButtonBackColor()
        {
            return mActivateButtonBackColor;
        }

        protected override Bitmap vGetBackgroundLogoImage()
        {
            return mBackgroundLogoImage;
        }

        protected override Icon vGetIcon()
        {
            return mIcon;
        }

        protected override Color vGetOpenVerityButtonBackColor()
        {
            return mOpenVerityButtonBackColor;
        }

        protected override string vGetRegistryString()
        {
            return mRegistryString;
        }

        protected override Color vGetRTEInstallButtonBackColor()
        {
            return mRTEInstallButtonBackColor;
        }

        protected override string vTryGetV2CToApply()
        {
            // Null, as for IxlaTor, so no license file is applied for this reseller.
            return null;
        }

    }
}

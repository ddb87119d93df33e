// Stands in for the designer resources (Resources.resx) the reseller branding names: the product's
// icons and logos are not in this tree, so each is a plain placeholder made here.
using System.Drawing;

namespace Verity_License_Installer.Properties
{
    internal class Resources
    {
        internal static Icon Verity_Icon { get { return SystemIcons.Application; } }
        internal static Icon Alrinor_Verity_Icon { get { return SystemIcons.Application; } }
        internal static Icon Brimeto_Verity_Icon { get { return SystemIcons.Application; } }
        internal static Bitmap VerityLogoText { get { return new Bitmap(1, 1); } }
        internal static Bitmap AlrinorVerityLogo { get { return new Bitmap(1, 1); } }
        internal static Bitmap BrimetoVerityLogo { get { return new Bitmap(1, 1); } }
    }
}

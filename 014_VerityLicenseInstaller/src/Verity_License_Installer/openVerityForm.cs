/*
 * Shows the license-installed confirmation with its expiry date. On button click, it launches
 * Verity.exe from the install path given by LicenseFunctions, optionally opens user guides chosen
 * by which features are unexpired, then exits the application.
 */
using System;
using System.Windows.Forms;

namespace Verity_License_Installer
{
    public partial class openVerityForm : Form
    {
        /// <summary>
        /// The date string goes into the message as given. The trailing empty line leaves a blank
        /// line below the text in the auto-sized label.
        /// </summary>
        public openVerityForm(string date)
        {
            InitializeComponent();
            this.Icon = Company.Create().GetIcon();
            openVerityButton.BackColor = Company.Create().GetOpenVerityButtonBackColor();
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendLine("License installation is complete!");
            stringBuilder.AppendLine("Your license expires on " + date );
            stringBuilder.AppendLine("");
            openVerityMessage.Text = stringBuilder.ToString();
        }

        private void openVerityForm_Load(object sender, EventArgs e)
        {

        }

        private void openVerityButton_Click(object sender, EventArgs e)
        {
            var vlf = new LicenseFunctions();
            var isVerityProduct = true;
            var isRomeoCore = true;
            var isRomeoProduct = true;

            // Each assigned flag is true when its feature is expired, which is why the guide
            // checks below negate them.
            var f = MELROZO.SharedCode.LicensingFlagManager.Create();
            f.IsFeatureExpired(MELROZO.SharedCode.LicenseInfo.Feature.VerityCore.Identifier);
            isVerityProduct = f.IsFeatureExpired(MELROZO.SharedCode.LicenseInfo.Feature.VerityProduct.Identifier);
            isRomeoCore = f.IsFeatureExpired(MELROZO.SharedCode.LicenseInfo.Feature.RomeoCore.Identifier);
            isRomeoProduct = f.IsFeatureExpired(MELROZO.SharedCode.LicenseInfo.Feature.RomeoProduct.Identifier);

            try
            {
                System.Diagnostics.Process.Start(vlf.RegistryInstallPath() + "/Verity.exe");
                // With the box checked (its default), the Verity guide opens only when
                // VerityProduct is unexpired. The Rithm guide opens when either Romeo feature is
                // unexpired, so both guides may open.
                if (OpenGuideCheckBox.Checked)
                {
                    if (!isVerityProduct)
                    {
                        System.Diagnostics.Process.Start(vlf.RegistryInstallPath() + "/Documentation/VerityUserGuide.pdf");
                    }
                    if (!isRomeoCore || !isRomeoProduct)
                    {
                        System.Diagnostics.Process.Start(vlf.RegistryInstallPath() + "/Documentation/RithmUserGuide.pdf");
                    }
                }
                // Reached only after every Process.Start above returns without throwing.
                System.Windows.Forms.Application.Exit();

            }
            catch (Exception)
            {
                // Reached when any of the launches throws, including the guide launches. A new
                // exception then leaves the click handler.
                MessageBox.Show("Verity.exe Not Found.");
                throw new Exception();
            }
        }

        private void openVerityMessage_Click(object sender, EventArgs e)
        {

        }

        private void OpenGuideCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}

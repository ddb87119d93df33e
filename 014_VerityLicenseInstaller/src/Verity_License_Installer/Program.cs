using System;
using System.Windows.Forms;
using static MELROZO.SharedCode.LicenseInfo;

namespace Verity_License_Installer
{
    static class Program
    {
        /// <summary>
        /// Applies the bundled licence update when the key needs it, then shows the licence's
        /// expiry date. A licence with no date is reported invalid, as the expiry checker does.
        /// </summary>
        [STAThread]
        static void Main()
        {
            LicenseInstaller.UpdateLicenseIfNecesary();
            string tDate = null;
            bool tWasSuccessful = false;
            DateTime? tExpirationDate = LicenseExpirationDateChecker.Create(Feature.VerityCore.Identifier, Feature.VerityProduct.Identifier).GetExpirationDate(ref tDate, ref tWasSuccessful);
            if (!tWasSuccessful)
            {
                if (tExpirationDate == null)
                {
                    MessageBox.Show("This license is invalid.");
                    return;
                }
                tDate = tExpirationDate.Value.ToShortDateString();
            }
            Application.Run(new openVerityForm(tDate));
        }
    }
}

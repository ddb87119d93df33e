/*
 * Offers static entry points for licensing dialogs, mostly forwarding to the licensing and
 * server-address helpers, and builds a one-time warning for a broken licensing install. The
 * warning tells the user to run the license installer when that file exists under the program
 * files directory, and otherwise to contact support.
 */
using System.IO;
using System.Text;

using SelriLia;
using ValneZa.LeicaLicenseChecker;
using VerityCore.Licensing;

using CONTRACTS = SelriLia.CONTRACTS;

namespace GateKeeper
{
	public static class LicenseDialogs
    {
		/// <summary>
		/// Static, so the warning is shown at most once for the lifetime of the class, whichever
		/// caller triggers it.
		/// </summary>
		static bool sHasUnencryptWarningBeenShownBefore = false;

		public static void ShowVerityLicenseMessage(string appName)
		{
			LicenseInfoVerity.ShowVerityLicenseMessage(appName);
		}

		public static void ShowRomeoLicenseMessage(string appName)
		{
			LicenseInfoVerity.ShowRomeoLicenseMessage(appName);
		}

		public static void ShowLeicaLicenseServerAddressDialog()
		{
			// When the DLLs are not unencrypted, the dialog is skipped silently with no message.
			if (LicenseInfoVerity.AreDllsUnencrypted())
			{
				ShowServerAddressDialog();
			}
		}

		private static void ShowServerAddressDialog()
		{
			ServerAddressManager.ShowDialog();
		}

		public static void PopUnencyyptedWarningMessage()
		{
			if (sHasUnencryptWarningBeenShownBefore == false)
			{
				// Set before the message is built, so even if building or showing it throws, the
				// warning is not attempted again.
				sHasUnencryptWarningBeenShownBefore = true;

				StringBuilder sb = new StringBuilder();
				sb.AppendLine("LICENSING ENVIRONMENT ERROR");
				sb.AppendLine();
				sb.AppendLine("Licensing was not installed correctly.");
				sb.AppendLine();
				// Stays true unless the installer file is found. For example, a null program files
				// directory leads to the support text.
				bool showContactMessage = true;
				DirectoryInfo programFiles = MELROZOProgramFilesDirectoryGetter.Get();
				if (programFiles != null && programFiles.Exists)
				{
					string licenseInstallerPath = Path.Combine(programFiles.FullName, @"Tools\VerityLicenseInstaller.exe");
					if (File.Exists(licenseInstallerPath))
					{
						sb.AppendLine("Steps to correct this:");
						sb.AppendLine(@"   1) Run : " + licenseInstallerPath);
						sb.AppendLine(@"   2) Restart Verity");
						showContactMessage = false;
					}
				}

				if (showContactMessage)
				{
					sb.AppendLine("No license installer tool installed.");
					sb.AppendLine(@"Contact Support");
				}


				PopupMessenger.ShowSimpleDialog(sb.ToString(), @"Verity powered by JetStream");
			}
		}
    }
}

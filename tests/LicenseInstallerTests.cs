/*
 * Exercises Verity_License_Installer. One test runs it under mono with a file-based registry whose
 * InstallPath points at a temp install folder holding a .v2c file. That test reads the installer's
 * log until the update result appears, then kills the process. Another test invokes the non-public
 * Main in-process and records each dialog's message. The last test builds the form directly with a
 * date string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Verity_License_Installer;
using Xunit;

// The HASP stand-in refuses every key, so these tests see the installer's refused-licence paths;
// the form is made directly with a date, as the program makes it behind the licence.
public class LicenseInstallerTests
{
    static string InstallerExe => typeof(openVerityForm).Assembly.Location;

    [Fact]
    public void MissingEncryptionFeatureAppliesTheBundledUpdateWhichTheRuntimeRefuses()
    {
        string root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid());
        string install = Path.Combine(root, "install");
        Directory.CreateDirectory(Path.Combine(install, "Tools"));
        // The log line " fullPathToV2C : Exists" depends on this file being present under Tools.
        File.WriteAllText(Path.Combine(install, "Tools", "AlrinorVerityProd_Unlocked.v2c"), "<v2c/>");
        // Mono's machine registry store: HKEY_LOCAL_MACHINE\SOFTWARE\Alrinor\Verity\Settings, value InstallPath.
        string key = Path.Combine(root, "registry", "LocalMachine", "software", "alrinor", "verity", "settings");
        Directory.CreateDirectory(key);
        // InstallPath is stored as a string value, which the log later echoes as " install path :
        // " plus this folder.
        File.WriteAllText(Path.Combine(key, "values.xml"),
            "<values><value name=\"InstallPath\" type=\"string\">" + install + "</value></values>");

        var start = new ProcessStartInfo("mono", "\"" + InstallerExe + "\"") { UseShellExecute = false };
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
        // Mono's MONO_IOMAP=all lets paths that differ in case or separators still resolve.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        string log = Path.Combine(root, "config", "IxlaTor", "LicenseInstaller.log");
        string text = "";
        using (Process installer = Process.Start(start))
        {
            // The log is read until the update's answer is in; the refusal dialog that follows is not waited on.
            for (int i = 0; i < 600 && !text.Contains("ApplyV2C") && !installer.HasExited; i++)
            {
                System.Threading.Thread.Sleep(100);
                text = File.Exists(log) ? File.ReadAllText(log) : "";
            }
            // A still-running installer means it is waiting on the dialog after the update. It is
            // killed so it does not linger.
            Assert.False(installer.HasExited);
            installer.Kill();
        }

        Assert.Contains(" encryption Feature installLicense = True", text);
        Assert.Contains(" install path : " + install, text);
        Assert.Contains(" fullPathToV2C : Exists", text);
        Assert.Contains(" ApplyV2C status : HaspNotFound", text);
    }

    [Fact]
    public void WithTheKeyRefusedTheInstallerReportsTheLicenceInvalidAndEnds()
    {
        var shown = new List<string>();
        TestSupport.AnswerWindows(() => typeof(openVerityForm).Assembly.GetType("Verity_License_Installer.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null), dialog =>
        {
            // When MessageText returns null, the dialog's type name is recorded instead, so no
            // window goes unlisted.
            shown.Add(TestSupport.MessageText(dialog) ?? dialog.GetType().Name);
            dialog.Close();
        });

        Assert.Equal(new[] { "This license is invalid." }, shown);
    }

    [Fact]
    public void TheFormShowsTheDateItIsGiven()
    {
        using (var form = new openVerityForm("12/31/2030"))
        {
            // The Controls indexer finds the child control by its Name.
            Assert.Contains("Your license expires on 12/31/2030", form.Controls["openVerityMessage"].Text);
        }
    }
}

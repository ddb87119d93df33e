/*
 * Checks the licence gate and the server-address dialog through test helpers that capture message
 * boxes and drive open forms. The first test clears a private static flag by reflection and runs
 * the loader's two checks inside one capture. It then compares the captured texts and the licence
 * message. The second test points XDG_CONFIG_HOME at a fresh temporary folder, where no address is
 * stored yet, and feeds three address and port entries to the dialog through a window callback. It
 * restores the variable in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GateKeeper;
using ValneZa.LeicaLicenseChecker;
using VerityCore.Licensing;
using Xunit;

// The licence stand-ins refuse every key, so the gate answers "no" and shows its warning and the
// licence error; the server-address dialog is reached behind the licence (LicenseDialogs shows it
// only to a licensed user), by calling the code the check guards.
public class MELROZOTests
{
    [Fact]
    public void WithTheStandInsTheGateRefusesWarnsOnceAndShowsTheLicenceError()
    {
        // The warning is shown once per process, so if another test had already triggered it,
        // Assert.Single below would find no box; clearing the flag makes the warning show again.
        typeof(LicenseDialogs).GetField("sHasUnencryptWarningBeenShownBefore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Both start at true so the asserts prove that the calls ran and returned false.
        bool isUnencrypted = true, isInitialized = true;

        var shown = TestSupport.MessageBoxes(() =>
        {
            isUnencrypted = new DllTryLoader().IsUnencrypted();
            isInitialized = new DllTryLoader().TryInitializeVeritycore();
        });

        Assert.False(isUnencrypted);
        Assert.False(isInitialized);
        // Across both calls exactly one box appears, the licensing warning.
        var warning = Assert.Single(shown);
        Assert.StartsWith("Verity powered by JetStream: LICENSING ENVIRONMENT ERROR", warning);
        Assert.Contains("No license installer tool installed.", warning);

        Assert.Equal("Verity is not active.", LicenseInfoVerity.CreateVerity("Verity").GetExpirationDate());
        shown = TestSupport.MessageBoxes(() => LicenseDialogs.ShowVerityLicenseMessage("Verity"));
        Assert.Equal(new[] { "Verity: There was no key found." }, shown);
    }

    [Fact]
    public void TheServerAddressDialogStoresTheAddressAndPortAndShowsThemAgain()
    {
        string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "melrozo-" + Guid.NewGuid()));
        try
        {
            Assert.Null(ServerAddressManager.Load());
            // Entries in order: an empty address, then port 99999 (above the 65535 TCP limit),
            // then a valid address padded with spaces that is expected to be stored trimmed.
            var entries = new Queue<string[]>(new[] { new[] { "", "5093" }, new[] { "127.0.0.1", "99999" }, new[] { " 127.0.0.1 ", "5093" } });
            var messages = new List<string>();
            TestSupport.AnswerWindows(() =>
            {
                ServerAddressManager.ShowDialog();
                ServerAddressManager.ShowDialog();
            }, form =>
            {
                // Other windows are ignored, and each visit to the server dialog records its
                // message first, so a refused entry leaves a non-empty message on the next visit.
                if (form.Text != "License server") return;
                messages.Add(form.Controls["Message"].Text);
                // Once the entries are used up, which happens on the second ShowDialog, record
                // what the dialog shows prefilled and close it without pressing OK.
                if (entries.Count == 0)
                {
                    messages.Add(form.Controls["Address"].Text + ":" + form.Controls["Port"].Text);
                    form.Close();
                    return;
                }
                string[] entry = entries.Dequeue();
                form.Controls["Address"].Text = entry[0];
                form.Controls["Port"].Text = entry[1];
                // OK is clicked rather than closing the form, so validation runs; a refused entry
                // keeps the dialog open and this callback runs again.
                form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });

            // The empty address and the port out of range are refused and the dialog stays; the
            // stored address is shown the next time.
            Assert.Equal("", messages[0]);
            Assert.NotEqual("", messages[1]);
            Assert.NotEqual("", messages[2]);
            Assert.Equal(new[] { "", "127.0.0.1:5093" }, messages.Skip(3));
            var stored = ServerAddressManager.Load();
            Assert.Equal("127.0.0.1", stored.IPAddress);
            Assert.Equal(5093, stored.PortNumber);
            // TryCreate gives null for an address it cannot parse, here also with an empty port.
            Assert.Null(ServerAddressManager.TryCreate("bad address!", ""));
        }
        finally
        {
            // Put the previous value back so later tests do not read from the temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        }
    }
}

/*
 * Runs the VerityLauncher program in two ways: as its own mono process, and by invoking its
 * non-public static Main through reflection inside the test process. In both cases XDG_CONFIG_HOME
 * points into a fresh temp folder, where the saved host path is kept. The first test gives it a
 * host script that records its arguments. It then checks the arguments passed and that the
 * saved-path file is rewritten to the host line alone. The second test saves a missing path,
 * answers each dialog and checks which buttons appeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LauncherTests
{
    /// <summary>
    /// The type is reached by reflection, which gives the tests its non-public Main and its
    /// assembly's file path.
    /// </summary>
    static readonly Type Program = System.Reflection.Assembly.Load("VerityLauncher").GetType("VerityLauncher.Program");
    static string LauncherExe => Program.Assembly.Location;

    // A stand-in host: a script named Roamer.exe that records the arguments it was started with.
    static string MakeHost(string dir, string argsFile)
    {
        Directory.CreateDirectory(dir);
        string host = Path.Combine(dir, "Roamer.exe");
        // printf '%s\n' writes each argument on its own line, so File.ReadAllLines returns one
        // entry per argument with the shell quoting already removed.
        File.WriteAllText(host, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + argsFile + "'\n");
        // The script must be executable before the launcher can start it, hence waiting for chmod
        // to finish.
        Process.Start("chmod", "+x " + host).WaitForExit();
        return host;
    }

    static string SavedPathFile(string configHome)
    {
        string dir = Path.Combine(configHome, "IxlaTor", "Verity");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, "VerityLauncher.txt");
    }

    [Fact]
    public void StartsTheSavedHostWithTheAddInAndQuotedArgumentsAndRewritesTheFile()
    {
        string root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid());
        string argsFile = Path.Combine(root, "args.txt");
        string host = MakeHost(Path.Combine(root, "host"), argsFile);
        string saved = SavedPathFile(Path.Combine(root, "config"));
        // The extra line is there so the assertion at the end can show that the file was
        // rewritten.
        File.WriteAllText(saved, host + "\nan older line\n");

        // Two arguments: one containing a space and one containing escaped quotes. They must reach
        // the host as "a model.nwd" and say "hi".
        var start = new ProcessStartInfo("mono", "\"" + LauncherExe + "\" \"a model.nwd\" \"say \\\"hi\\\"\"") { UseShellExecute = false };
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
        using (Process launcher = Process.Start(start))
        {
            Assert.True(launcher.WaitForExit(60000));
        }
        // The launcher can exit before the host has written its file, so this polls for up to 100
        // × 100 ms.
        for (int i = 0; i < 100 && !File.Exists(argsFile); i++) System.Threading.Thread.Sleep(100);

        Assert.Equal(new[] { "-ExecuteAddInPlugin", "NavisWorksPlugin.OpenVerity.OBDALIX", "a model.nwd", "say \"hi\"" },
                     File.ReadAllLines(argsFile));
        Assert.Equal(new[] { host }, File.ReadAllLines(saved));
    }

    [Fact]
    public void ASavedPathThatDoesNotExistFallsThroughToTheNextWays()
    {
        string root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid());
        string saved = SavedPathFile(Path.Combine(root, "config"));
        string missing = Path.Combine(root, "gone", "Roamer.exe");
        File.WriteAllText(saved, missing + "\n");
        // This test changes the test process's own environment, so the old value is restored in
        // finally.
        string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));

        // The failed start is reported, then (no registered file association) the user is asked:
        // the test answers each dialog as it appears, Cancel for the question.
        var buttonsOfEachDialog = new List<string>();
        try
        {
            TestSupport.AnswerWindows(() => Program.GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { new string[0] }), dialog =>
            {
                // Sorting the button texts makes the record stable, e.g. "Cancel+OK" for the
                // question.
                var buttons = dialog.Controls.OfType<Button>().Select(b => b.Text).OrderBy(t => t).ToList();
                buttonsOfEachDialog.Add(string.Join("+", buttons));
                dialog.DialogResult = buttons.Contains("Cancel") ? DialogResult.Cancel : DialogResult.OK;
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        }

        Assert.Equal(new[] { "OK", "Cancel+OK" }, buttonsOfEachDialog);
        // After a failed start the saved path is left as it was.
        Assert.Equal(new[] { missing }, File.ReadAllLines(saved));
    }
}

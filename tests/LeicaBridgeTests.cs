using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Media.Media3D;
using NavisWorksServices;
using ValneZa;
using Xunit;
using Nw = Autodesk.Navisworks.Api;

// 006 LeicaBridge (J21): DllMain.Initialize checks the CloudWorx version (CwControls2015u.dll one folder
// above LeicaBridge.dll) and registers the importer; 011's CloudWorx binder then turns the .cwprj model of
// a stand-in document into scans read through ManagedLeicaBridge and the CloudWorx stand-in. Registration
// runs in DllMain's static constructor, once per process: each run gets its own AppDomain, the missing and
// old installs a copy of the test folder. (The add-in's loader calls Initialize behind the licence check;
// the test calls it directly.)
public class LeicaBridgeTests : IDisposable
{
    private readonly string mDir = Path.Combine(Path.GetTempPath(), "leica-" + Guid.NewGuid().ToString("N"));
    private readonly string mFlag = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxlaTor", "LeicaBridge.c3dat");

    public LeicaBridgeTests()
    {
        Directory.CreateDirectory(mDir);
        File.WriteAllText(Path.Combine(mDir, "site.json"), @"{ ""units"": ""Meters"", ""name"": ""Site"" }");
        File.WriteAllText(Path.Combine(mDir, "feet.json"), @"{ ""units"": ""Feet"", ""name"": ""Site"" }");
        // Millimetres in a metre document: the host places the model scaled by 0.001.
        File.WriteAllText(Path.Combine(mDir, "cloud.cwprj"), "units Millimeters\nscan s\n1000 2000 0 255 0 0\n1600 2600 0\n1600 2000 0\nscan t\n3000 2000 0\n-500 0 1000\n");
    }

    public void Dispose()
    {
        Directory.Delete(mDir, true);
    }

    /// <summary>Runs in the run's AppDomain: Initialize (answering its dialogs), then the document's scans.</summary>
    public class Run : MarshalByRefObject
    {
        public List<string> Go(string iDir)
        {
            var log = new List<string>();
            TestSupport.AnswerWindows(LeicaBridge.DllMain.Initialize, dialog =>
            {
                string text = TestSupport.MessageText(dialog);
                log.Add("dialog " + dialog.Text + (text == null ? "" : ": " + text));
                dialog.Close();
            });
            Nw.Application.Automation.OpenFile(Path.Combine(iDir, "site.json"));
            Nw.Application.Automation.AppendFile(Path.Combine(iDir, "cloud.cwprj"));
            using (var document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance))
            {
                foreach (IHostScanCloud scan in document.GetScanClouds(null, false))
                {
                    log.Add("scan " + scan.Name + ": " + string.Join(" | ", scan.GetPointSets().Select(set => Points(set.GetPointSetLoaded()))));
                    // A 2 x 0.2 x 2 m box turned 45 degrees about Z, centred on the first point.
                    double c = Math.Sqrt(0.5);
                    var box = new OrientedBoundingBox(new BoundingBox(new Point3D(-1, -0.1, -1), new Point3D(1, 0.1, 1)), new Matrix3D(c, c, 0, 0, -c, c, 0, 0, 0, 0, 1, 0, 1, 2, 0, 1));
                    log.Add("box: " + Points(scan.TryGetPointQueryWithIn(box)));
                }
            }

            // In a feet document with the scan model moved 10 ft along x, the points come in metres, moved.
            Nw.Application.Automation.OpenFile(Path.Combine(iDir, "feet.json"));
            Nw.Application.Automation.AppendFile(Path.Combine(iDir, "cloud.cwprj"));
            Nw.Application.ActiveDocument.Models.OverridePermanentTransform(new[] { Nw.Application.ActiveDocument.Models.ElementAt(1).RootItem },
                new Nw.Transform3D(new Nw.Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1), new Nw.Vector3D(10, 0, 0)), true);
            using (var document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance))
            {
                foreach (IHostScanCloud scan in document.GetScanClouds(null, false).Take(1))
                    log.Add("moved: " + Points(scan.GetPointSets().First().GetPointSetLoaded()));
            }
            return log;
        }

        private static string Points(PointSetLoaded.Iterator.IRO iPoints)
        {
            return string.Join(" ", TestSupport.Points(iPoints).Select(p => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", p.X, p.Y, p.Z)));
        }
    }

    private List<string> RunIn(string iApplicationBase)
    {
        return TestSupport.InOwnDomain<Run, List<string>>(iApplicationBase, run => run.Go(mDir));
    }

    /// <summary>A copy of the test folder at iName/bin, with iName/CwControls2015u.dll of this version when given.</summary>
    private string Install(string iName, string iCloudWorxVersion)
    {
        string bin = Directory.CreateDirectory(Path.Combine(mDir, iName, "bin")).FullName;
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
        if (iCloudWorxVersion != null)
        {
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("CwControls2015u"), AssemblyBuilderAccess.Save, Path.Combine(mDir, iName));
            foreach (Type attribute in new[] { typeof(AssemblyFileVersionAttribute), typeof(AssemblyInformationalVersionAttribute) })
                builder.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(new[] { typeof(string) }), new object[] { iCloudWorxVersion }));
            builder.DefineVersionInfoResource();
            builder.DefineDynamicModule("CwControls2015u.dll", "CwControls2015u.dll");
            builder.Save("CwControls2015u.dll");
        }
        return bin;
    }

    [Fact]
    public void WithCloudWorxTheImporterIsRegisteredAndACwprjModelBecomesScansWithItsPointsAndBoxQueries()
    {
        // The build put the stand-in's CwControls2015u.dll (2020.0, build 820) above the test folder.
        List<string> log = RunIn(AppDomain.CurrentDomain.BaseDirectory);
        // And above the host stand-in's Plugins/NavisWorksPlugin/, where the plug-in's LeicaBridge.dll lies.
        Assert.Equal("2020.0.0.820", System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Navisworks/Roamer/bin/Debug/net48/Plugins/CwControls2015u.dll")).FileVersion);

        // One scan per scan item of the model, each over all point sets of the file (one per scan id), in metres.
        string sets = "1,2,0 1.6,2.6,0 1.6,2,0 | 3,2,0 -0.5,0,1";
        string box = "box: 1,2,0 1.6,2.6,0";
        Assert.Equal(new[] { "scan s: " + sets, box, "scan t: " + sets, box, "moved: 4.048,2,0 4.648,2.6,0 4.648,2,0" }, log);
    }

    [Fact]
    public void WithoutCloudWorxThePromotionIsShownOnceAndWithAnOldOneTheMismatchIsReportedAndNothingIsRegistered()
    {
        string saved = File.Exists(mFlag) ? File.ReadAllText(mFlag) : null;
        File.Delete(mFlag);
        try
        {
            string missing = Install("missing", null);
            Assert.Equal(new[] { "dialog Verity powered by JetStream" }, RunIn(missing));
            Assert.Equal("HasShownCloudWorxIsInstalledDialog:True", File.ReadAllText(mFlag).Trim());
            Assert.Empty(RunIn(missing));

            Assert.Equal(new[] { "dialog Warning: Version Mismatch: The Cloudworx version is not new enough." }, RunIn(Install("old", "2020.0.0.819")));
        }
        finally
        {
            if (saved != null)
                File.WriteAllText(mFlag, saved);
            else
                File.Delete(mFlag);
        }
    }
}

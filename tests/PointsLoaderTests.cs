/*
 * Runs the points-loader program end to end and checks the files it writes. Each test writes a
 * text scan into its own temp folder with Scan, and Run executes the program's assembly in a fresh
 * AppDomain with a Base64 JSON request. The test then reads back the binary index and point files
 * with ReadIndex and ReadPointFile, along with the log and status files. The cases are voxelizing
 * with unit conversion and a transform, missing and corrupt scans, a box-filtered plain write, and
 * points dropped outside a voxel box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Media3D;
using Xunit;

// 012 PointsLoader.exe through Program.Main, over 010's native layer and the ReCap stand-in.
// Each run gets its own AppDomain: the program's log, status and error counters are per process.
public class PointsLoaderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, and Dispose
    /// removes it with everything under it.
    /// </summary>
    private readonly string mDir = Path.Combine(Path.GetTempPath(), "pl-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(mDir))
            Directory.Delete(mDir, true);
    }

    /// <summary>
    /// Every call overwrites the same scan.rcs, so a test that runs twice reuses one path.
    /// </summary>
    private string Scan(string iText)
    {
        Directory.CreateDirectory(mDir);
        string file = Path.Combine(mDir, "scan.rcs");
        File.WriteAllText(file, iText);
        return file;
    }

    /// <summary>Runs PointsLoader.exe's Main on the Base64 of the request; iExtra is added to the JSON object.</summary>
    private void Run(string iScanFile, string iOutputFileName, bool iVoxelize, string iExtra = "")
    {
        // iExtra is pasted just before the closing brace, so it must begin with a comma. Out("")
        // gives the output folder itself.
        string json = "{\"InputFile\":\"" + iScanFile + "\",\"ScanId\":\"a\",\"LogFile\":\"" + Out("log.txt") + "\",\"StatusFile\":\"" + Out("status.json")
            + "\",\"OutputPath\":\"" + Out("") + "\",\"OutputFileName\":\"" + iOutputFileName + "\",\"Voxelize\":" + (iVoxelize ? "true" : "false")
            + ",\"OutputUnits\":\"Meters\"" + iExtra + "}";
        // The domain copies the current setup, so the program's assembly and its dependencies
        // resolve from the test's base directory. Unloading it in finally discards the program's
        // static state even when Main throws.
        AppDomain domain = AppDomain.CreateDomain("PointsLoader", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.ExecuteAssembly(typeof(PointsLoader.Verity).Assembly.Location, new[] { Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) });
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    private string Out(string iName)
    {
        return Path.Combine(mDir, "out", iName);
    }

    /// <summary>
    /// Each record holds a location, an int and a vector. The int and vector are read only to step
    /// past them, so only the locations are returned.
    /// </summary>
    private static List<Point3D> ReadPointFile(string iFile)
    {
        var points = new List<Point3D>();
        using (var reader = ValneZa.MELROZOStream.Input.CreateBinary(iFile))
        {
            int count = reader.ReadInt();
            for (int i = 0; i < count; i++)
            {
                points.Add(reader.ReadLocation());
                reader.ReadInt();
                reader.ReadVector();
            }
        }
        return points;
    }

    /// <summary>The index: per voxel the point count and files.</summary>
    private Dictionary<string, int> ReadIndex(string iFile)
    {
        var files = new Dictionary<string, int>();
        using (var reader = ValneZa.MELROZOStream.Input.CreateBinary(iFile))
        {
            Assert.True(reader.FormatIncludes(47));
            int voxels = reader.ReadInt();
            for (int v = 0; v < voxels; v++)
            {
                reader.ReadLocation();
                reader.ReadLocation();
                int points = reader.ReadInt();
                int fileCount = reader.ReadInt();
                for (int f = 0; f < fileCount; f++)
                    files.Add(reader.ReadString(), points);
            }
            Assert.True(reader.IsAtEndOfFile());
        }
        return files;
    }

    [Fact]
    public void VoxelizesAScanIntoVoxelFilesIndexAndLog_InOutputUnits()
    {
        // The request's ScanId is "a", so scan b's point never appears. Scan a's centimetres
        // become metres 0, 1 and 3.5 on X. They land in two voxel files holding 2 and 1 points.
        string scan = Scan("units Centimeters\nscan a\n0 0 0 255 0 0 0 0 1\n100 0 0\n350 100 50\nscan b\n9000 0 0\n");
        Run(scan, "cloud.c3VoxDef", true);

        Dictionary<string, int> index = ReadIndex(Out("cloud.c3VoxDef"));
        Assert.Equal(2, index.Count);
        Assert.Equal(new[] { "cloud0000_0000_0000__0.c3dvox", "cloud0001_0000_0000__0.c3dvox" }, index.Keys.OrderBy(k => k));
        List<Point3D> points = index.Keys.SelectMany(f => ReadPointFile(Out(f))).OrderBy(p => p.X).ToList();
        Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(3.5, 1, 0.5) }, points);
        Assert.Equal(new[] { 2, 1 }, index.OrderBy(k => k.Key).Select(k => k.Value));
        Assert.Contains("Run Time", File.ReadAllText(Out("log.txt")));
        // A run that succeeds writes no status file.
        Assert.False(File.Exists(Out("status.json")));

        // The output folder is cleared so the second run's index is read fresh.
        Directory.Delete(Out(""), true);
        // The millimetres 0, 1000 and 2000 become metres 0, 1 and 2. The 10 sits in the last row,
        // where a row-vector 4x4 matrix keeps its X translation, so the X values become 10, 11 and
        // 12.
        Run(Scan("units Millimeters\nscan a\n0 0 0\n1000 0 0\n2000 500 0\n"), "cloud.c3VoxDef", true, ",\"Transform\":[1,0,0,0,0,1,0,0,0,0,1,0,10,0,0,1]");
        Assert.Equal(new[] { 10.0, 11, 12 }, ReadAllPoints().Select(p => p.X).OrderBy(x => x));
    }

    [Fact]
    public void MissingOrCorruptScan_GivesTheStatusError()
    {
        Run(Path.Combine(mDir, "none.rcs"), "cloud.c3VoxDef", true);
        Assert.Contains("\"Error\":[\"scan file missing or unreadable\"]", File.ReadAllText(Out("status.json")));

        // The word "three" where a number belongs makes the scan corrupt rather than missing, and
        // the log records it too.
        Run(Scan("scan a\n0 0 0\n1 2 three\n"), "cloud.c3VoxDef", true);
        Assert.Contains("\"Error\":[\"scan file corrupted\"]", File.ReadAllText(Out("status.json")));
        Assert.Contains("Scan file is corrupted", File.ReadAllText(Out("log.txt")));
    }

    [Fact]
    public void PlainWrite_FilterBoxKeepsOnlyItsPoints_InCounterFiles()
    {
        string scan = Scan("scan a\n0 0 0\n5 5 5\n1 1 1\n-1 0 0\n");
        // Without voxelizing, the points go to counter-named files, and the first file takes 0 for
        // $Counter$. The box from 0 to 2 keeps (0,0,0), which lies on its minimum corner, and
        // (1,1,1). It drops (5,5,5) and (-1,0,0).
        Run(scan, "part$Counter$.pts", false, ",\"FilterBox\":{\"Min\":[0,0,0],\"Max\":[2,2,2]}");

        Assert.Equal(new[] { "part0.pts" }, Directory.GetFiles(Out(""), "*.pts").Select(Path.GetFileName));
        Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(1, 1, 1) }, ReadPointFile(Out("part0.pts")));
    }

    [Fact]
    public void PointsOutsideTheVoxelBox_AreDroppedAndCounted_ContractAtTenPercent()
    {
        // A contract message reaches the log as "UTC : " followed by a long run of hex digits.
        var encryptedContract = new Regex("UTC : [0-9A-F]{40,}");
        // Points 0 to 18 lie inside the box and 50 lies outside. One dropped point in 20 is 5%,
        // and no contract is logged.
        string few = "scan a\n" + string.Concat(Enumerable.Range(0, 19).Select(i => i + " 0 0\n")) + "50 0 0\n";
        Run(Scan(few), "cloud.c3VoxDef", true, ",\"VoxelBox\":{\"Min\":[0,0,0],\"Max\":[20,1,1]}");
        Assert.Equal(19, ReadAllPoints().Count);
        Assert.DoesNotMatch(encryptedContract, File.ReadAllText(Out("log.txt")));

        Directory.Delete(Out(""), true);
        // One dropped point in 4 is 25%, which is enough to log the contract.
        Run(Scan("scan a\n0 0 0\n1 0 0\n2 0 0\n50 0 0\n"), "cloud.c3VoxDef", true, ",\"VoxelBox\":{\"Min\":[0,0,0],\"Max\":[2,1,1]}");
        Assert.Equal(3, ReadAllPoints().Count);
        Assert.Matches(encryptedContract, File.ReadAllText(Out("log.txt")));
    }

    private List<Point3D> ReadAllPoints()
    {
        return ReadIndex(Out("cloud.c3VoxDef")).Keys.SelectMany(f => ReadPointFile(Out(f))).ToList();
    }
}

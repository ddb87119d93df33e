/*
 * Tests NavisworksDocument and its binders against documents that the Navisworks API host opens
 * from small JSON and scan text files in a per-test temporary folder. Open loads the first file,
 * appends the rest, saves the result as project.nwf and wraps the active document. Every wrapper
 * made is kept in mDocuments and disposed, along with the folder, in Dispose. Item walks the
 * active document's model tree by display name, while VerityProperty and SelectedNames read back
 * what the wrapper wrote to the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NavisWorksServices;
using ValneZa;
using Xunit;
using System.Windows.Media.Media3D;
using Nw = Autodesk.Navisworks.Api;
using WinForms = System.Windows.Forms;

// 011 NavisWorksServices on documents the Navisworks stand-in loads from small model files.
// The stand-in has one active document for the process: every test that uses it is in this collection.
[Collection("Navisworks host")]
public class NavisWorksServicesTests : IDisposable
{
    /// <summary>
    /// Model tree for most tests. A composite wall's body holds two triangles spanning x 0..4 and z
    /// 0..3, and a slab is moved by the last three transform values to z -0.2. A group's child has
    /// no geometry, and a hidden solid reaches z 5; the set Walls lists item index 0.
    /// </summary>
    internal const string Model = @"{ ""units"": ""Meters"", ""name"": ""Site"", ""publishDate"": ""2020-05-01T10:00:00"",
        ""sets"": [ { ""name"": ""Walls"", ""items"": [ [0] ] } ], ""children"": [
        { ""name"": ""Wall 1"", ""class"": ""Composite Object"", ""composite"": true, ""children"": [
            { ""name"": ""Body"", ""class"": ""Solid"", ""color"": [0.8, 0.2, 0.2],
              ""triangles"": [ [0,0,0, 4,0,0, 4,0,3], [0,0,0, 4,0,3, 0,0,3] ] } ] },
        { ""name"": ""Slab"", ""class"": ""Solid"", ""transform"": [1,0,0, 0,1,0, 0,0,1, 0,0,-0.2],
          ""triangles"": [ [0,0,0, 4,0,0, 4,4,0] ] },
        { ""name"": ""Group"", ""class"": ""Group"", ""composite"": true, ""children"": [ { ""name"": ""Empty"" } ] },
        { ""name"": ""Hidden"", ""class"": ""Solid"", ""hidden"": true, ""triangles"": [ [0,0,0, 1,0,0, 0,1,5] ] } ] }";

    // Two scans in millimetres (the document is in metres): scan a at 0..1 m, scan b at 10..11 m.
    private const string Scans = "units Millimeters\nscan a\norigin 1000 2000 0\n0 0 0 255 0 0\n1000 0 0\nscan b\norigin 10000 0 0\n10000 0 0\n11000 1000 0\n";

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own folder, which Dispose
    /// deletes recursively.
    /// </summary>
    private readonly string mDir = Path.Combine(Path.GetTempPath(), "nws-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every wrapper made by Open or by a test is kept here so that Dispose releases it even when
    /// an assertion fails first.
    /// </summary>
    private readonly List<NavisworksDocument> mDocuments = new List<NavisworksDocument>();

    /// <summary>
    /// Each test starts with the site model written to its folder.
    /// </summary>
    public NavisWorksServicesTests()
    {
        Directory.CreateDirectory(mDir);
        File.WriteAllText(PathOf("site.json"), Model);
    }

    /// <summary>
    /// Wrappers are disposed before the folder is deleted.
    /// </summary>
    public void Dispose()
    {
        foreach (NavisworksDocument document in mDocuments)
            document.Dispose();
        Directory.Delete(mDir, true);
    }

    private string PathOf(string iName)
    {
        return Path.Combine(mDir, iName);
    }

    /// <summary>Opens the model files into the host, saves the document as project.nwf and wraps it.</summary>
    private NavisworksDocument Open(params string[] iModelFiles)
    {
        // OpenFile replaces the active document and later files are appended as extra models, so
        // Item(1, ...) refers to the second file given.
        Nw.Application.Automation.OpenFile(PathOf(iModelFiles[0]));
        foreach (string model in iModelFiles.Skip(1))
            Nw.Application.Automation.AppendFile(PathOf(model));
        // Saving first makes the document a defined project; the project test opens an unsaved one
        // without this helper.
        Assert.True(Nw.Application.ActiveDocument.TrySaveFile(PathOf("project.nwf")));
        var document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance);
        mDocuments.Add(document);
        return document;
    }

    internal static Nw.ModelItem Item(int iModel, params string[] iNames)
    {
        // Models are indexed in load order, and each name must match exactly one child, otherwise
        // Single throws.
        Nw.ModelItem item = Nw.Application.ActiveDocument.Models.ElementAt(iModel).RootItem;
        foreach (string name in iNames)
            item = item.Children.Single(c => c.DisplayName == name);
        return item;
    }

    private static string VerityProperty(Nw.ModelItem iItem, string iName)
    {
        // The property is looked up in the user-defined Verity category; null when it is absent,
        // which is how removal is checked.
        Nw.DataProperty property = iItem.GetUserFilteredPropertyCategories().FindPropertyByDisplayName("Verity", iName);
        return property == null ? null : property.Value.ToDisplayString();
    }

    private static string[] SelectedNames()
    {
        // Sorted ordinally so that the asserts do not depend on selection order; for example,
        // "Wall 1" comes before "b" because uppercase sorts before lowercase.
        return Nw.Application.ActiveDocument.CurrentSelection.SelectedItems.Select(i => i.DisplayName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void ModelElementsCarryTheItemsMeshBoxNameAndAGuidWrittenToTheItem()
    {
        NavisworksDocument document = Open("site.json");

        // Object nodes only: the composite wall (with its body's triangles) and the slab; the hidden
        // item is skipped, the group without triangles is marked as no model element.
        IHostModelElement[] elements = document.GetAllModelElements().Cast<IHostModelElement>().ToArray();
        // Elements come in tree order, the wall then the slab; the group and the hidden solid are
        // not among them.
        Assert.Equal(new[] { "Wall 1 || Composite Object", "Slab || Solid" }, elements.Select(e => e.GetDisplayName()));
        Assert.NotNull(VerityProperty(Item(0, "Group"), "GUID"));

        TriangleCollection.IndexMesh.IMeshGeometry3D wallMesh = elements[0].LoadMesh();
        // Two triangles with three indices each give 6 indices, and the corner (4,0,3) appears in
        // both.
        Assert.Equal(6, wallMesh.TriangleIndices.Count);
        Assert.Contains(new System.Windows.Media.Media3D.Point3D(4, 0, 3), wallMesh.Positions);
        // The slab's translation is applied to its points, so every z is -0.2 to nine places.
        Assert.All(elements[1].LoadMesh().Positions, p => Assert.Equal(-0.2, p.Z, 9));
        // The boxes come from the transformed positions: the wall reaches (4,0,3) and the slab
        // starts at z -0.2.
        Assert.Equal(new System.Windows.Media.Media3D.Point3D(4, 0, 3), elements[0].BoundingBox.Max);
        Assert.Equal(new System.Windows.Media.Media3D.Point3D(0, 0, -0.2), elements[1].BoundingBox.Min);

        // The GUID is made on first read, written to the item and read back from it.
        Guid wallGuid = elements[0].ElementIdentifier;
        Assert.Equal(wallGuid.ToString(), VerityProperty(Item(0, "Wall 1"), "GUID"));
        // A second enumeration returns the same identifier, read from the item rather than made
        // again.
        Assert.Equal(wallGuid, document.GetAllModelElements()[0].ElementIdentifier);

        // SelectItems maps the GUID back to the host item and replaces the host selection.
        document.SelectItems(new HashSet<Guid> { wallGuid });
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());
    }

    [Fact]
    public void SelectionFollowsTheSearchTreeOrTheSelectedNode()
    {
        NavisworksDocument document = Open("site.json");
        // Reading the identifier here writes the wall's GUID, which the lookup in the third
        // GetSelection call relies on.
        Guid wallGuid = document.GetAllModelElements()[0].ElementIdentifier;
        Nw.ModelItem body = Item(0, "Wall 1", "Body");

        // Search tree: the highest object node above the selected body, and the host selection follows.
        Nw.Application.ActiveDocument.CurrentSelection.CopyFrom(new[] { body });
        IList<IHostElement> selection = document.GetSelection(true, null, false, null);
        Assert.Equal(new[] { "Wall 1 || Composite Object" }, selection.Cast<IHostModelElement>().Select(e => e.GetDisplayName()));
        // The host selection is rewritten to the climbed node, so it now shows the wall instead of
        // the body.
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());

        // Selected node: the body as it is.
        Nw.Application.ActiveDocument.CurrentSelection.CopyFrom(new[] { body });
        selection = document.GetSelection(false, null, false, null);
        Assert.Equal(new[] { "Body || Solid" }, selection.Cast<IHostModelElement>().Select(e => e.GetDisplayName()));
        // Six positions for two triangles: corners are not merged even where the triangles share
        // them.
        Assert.Equal(6, ((IHostModelElement)selection[0]).LoadMesh().Positions.Count);

        // Selected node with the GUIDs to look for: the tracked parent is found through the lookup.
        selection = document.GetSelection(false, null, true, new HashSet<Guid> { wallGuid });
        Assert.Equal(new[] { wallGuid }, selection.Take(1).Select(e => e.ElementIdentifier));
        // The found wall comes first, and one more element follows, two in all.
        Assert.Equal(2, selection.Count);

        // Asking for the lookup with an empty set (search tree) or with a null set (selected node)
        // gives null instead of a list.
        Assert.Null(document.GetSelection(true, null, true, new HashSet<Guid>()));
        Assert.Null(document.GetSelection(false, null, true, null));
    }

    [Fact]
    public void ColourOpacityAndPropertiesReachTheHostAndAreRemovedAgain()
    {
        NavisworksDocument document = Open("site.json");
        IHostModelElement wall = (IHostModelElement)document.GetAllModelElements()[0];
        Nw.ModelGeometry body = Item(0, "Wall 1", "Body").Geometry;
        var status = new TestKey("Status");
        var note = new TestKey("Note");

        document.PushPropertiesToHost(wall, null, new Dictionary<Property.Key.I, Property.Value.IReadOnly>
        {
            { status, Property.Value.CreateFrom("Accepted", status) },
            { note, Property.Value.CreateFrom("checked", note) },
        }, System.Drawing.Color.FromArgb(255, 0, 0));
        // Properties and colour go in one call, and no host transaction is left open afterwards.
        Assert.False(Nw.Application.ActiveDocument.IsActiveTransaction);
        // Red 255 is stored on the host's 0..1 colour scale as 1.0.
        Assert.Equal(1.0, body.PermanentColor.R);
        Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), wall.GetColor());
        Assert.Equal("Accepted", VerityProperty(Item(0, "Wall 1"), "Status"));
        Assert.Equal("checked", wall.GetPropertyValue(note).ToString());

        // Removed first, then set: a key in both ends with the new value; others stay.
        document.PushPropertiesToHost(wall, new HashSet<Property.Key.I> { status, note },
            new Dictionary<Property.Key.I, Property.Value.IReadOnly> { { status, Property.Value.CreateFrom("Rejected", status) } }, null);
        // Status was both removed and set, so it holds Rejected; Note was only removed and is
        // checked as gone below.
        Assert.Equal("Rejected", wall.GetPropertyValue(status).ToString());

        // A length goes to the host as a number in metres with its unit in the shown name, and reads back.
        var width = new TestKey("Width");
        // Worked: 250 cm divided by 100 gives 2.5 m, which reads back as the text "2.5".
        document.PushPropertiesToHost(wall, null, new Dictionary<Property.Key.I, Property.Value.IReadOnly> { { width, new LengthValue(new Length(250, Units.Centimeters())) } }, null);
        Assert.Equal("2.5", wall.GetPropertyValue(width).ToString());
        document.PushPropertiesToHost(wall, new HashSet<Property.Key.I> { width }, null, null);
        // Removing Width leaves Status as the only Verity property.
        Assert.Null(VerityProperty(Item(0, "Wall 1"), "Note"));
        document.PushPropertiesToHost(wall, new HashSet<Property.Key.I> { status }, null, null);
        // Removing the last property removes the whole Verity category, and reading the value then
        // gives an empty string rather than null.
        Assert.Equal(string.Empty, wall.GetPropertyValue(status).ToString());
        Assert.DoesNotContain(Item(0, "Wall 1").GetUserFilteredPropertyCategories(), c => c.DisplayName == "Verity");

        wall.SetOpacity(0.25);
        // Opacity 0.25 is stored by the host as transparency 1 - 0.25 = 0.75.
        Assert.Equal(0.75, body.PermanentTransparency);
        wall.RemoveElementColor();
        // Removing the override brings back the body's file colour (0.8, 0.2, 0.2), which is 204,
        // 51, 51 as bytes, and transparency 0.
        Assert.Equal(System.Drawing.Color.FromArgb(204, 51, 51), wall.GetColor());
        Assert.Equal(0.0, body.PermanentTransparency);
    }

    [Fact]
    public void TheElementLookupStreamsOutAndBackInAndFindsScansByFingerprint()
    {
        // The test importer gives the host a binder for the .cwprj file, so its scans become
        // elements.
        ValneZa.HostElementImporter.Manager.Register(TestLeicaImporter.Instance);
        // A scan project with two sections, named a and b.
        File.WriteAllText(PathOf("scans.cwprj"), "scan a\n0 0 0\n1 1 1\nscan b\n5 5 5\n");
        NavisworksDocument document = Open("site.json", "scans.cwprj");
        IList<IHostElement> elements = document.GetAllModelElements();
        Guid wallGuid = elements[0].ElementIdentifier;
        IHostScanCloud scanB = elements.OfType<IHostScanCloud>().Single(s => s.Name == "b");
        Guid scanGuid = scanB.ElementIdentifier;

        // Saving the host document writes the lookup beside it; reopening it reads the lookup back.
        Assert.True(Nw.Application.ActiveDocument.TrySaveFile(PathOf("project.nwf")));
        document.Dispose();
        Nw.Application.Automation.OpenFile(PathOf("project.nwf"));
        document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance);
        mDocuments.Add(document);
        // After the reopen both GUIDs resolve, so the wall and scan b are selected.
        document.SelectItems(new HashSet<Guid> { wallGuid, scanGuid });
        Assert.Equal(new[] { "Wall 1", "b" }, SelectedNames());
        document.Dispose();

        // The models again, without the GUIDs: a scan whose fingerprint (its file) matches is bound
        // again and gets its GUID back; a model element has no fingerprint and is not.
        document = Open("site.json", "scans.cwprj");
        document.SelectItems(new HashSet<Guid> { wallGuid, scanGuid });
        Assert.Equal(new[] { "b" }, SelectedNames());
        // The scan item under the second model carries the old GUID as a property again.
        Assert.Equal(scanGuid.ToString(), VerityProperty(Item(1, "b"), "GUID"));
        Assert.Null(VerityProperty(Item(0, "Wall 1"), "GUID"));
        document.Dispose();

        // The file's own item has no geometry: the CloudWorx binder makes no scan of it.
        var cloudWorx = ModelManager.Create().GetBinders().OfType<HostElementImporterBindingToNavisworks.I>()
            .First(b => b.GetType().DeclaringType == typeof(HostElementImporterBinderCloudworx));
        // Item(1) is the scan file's root item, for which CreateFrom gives null.
        Assert.Null(cloudWorx.CreateFrom(Item(1), null, null));

        // A model loaded twice: both copies carry the same GUID, and the first is found.
        Guid tagged = Guid.NewGuid();
        File.WriteAllText(PathOf("tagged.json"), @"{ ""name"": ""Tagged"", ""children"": [ { ""name"": ""Box"", ""triangles"": [ [0,0,0, 1,0,0, 0,1,0] ],
            ""properties"": [ { ""category"": ""Verity"", ""categoryId"": ""VerityProperties"", ""name"": ""GUID"", ""value"": """ + tagged + @""", ""user"": true } ] } ] }");
        // The same file loaded twice gives two models whose Box items carry the same tagged GUID.
        document = Open("tagged.json", "tagged.json");
        document.SelectItems(new HashSet<Guid> { tagged });
        // Only the first model's Box is selected, not both copies.
        Assert.Same(Item(0, "Box"), Nw.Application.ActiveDocument.CurrentSelection.SelectedItems.Single());
        document.Dispose();

        // Another scan file at the same place does not match.
        File.Copy(PathOf("scans.cwprj"), PathOf("other.cwprj"));
        // The same scans under another file name: the fingerprint differs, so scan b is not
        // matched.
        document = Open("site.json", "other.cwprj");
        document.SelectItems(new HashSet<Guid> { scanGuid });
        Assert.Empty(SelectedNames());
    }

    [Fact]
    public void ScanModelsGiveOneScanPerRootChildWithTheirOriginAndPointsWithinTheSectionBox()
    {
        File.WriteAllText(PathOf("scans.rcs"), Scans);
        // The scans are in millimetres and the document is in metres, so the origin 1000 2000 0
        // reads as (1, 2, 0).
        NavisworksDocument document = Open("site.json", "scans.rcs");

        // The RCS binder: origin from the item's ReCap property, points through the COM callback,
        // both in the document's units.
        IList<IHostScanCloud> scans = document.GetScanClouds(null, false);
        // One scan per scan section, in file order.
        Assert.Equal(new[] { "a", "b" }, scans.Select(s => s.Name));
        Assert.Equal(new Point3D(1, 2, 0), scans[0].GetScannerLocation());
        Assert.Equal(PathOf("scans.rcs"), scans[0].GetSourceFileName());
        // Scan a's points scaled: 1000 0 0 mm becomes (1,0,0); the colour columns on the first
        // point are not part of its position.
        Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0) }, TestSupport.Points(scans[0].GetPointSets().Single().GetPointSetLoaded()));
        // This scan gives no box query, even for a box around its points.
        Assert.Null(scans[0].TryGetPointQueryWithIn(new OrientedBoundingBox(new BoundingBox(new Point3D(-1, -1, -1), new Point3D(1, 1, 1)), Matrix3D.Identity)));

        // A section box around scan b: only b comes back.
        document.SetSectionBoxMode(true, Matrix3D.Identity, new Point3D(10.5, 0, 0), new Vector3D(2, 2, 2));
        Assert.Equal(new[] { "b" }, document.GetScanClouds(null, true).Select(s => s.Name));
        // With false the section box is ignored, and both scans come back.
        Assert.Equal(2, document.GetScanClouds(null, false).Count);
    }

    [Fact]
    public void TheRecapBinderReadsTheScanFileThroughTheRecapReader()
    {
        // Origin 500 mm and points up to 2000 mm; the "structured" line makes it a structured
        // scan.
        File.WriteAllText(PathOf("recap.rcs"), "units Millimeters\norigin 500 0 0\nstructured\n0 0 0 255 0 0\n2000 0 0 0 255 0\n2000 2000 0\n");
        Open("site.json", "recap.rcs");
        RecapBridge.DllMain.Initialize(); // the loader's call behind the licence registers the ReCap importer
        var binder = ModelManager.Create().GetBinders().OfType<HostElementImporterBindingToNavisworks.I>()
            .Single(b => b.GetType().DeclaringType == typeof(HostElementImporterBinderRecap));
        // The scan model's root child is named "0".
        Nw.ModelItem item = Item(1, "0");
        Assert.True(binder.IsModelItemValid(item));
        // A solid from the site model is not valid for this binder.
        Assert.False(binder.IsModelItemValid(Item(0, "Slab")));

        // The file's points go through the item's transform (here millimetres to metres).
        IHostScanCloud scan = binder.CreateFrom(item, null, null);
        // The 500 mm origin becomes 0.5 m through the item's transform.
        AssertNear(new Point3D(0.5, 0, 0), scan.GetScannerLocation());
        Assert.True(scan.IsStructuredScan);
        IHostPointSet pointSet = scan.GetPointSets().Single();
        AssertNear(new Point3D(2, 2, 0), pointSet.BoundingBox.Max);
        // Points in metres: (2000,0,0) mm becomes (2,0,0) and (2000,2000,0) becomes (2,2,0).
        Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(2, 2, 0) }, TestSupport.Points(pointSet.GetPointSetLoaded()));

        // A box query (a box turned 45 degrees about z) keeps the points inside.
        Matrix3D turned = Matrix3D.Identity;
        turned.Rotate(new Quaternion(new Vector3D(0, 0, 1), 45));
        turned.Translate(new Vector3D(2, 0, 0));
        var box = new OrientedBoundingBox(new BoundingBox(new Point3D(-0.5, -0.5, -0.5), new Point3D(0.5, 0.5, 0.5)), turned);
        // The box is 1 m wide, turned 45 degrees and centred at (2,0,0), which holds (2,0,0). The
        // points (0,0,0) and (2,2,0) lie 2 m from the centre, beyond the box's farthest reach of
        // about 0.71 m in the plane.
        Assert.Equal(new[] { new Point3D(2, 0, 0) }, TestSupport.Points(scan.TryGetPointQueryWithIn(box)));

        // A scan file that is gone gives a scan without points.
        File.Delete(PathOf("recap.rcs"));
        // After the file is deleted, CreateFrom still returns a scan, but GetPointSets gives null.
        Assert.Null(binder.CreateFrom(item, null, null).GetPointSets());
    }

    [Fact]
    public void TheSectionBoxAndTheCameraGoToTheHostAndComeBack()
    {
        NavisworksDocument document = Open("site.json");
        Matrix3D turned = Matrix3D.Identity;
        // Turned 30 degrees about z, then placed with centre (1,2,3) and size 4 by 2 by 6.
        turned.Rotate(new Quaternion(new Vector3D(0, 0, 1), 30));
        document.SetSectionBoxMode(true, turned, new Point3D(1, 2, 3), new Vector3D(4, 2, 6));
        Assert.True(document.DoesTheHostHaveASectionBox());
        OrientedBoundingBox box = document.GetSectionBoxFromHost();
        AssertNear(new Point3D(1, 2, 3), box.GetCenter());
        Assert.Equal(new[] { 4.0, 2.0, 6.0 }, box.GetDimensions().Select(d => Math.Round(d, 9)));
        // The box's x axis in global coordinates is the turned x direction.
        AssertNear((Point3D)turned.Transform(new Vector3D(1, 0, 0)), (Point3D)box.LocalFrameInGlobalCoords.XAxis);
        // Turning the box off takes nulls, and afterwards the host reports no box.
        document.SetSectionBoxMode(false, null, null, null);
        Assert.False(document.DoesTheHostHaveASectionBox());
        Assert.Null(document.GetSectionBoxFromHost());

        // The camera: position, look and up directions and the view's extent at the focal distance.
        int moved = 0;
        document.SetOnCameraMovedAction(() => moved++);
        // Here the focal point comes first, then the eye position, with a 3 by 3 view at focal
        // distance and up along z. The eye sits 5 from the focal point, since they are (3, 4, 0)
        // apart.
        document.SetHostCameraStateTo(SelriLia.View3DInfo.CreateViewInfoFromNavisworksData(
            new Point3D(4, 6, 1), new Point3D(1, 2, 1), false, 3, 3, new Vector3D(0, 0, 1)));
        SelriLia.View3DInfo.I camera = document.GetHostDocumentCameraInfo();
        AssertNear(new Point3D(1, 2, 1), camera.GetPosition());
        AssertNear(new Point3D(4, 6, 1), camera.GetFocalPoint());
        AssertNear(new Point3D(0, 0, 1), (Point3D)camera.GetUpDirection());
        Assert.Equal(3, camera.GetSizeOfViewAtFocalDistance(SelriLia.View3DInfo.ViewMode.Perspective).Width.Value, 9);
        Assert.Equal(3, camera.GetSizeOfViewAtFocalDistance(SelriLia.View3DInfo.ViewMode.Perspective).Height.Value, 9);
        // Setting the camera from code does not count as a move.
        Assert.Equal(0, moved);

        // Without the COM camera the earlier info's look and up directions are used.
        SelriLia.View3DInfo.I withoutCamera = View3DInfoNavisworks.Create(Nw.Application.ActiveDocument.ActiveView.CreateViewpointCopy(), null, camera);
        AssertNear(new Point3D(4, 6, 1), withoutCamera.GetFocalPoint());
        AssertNear(new Point3D(0, 0, 1), (Point3D)withoutCamera.GetUpDirection());

        // A camera move by the user afterwards is reported.
        Nw.View view = Nw.Application.ActiveDocument.ActiveView;
        // Changing the viewpoint through the host view fires the action once.
        view.CopyViewpointFrom(view.CreateViewpointCopy(), Nw.ViewChange.FitToWindow);
        Assert.Equal(1, moved);
    }

    [Fact]
    public void ScriptCommandsRunByNameOnTheCurrentDocument()
    {
        // Initializing twice is expected neither to throw nor to break the commands.
        ScriptCommands.Initialize();
        ScriptCommands.Initialize();
        SelriLia.Command.Manager.I commands = SelriLia.ApplicationTools.SingletonInstance.GetCommandManager();
        // Failure reasons go to this log, which is read at the end.
        commands.SetLoggerFileName(PathOf("script.log"));
        // Runs a command by name with one string argument and returns its result; TrySetArgs must
        // accept the argument.
        Func<string, string, object> run = (name, argument) =>
        {
            SelriLia.Command.I command = commands.CreateCommand(name);
            Assert.True(command.TrySetArgs(new[] { SelriLia.WeakValue.Create(argument) }));
            return command.Execute().ReturnValue;
        };
        File.WriteAllText(PathOf("other.json"), @"{ ""name"": ""Other"", ""children"": [ { ""name"": ""Box"", ""triangles"": [ [0,0,0, 1,0,0, 0,1,0] ] } ] }");
        File.WriteAllText(PathOf("a.rcs"), "0 0 0\n");
        File.WriteAllText(PathOf("b.rcs"), "1 1 1\n");
        // Each list holds one path per line: scans.txt lists two scan files, and models.txt lists
        // a model and a scan.
        File.WriteAllText(PathOf("scans.txt"), PathOf("a.rcs") + "\n" + PathOf("b.rcs") + "\n");
        File.WriteAllText(PathOf("models.txt"), PathOf("other.json") + "\n" + PathOf("b.rcs") + "\n");
        File.WriteAllText(PathOf("empty.txt"), string.Empty);
        Open("site.json");

        Assert.Equal(true, run("AppendModelToNavisworks", PathOf("other.json")));
        Assert.Equal(true, run("AppendRCScansToNavisworks", PathOf("scans.txt")));
        // Models in load order: the site, the appended model, then the two listed scans named by
        // their file names.
        Assert.Equal(new[] { "Site", "Other", "a.rcs", "b.rcs" }, Nw.Application.ActiveDocument.Models.Select(m => m.RootItem.DisplayName));
        Assert.Equal(true, run("SelectAListOfModelsInNavisworks", PathOf("models.txt")));
        // Both listed models are selected, whether model or scan.
        Assert.Equal(new[] { "Other", "b.rcs" }, SelectedNames());
        Assert.Equal(true, run("SelectModelInNavisworks", PathOf("a.rcs")));
        Assert.Equal(new[] { "a.rcs" }, SelectedNames());
        Assert.Equal(true, run("SaveNavisworksProjectAs", PathOf("saved.nwf")));
        // After SaveNavisworksProjectAs, the saved file is the active document's file.
        Assert.Equal(PathOf("saved.nwf"), Nw.Application.ActiveDocument.FileName);

        // Each failure returns false and says why in the script log.
        Assert.Equal(false, run("AppendModelToNavisworks", PathOf("missing.json")));
        Assert.Equal(false, run("AppendRCScansToNavisworks", PathOf("empty.txt")));
        Assert.Equal(false, run("AppendRCScansToNavisworks", PathOf("missing.txt")));
        // site2.json does not exist yet; once copied it exists but was never loaded, which gives
        // the second message.
        Assert.Equal(false, run("SelectModelInNavisworks", PathOf("site2.json")));
        File.Copy(PathOf("site.json"), PathOf("site2.json"));
        Assert.Equal(false, run("SelectModelInNavisworks", PathOf("site2.json")));
        Assert.Equal(false, run("SelectAListOfModelsInNavisworks", PathOf("empty.txt")));
        // None of the failing calls loaded anything, so there are still four models.
        Assert.Equal(4, Nw.Application.ActiveDocument.Models.Count);
        // The log is expected to hold one line per failing call, in call order, with the texts
        // compared exactly as written.
        using (var log = new StreamReader(new FileStream(PathOf("script.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            Assert.Equal(new[] { PathOf("missing.json") + " does not exist on disk", "The selected-model list is empty.", "The list doesn't exist.",
                PathOf("site2.json") + " doesn't exist.", PathOf("site2.json") + " is not loaded in Navsiworks.", "The list is empty." },
                log.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void TheProjectIsDefinedSavedOpenedAndQueried()
    {
        // Not saved as a project yet: not defined, no transaction, and defining it asks for a file.
        Nw.Application.Automation.OpenFile(PathOf("site.json"));
        var document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance);
        mDocuments.Add(document);
        Assert.False(document.IsDefined());
        // BeginTransaction gives null until the document is defined.
        Assert.Null(document.BeginTransaction("edit"));
        Assert.Null(document.GetConstituentModelTimeStamps());
        bool defined = true;
        // TryDefineHostDocument shows one dialog, and answering Cancel leaves the document
        // undefined and returns false.
        Assert.Equal(1, Answering(WinForms.DialogResult.Cancel, () => defined = document.TryDefineHostDocument()));
        Assert.False(defined);

        File.WriteAllText(PathOf("scans.rcs"), Scans);
        File.WriteAllText(PathOf("other.json"), @"{ ""units"": ""Millimeters"", ""children"": [ { ""triangles"": [ [0,0,0, 1000,0,0, 0,1000,0] ] } ] }");
        // The site, a millimetre model and a scan file, saved as project.nwf by Open.
        document = Open("site.json", "other.json", "scans.rcs");
        Assert.True(document.IsDefined());
        Assert.True(document.TryDefineHostDocument());
        Assert.Equal(PathOf("project.nwf"), document.GetFileName());
        Assert.Equal(Nw.Application.ActiveDocument.DocumentInfo.Value.SourceGuid.ToString(), document.GetFileUUID());
        Assert.Equal("Meters", document.GetUnits().Value.Name);
        // The document's timestamp is the project file's last write time.
        Assert.Equal(File.GetLastWriteTime(PathOf("project.nwf")), document.GetLastWriteTimeStamp().GetTimeStamp().GetDateTime());
        // The models' times (publish date, else the file's time); scans are left out.
        Assert.Equal(new[] { PathOf("site.json") + " " + new DateTime(2020, 5, 1, 10, 0, 0), PathOf("other.json") + " " + File.GetLastWriteTime(PathOf("other.json")) },
            document.GetConstituentModelTimeStamps().Select(t => t.GetFileName() + " " + t.GetTimeStamp().GetDateTime()));
        // With true the hidden solid is left out and the top is the wall at z 3. With false the
        // box reaches z 5, and x reaches 11 from scan b's 11000 mm point.
        Assert.Equal(3, document.GetBoundingBoxForEntireDocument(true).Max.Z);
        Assert.Equal(5, document.GetBoundingBoxForEntireDocument(false).Max.Z);
        Assert.Equal(11, document.GetBoundingBoxForEntireDocument(false).Max.X, 9);

        document.SelectSelectionSet("Walls");
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());
        // An unknown set name leaves the selection as it was.
        document.SelectSelectionSet("Doors");
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());

        // One transaction at a time.
        ValneZa.MELROZOTransaction.I transaction = document.BeginTransaction("edit");
        Assert.NotNull(transaction);
        // While one transaction is open a second gives null; after Dispose a new one can begin.
        Assert.Null(document.BeginTransaction("another"));
        transaction.Dispose();
        document.BeginTransaction("again").Dispose();

        string uuid = document.GetFileUUID();
        File.Delete(PathOf("project.nwf"));
        // Save writes project.nwf again after it was deleted.
        document.Save();
        Assert.True(File.Exists(PathOf("project.nwf")));

        // Opening the project that is open does nothing; another asks first and opens on yes only.
        Assert.Equal(0, Answering(WinForms.DialogResult.Yes, () => document.OpenHostDocument(PathOf("project.nwf"))));
        File.Copy(PathOf("project.nwf"), PathOf("copy.nwf"));
        // Answering No keeps the current project, while Yes opens the copy, which has the same
        // UUID and the three models.
        Assert.Equal(1, Answering(WinForms.DialogResult.No, () => document.OpenHostDocument(PathOf("copy.nwf"))));
        Assert.Equal(PathOf("project.nwf"), document.GetFileName());
        Assert.Equal(1, Answering(WinForms.DialogResult.Yes, () => document.OpenHostDocument(PathOf("copy.nwf"))));
        Assert.Equal(PathOf("copy.nwf"), document.GetFileName());
        Assert.Equal(uuid, document.GetFileUUID());
        Assert.Equal(3, Nw.Application.ActiveDocument.Models.Count);
    }

    [Fact]
    public void TheProgressBarIsTheHostsOrASimpleOneWithoutDialogs()
    {
        NavisworksDocument document = Open("site.json");
        // The host's current progress is not public, so it is read by reflection to see whether
        // the bar used the host.
        var currentProgress = typeof(Nw.Application).GetProperty("CurrentProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        try
        {
            foreach (bool dialogs in new[] { true, false })
            {
                // The loop runs once with dialogs on, where the host's progress is used, and once
                // with them off, where the bar leaves no host progress.
                SelriLia.ApplicationTools.SingletonInstance.SetShowDialogsandHTMLReports(dialogs);
                using (IProgressBar bar = document.CreateProgressBar(4, "Loading", "scans"))
                {
                    bar.Start();
                    bar.Update();
                    bar.Update();
                    Assert.False(bar.IsCanceled());
                    object progress = currentProgress.GetValue(null);
                    Assert.Equal(dialogs, progress != null);
                    if (dialogs)
                        Assert.Equal(0.5, (double)progress.GetType().GetProperty("Fraction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(progress));
                    bar.Stop();
                    // Stop clears the host's progress in both modes.
                    Assert.Null(currentProgress.GetValue(null));
                }

                // Without steps a step cancels the bar.
                using (IProgressBar bar = document.CreateProgressBar(0, "Loading", "nothing"))
                {
                    bar.Start();
                    bar.Update();
                    // With 0 steps, the first Update marks the bar as cancelled.
                    Assert.True(bar.IsCanceled());
                }
            }
        }
        finally
        {
            // Dialogs are switched back on for later tests, even after a failed assert.
            SelriLia.ApplicationTools.SingletonInstance.SetShowDialogsandHTMLReports(true);
        }
    }

    /// <summary>Runs the call and answers each dialog it shows; gives the number of dialogs shown.</summary>
    private static int Answering(WinForms.DialogResult iAnswer, Action iCall)
    {
        // A set, so a form seen more than once by the callback counts once.
        var shown = new HashSet<WinForms.Form>();
        TestSupport.AnswerWindows(iCall, dialog =>
        {
            shown.Add(dialog);
            // Setting DialogResult on a modal form closes it with that answer.
            dialog.DialogResult = iAnswer;
        });
        return shown.Count;
    }

    private static void AssertNear(Point3D iExpected, Point3D iActual)
    {
        // Points within 1e-9 of each other count as equal, and the failure message shows both.
        Assert.True((iExpected - iActual).Length < 1e-9, iActual + " is not " + iExpected);
    }

    /// <summary>
    /// Each instance gets a fresh GUID, so two keys with the same name are still different keys.
    /// </summary>
    private class TestKey : Property.Key.I
    {
        public TestKey(string iName)
        {
            Id = new Identifier(Guid.NewGuid(), iName);
        }

        public string DisplayName => Id.Name;
        public Identifier Id { get; }
    }

    /// <summary>
    /// A read-only value that only reports a Length; every other accessor gives null.
    /// </summary>
    private class LengthValue : Property.Value.IReadOnly
    {
        private readonly Length mLength;
        public LengthValue(Length iLength) { mLength = iLength; }
        public bool IsA<T>() => typeof(T) == typeof(Length);
        public Length? AsALength() => mLength;
        public Area? AsAnArea() => null;
        public double? AsADouble() => null;
        public int? AsAnInteger() => null;
        public bool? AsABoolean() => null;
        public SelriLia.Angle? AsAnAngle() => null;
    }

    /// <summary>A CloudWorx importer as a bridge registers one (its points are not read here).</summary>
    private class TestLeicaImporter : ValneZa.HostElementImporter.Base
    {
        /// <summary>
        /// The single instance registered with the importer manager.
        /// </summary>
        public static readonly TestLeicaImporter Instance = new TestLeicaImporter();

        protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateBinder(ValneZa.HostElementImporter.Factory.IRO iFactory)
        {
            // The factory builds the scan binder around a Creator.
            return iFactory.CreateLeicaScan(new Creator());
        }

        private class Creator : ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.Base
        {
            protected override ValneZa.HostElementImporter.Binding.DataSource.PointSetGetter.I vCreatePointSetGetter(string iIDString, System.Windows.Media.Media3D.Matrix3D iPointTransform, Units iUnits)
            {
                // Returns null for every scan, so no point set is made.
                return null;
            }
        }
    }
}

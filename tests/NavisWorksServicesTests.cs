using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NavisWorksServices;
using ValneZa;
using Xunit;
using Nw = Autodesk.Navisworks.Api;

// 011 NavisWorksServices (J12-J14) on documents the Navisworks stand-in loads from small model files.
// The stand-in has one active document for the process: every test that uses it is in this collection.
[Collection("Navisworks host")]
public class NavisWorksServicesTests : IDisposable
{
    internal const string Model = @"{ ""units"": ""Meters"", ""name"": ""Site"", ""children"": [
        { ""name"": ""Wall 1"", ""class"": ""Composite Object"", ""composite"": true, ""children"": [
            { ""name"": ""Body"", ""class"": ""Solid"", ""color"": [0.8, 0.2, 0.2],
              ""triangles"": [ [0,0,0, 4,0,0, 4,0,3], [0,0,0, 4,0,3, 0,0,3] ] } ] },
        { ""name"": ""Slab"", ""class"": ""Solid"", ""transform"": [1,0,0, 0,1,0, 0,0,1, 0,0,-0.2],
          ""triangles"": [ [0,0,0, 4,0,0, 4,4,0] ] },
        { ""name"": ""Group"", ""class"": ""Group"", ""composite"": true, ""children"": [ { ""name"": ""Empty"" } ] },
        { ""name"": ""Hidden"", ""class"": ""Solid"", ""hidden"": true, ""triangles"": [ [0,0,0, 1,0,0, 0,1,0] ] } ] }";

    private readonly string mDir = Path.Combine(Path.GetTempPath(), "nws-" + Guid.NewGuid().ToString("N"));
    private readonly List<NavisworksDocument> mDocuments = new List<NavisworksDocument>();

    public NavisWorksServicesTests()
    {
        Directory.CreateDirectory(mDir);
        File.WriteAllText(PathOf("site.json"), Model);
    }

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
        Nw.Application.Automation.OpenFile(PathOf(iModelFiles[0]));
        foreach (string model in iModelFiles.Skip(1))
            Nw.Application.Automation.AppendFile(PathOf(model));
        Assert.True(Nw.Application.ActiveDocument.TrySaveFile(PathOf("project.nwf")));
        var document = new NavisworksDocument(Nw.Application.ActiveDocument, VerityCore.VerityProduct.SingletonInstance);
        mDocuments.Add(document);
        return document;
    }

    internal static Nw.ModelItem Item(int iModel, params string[] iNames)
    {
        Nw.ModelItem item = Nw.Application.ActiveDocument.Models.ElementAt(iModel).RootItem;
        foreach (string name in iNames)
            item = item.Children.Single(c => c.DisplayName == name);
        return item;
    }

    private static string VerityProperty(Nw.ModelItem iItem, string iName)
    {
        Nw.DataProperty property = iItem.GetUserFilteredPropertyCategories().FindPropertyByDisplayName("Verity", iName);
        return property == null ? null : property.Value.ToDisplayString();
    }

    private static string[] SelectedNames()
    {
        return Nw.Application.ActiveDocument.CurrentSelection.SelectedItems.Select(i => i.DisplayName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void ModelElementsCarryTheItemsMeshBoxNameAndAGuidWrittenToTheItem()
    {
        NavisworksDocument document = Open("site.json");

        // Object nodes only: the composite wall (with its body's triangles) and the slab; the hidden
        // item is skipped, the group without triangles is marked as no model element.
        IHostModelElement[] elements = document.GetAllModelElements().Cast<IHostModelElement>().ToArray();
        Assert.Equal(new[] { "Wall 1 || Composite Object", "Slab || Solid" }, elements.Select(e => e.GetDisplayName()));
        Assert.NotNull(VerityProperty(Item(0, "Group"), "GUID"));

        TriangleCollection.IndexMesh.IMeshGeometry3D wallMesh = elements[0].LoadMesh();
        Assert.Equal(6, wallMesh.TriangleIndices.Count);
        Assert.Contains(new System.Windows.Media.Media3D.Point3D(4, 0, 3), wallMesh.Positions);
        Assert.All(elements[1].LoadMesh().Positions, p => Assert.Equal(-0.2, p.Z, 9));
        Assert.Equal(new System.Windows.Media.Media3D.Point3D(4, 0, 3), elements[0].BoundingBox.Max);
        Assert.Equal(new System.Windows.Media.Media3D.Point3D(0, 0, -0.2), elements[1].BoundingBox.Min);

        // The GUID is made on first read, written to the item and read back from it.
        Guid wallGuid = elements[0].ElementIdentifier;
        Assert.Equal(wallGuid.ToString(), VerityProperty(Item(0, "Wall 1"), "GUID"));
        Assert.Equal(wallGuid, document.GetAllModelElements()[0].ElementIdentifier);

        document.SelectItems(new HashSet<Guid> { wallGuid });
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());
    }

    [Fact]
    public void SelectionFollowsTheSearchTreeOrTheSelectedNode()
    {
        NavisworksDocument document = Open("site.json");
        Guid wallGuid = document.GetAllModelElements()[0].ElementIdentifier;
        Nw.ModelItem body = Item(0, "Wall 1", "Body");

        // Search tree: the highest object node above the selected body, and the host selection follows.
        Nw.Application.ActiveDocument.CurrentSelection.CopyFrom(new[] { body });
        IList<IHostElement> selection = document.GetSelection(true, null, false, null);
        Assert.Equal(new[] { "Wall 1 || Composite Object" }, selection.Cast<IHostModelElement>().Select(e => e.GetDisplayName()));
        Assert.Equal(new[] { "Wall 1" }, SelectedNames());

        // Selected node: the body as it is.
        Nw.Application.ActiveDocument.CurrentSelection.CopyFrom(new[] { body });
        selection = document.GetSelection(false, null, false, null);
        Assert.Equal(new[] { "Body || Solid" }, selection.Cast<IHostModelElement>().Select(e => e.GetDisplayName()));
        Assert.Equal(6, ((IHostModelElement)selection[0]).LoadMesh().Positions.Count);

        // Selected node with the GUIDs to look for: the tracked parent is found through the lookup.
        selection = document.GetSelection(false, null, true, new HashSet<Guid> { wallGuid });
        Assert.Equal(new[] { wallGuid }, selection.Take(1).Select(e => e.ElementIdentifier));
        Assert.Equal(2, selection.Count);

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
        Assert.False(Nw.Application.ActiveDocument.IsActiveTransaction);
        Assert.Equal(1.0, body.PermanentColor.R);
        Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), wall.GetColor());
        Assert.Equal("Accepted", VerityProperty(Item(0, "Wall 1"), "Status"));
        Assert.Equal("checked", wall.GetPropertyValue(note).ToString());

        // Removed first, then set: a key in both ends with the new value; others stay.
        document.PushPropertiesToHost(wall, new HashSet<Property.Key.I> { status, note },
            new Dictionary<Property.Key.I, Property.Value.IReadOnly> { { status, Property.Value.CreateFrom("Rejected", status) } }, null);
        Assert.Equal("Rejected", wall.GetPropertyValue(status).ToString());
        Assert.Null(VerityProperty(Item(0, "Wall 1"), "Note"));
        document.PushPropertiesToHost(wall, new HashSet<Property.Key.I> { status }, null, null);
        Assert.Equal(string.Empty, wall.GetPropertyValue(status).ToString());
        Assert.DoesNotContain(Item(0, "Wall 1").GetUserFilteredPropertyCategories(), c => c.DisplayName == "Verity");

        wall.SetOpacity(0.25);
        Assert.Equal(0.75, body.PermanentTransparency);
        wall.RemoveElementColor();
        Assert.Equal(System.Drawing.Color.FromArgb(204, 51, 51), wall.GetColor());
        Assert.Equal(0.0, body.PermanentTransparency);
    }

    [Fact]
    public void TheElementLookupStreamsOutAndBackInAndFindsScansByFingerprint()
    {
        ValneZa.HostElementImporter.Manager.Register(TestLeicaImporter.Instance);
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
        document.SelectItems(new HashSet<Guid> { wallGuid, scanGuid });
        Assert.Equal(new[] { "Wall 1", "b" }, SelectedNames());
        document.Dispose();

        // The models again, without the GUIDs: a scan whose fingerprint (its file) matches is bound
        // again and gets its GUID back; a model element has no fingerprint and is not.
        document = Open("site.json", "scans.cwprj");
        document.SelectItems(new HashSet<Guid> { wallGuid, scanGuid });
        Assert.Equal(new[] { "b" }, SelectedNames());
        Assert.Equal(scanGuid.ToString(), VerityProperty(Item(1, "b"), "GUID"));
        Assert.Null(VerityProperty(Item(0, "Wall 1"), "GUID"));
        document.Dispose();

        // Another scan file at the same place does not match.
        File.Copy(PathOf("scans.cwprj"), PathOf("other.cwprj"));
        document = Open("site.json", "other.cwprj");
        document.SelectItems(new HashSet<Guid> { scanGuid });
        Assert.Empty(SelectedNames());
    }

    private class TestKey : Property.Key.I
    {
        public TestKey(string iName)
        {
            Id = new Identifier(Guid.NewGuid(), iName);
        }

        public string DisplayName => Id.Name;
        public Identifier Id { get; }
    }

    /// <summary>A CloudWorx importer as a bridge registers one (its points are not read here).</summary>
    private class TestLeicaImporter : ValneZa.HostElementImporter.Base
    {
        public static readonly TestLeicaImporter Instance = new TestLeicaImporter();

        protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateBinder(ValneZa.HostElementImporter.Factory.IRO iFactory)
        {
            return iFactory.CreateLeicaScan(new Creator());
        }

        private class Creator : ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.Base
        {
            protected override ValneZa.HostElementImporter.Binding.DataSource.PointSetGetter.I vCreatePointSetGetter(string iIDString, System.Windows.Media.Media3D.Matrix3D iPointTransform, Units iUnits)
            {
                return null;
            }
        }
    }
}

// Stand-in for the Navisworks host's file readers and writers: the plain model format (JSON), scans in
// the shared plain point format (.rcs/.rcp/.cwprj) and saved documents (.nwf/.nwd, JSON naming the
// model files plus what the session added). All three are described in stubs/README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Autodesk.Navisworks.Api.ComApi;
using RecapStandIn;

namespace Autodesk.Navisworks.Api
{
    internal static class ModelFile
    {
        const string XRefCategory = "LcOaXRefAttribute", XRefPath = "LcOaXRefAttributePath";

        static readonly Dictionary<Units, double> sMeters = new Dictionary<Units, double>
        {
            { Units.Meters, 1 }, { Units.Centimeters, 0.01 }, { Units.Millimeters, 0.001 }, { Units.Feet, 0.3048 },
            { Units.Inches, 0.0254 }, { Units.Yards, 0.9144 }, { Units.Kilometers, 1000 }, { Units.Miles, 1609.344 },
            { Units.Micrometers, 1e-6 }, { Units.Mils, 2.54e-5 }, { Units.Microinches, 2.54e-8 }
        };

        static JavaScriptSerializer Json => new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>Adds the models of a model file, or of a saved document, to the document.</summary>
        internal static void Load(Document document, string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".nwf" || extension == ".nwd")
                LoadDocument(document, path);
            else
                AddModel(document, path, true);
        }

        static void AddModel(Document document, string path, bool withSets)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            var sets = new List<KeyValuePair<string, IList<int[]>>>();
            Model model = extension == ".rcs" || extension == ".rcp" || extension == ".cwprj" ? ReadScans(path) : ReadModel(path, sets);
            AddProperty(model.RootItem, XRefCategory, null, XRefPath, null, path, false);
            if (document.mModels.Count == 0)
                document.Units = model.Units;
            else if (model.Units != document.Units)
                model.RootItem.mLocal = Transform3D.Multiply(Transform3D.Scale(sMeters[model.Units] / sMeters[document.Units]), model.RootItem.mLocal);
            document.mModels.Add(model);
            if (withSets)
                foreach (var set in sets)
                    document.mSelectionSets.Add(new SelectionSet(set.Key, set.Value.Select(p => Resolve(model.RootItem, p, 0)).Where(i => i != null)));
        }

        static ModelItem Resolve(ModelItem item, int[] path, int start)
        {
            for (int i = start; i < path.Length && item != null; i++)
                item = path[i] >= 0 && path[i] < item.mChildren.Count ? item.mChildren[path[i]] : null;
            return item;
        }

        // ---- plain model format ----

        static Model ReadModel(string path, List<KeyValuePair<string, IList<int[]>>> sets)
        {
            var json = (IDictionary<string, object>)Json.DeserializeObject(File.ReadAllText(path));
            var units = json.ContainsKey("units") ? (Units)Enum.Parse(typeof(Units), (string)json["units"], true) : Units.Meters;
            var model = new Model(path, units, ReadItem(json, Path.GetFileName(path), "File"));
            if (json.ContainsKey("publishDate"))
                model.PublishProperties = new PublishProperties(DateTime.Parse((string)json["publishDate"], CultureInfo.InvariantCulture));
            foreach (IDictionary<string, object> set in List(json, "sets"))
                sets.Add(new KeyValuePair<string, IList<int[]>>((string)set["name"], List(set, "items").Select(Ints).ToList()));
            return model;
        }

        static ModelItem ReadItem(IDictionary<string, object> json, string defaultName, string defaultClass)
        {
            var item = new ModelItem(Get(json, "name") as string ?? defaultName, Get(json, "class") as string ?? defaultClass)
            {
                mHidden = Get(json, "hidden") is true,
                mComposite = Get(json, "composite") is true,
                mInsert = Get(json, "insert") is true,
                InstanceGuid = json.ContainsKey("instanceGuid") ? new Guid((string)json["instanceGuid"]) : Guid.Empty
            };
            if (json.ContainsKey("color"))
            {
                double[] c = Numbers(json["color"]);
                item.mColor = new Color(c[0], c[1], c[2]);
            }
            if (json.ContainsKey("transform"))
            {
                double[] m = Numbers(json["transform"]);
                item.mLocal = new Transform3D(new Matrix3(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8]), new Vector3D(m[9], m[10], m[11]));
            }
            item.mTriangles.AddRange(List(json, "triangles").Select(Numbers));
            foreach (IDictionary<string, object> p in List(json, "properties"))
                AddProperty(item, (string)p["category"], Get(p, "categoryId") as string, (string)p["name"], Get(p, "id") as string, FromJson(Get(p, "value")), Get(p, "user") is true);
            foreach (IDictionary<string, object> child in List(json, "children"))
            {
                ModelItem childItem = ReadItem(child, string.Empty, string.Empty);
                childItem.mParent = item;
                item.mChildren.Add(childItem);
            }
            return item;
        }

        static void AddProperty(ModelItem item, string category, string categoryId, string name, string id, object value, bool user)
        {
            categoryId = categoryId ?? category;
            ComAttribute attribute = item.mAttributes.FirstOrDefault(a => a.Name == categoryId && a.ClassUserName == category && a.UserDefined == user);
            if (attribute == null)
                item.mAttributes.Add(attribute = new ComAttribute(categoryId, category, user, new ComProperty[0]));
            attribute.Items.Add(new ComProperty { name = id ?? name, UserName = name, value = value });
        }

        // ---- scans: the shared plain point format ----

        /// <summary>One child item per scan id (RecapStandIn reads the file); a line that does not follow
        /// the format makes the file a corrupt scan.</summary>
        static Model ReadScans(string path)
        {
            var root = new ModelItem(Path.GetFileName(path), "File");
            PlainPointScan all = PlainPointScan.Open(path, null);
            if (all == null)
                Points(path, new PointReader(path, null));   // no scan: an empty file, else corrupt
            foreach (string id in all == null ? new List<string>() : all.ScanIds)
            {
                PlainPointScan one = PlainPointScan.Open(path, id);
                var scan = new ModelItem(id, "Scan") { mParent = root };
                root.mChildren.Add(scan);
                scan.mPoints.AddRange(Points(path, one.OpenPoints()));
                AddProperty(scan, "AutodeskRealityCaptureProps", null, "AutodeskRealityCaptureOrigin", null, new Point3D(one.Origin[0], one.Origin[1], one.Origin[2]), false);
                AddProperty(scan, XRefCategory, null, XRefPath, null, path, false);
            }
            return new Model(path, all == null ? Units.Meters : (Units)Enum.Parse(typeof(Units), all.UnitName, true), root);
        }

        /// <summary>x y z, r g b, nx ny nz of each point the reader gives.</summary>
        static List<double[]> Points(string path, PointReader reader)
        {
            var points = new List<double[]>();
            using (reader)
                try
                {
                    for (PlainPoint p; reader.TryReadPoint(out p);)
                        points.Add(new double[] { p.X, p.Y, p.Z, p.R, p.G, p.B, p.NX, p.NY, p.NZ });
                }
                catch (FormatException e)
                {
                    throw new InvalidDataException("corrupt scan " + path + ", " + e.Message, e);
                }
            return points;
        }

        // ---- saved documents ----

        internal static void SaveDocument(Document document, string path)
        {
            var models = document.mModels;
            var attributes = new List<object>();
            foreach (ModelItem item in models.SelectMany(m => m.RootItem.SelfAndDescendants()))
            {
                var properties = item.mAttributes.Where(a => a.UserDefined).SelectMany(a => a.Items.Select(p => new Dictionary<string, object>
                {
                    { "category", a.ClassUserName }, { "categoryId", a.Name }, { "name", p.UserName }, { "id", p.name },
                    { "value", p.value is Point3D v ? new[] { v.X, v.Y, v.Z } : p.value }, { "user", true }
                })).ToList();
                if (properties.Count > 0)
                    attributes.Add(new Dictionary<string, object> { { "path", document.Models.CreateIndexPath(item) }, { "properties", properties } });
            }
            var json = new Dictionary<string, object>
            {
                { "guid", document.DocumentInfo.Value.SourceGuid.ToString() },
                { "models", models.Select(m => m.FileName).ToList() },
                { "attributes", attributes },
                { "sets", document.mSelectionSets.Select(s => new Dictionary<string, object>
                    { { "name", s.DisplayName }, { "items", s.mItems.Select(i => document.Models.CreateIndexPath(i)).ToList() } }).ToList() }
            };
            File.WriteAllText(path, Json.Serialize(json));
        }

        static void LoadDocument(Document document, string path)
        {
            var json = (IDictionary<string, object>)Json.DeserializeObject(File.ReadAllText(path));
            int first = document.mModels.Count;
            if (first == 0)
                document.DocumentInfo.Value = new DocumentInfo(new Guid((string)json["guid"]));
            foreach (string modelPath in List(json, "models"))
                AddModel(document, modelPath, false);
            Func<int[], ModelItem> resolve = p => p.Length > 0 && p[0] >= 0 && first + p[0] < document.mModels.Count ? Resolve(document.mModels[first + p[0]].RootItem, p, 1) : null;
            foreach (ModelItem item in document.mModels.Skip(first).SelectMany(m => m.RootItem.SelfAndDescendants()))
                item.mAttributes.RemoveAll(a => a.UserDefined);
            foreach (IDictionary<string, object> entry in List(json, "attributes"))
            {
                ModelItem item = resolve(Ints(entry["path"]));
                if (item != null)
                    foreach (IDictionary<string, object> p in List(entry, "properties"))
                        AddProperty(item, (string)p["category"], Get(p, "categoryId") as string, (string)p["name"], Get(p, "id") as string, FromJson(Get(p, "value")), true);
            }
            foreach (IDictionary<string, object> set in List(json, "sets"))
                document.mSelectionSets.Add(new SelectionSet((string)set["name"], List(set, "items").Select(p => resolve(Ints(p))).Where(i => i != null)));
        }

        // ---- JSON helpers ----

        static object Get(IDictionary<string, object> json, string key) => json.TryGetValue(key, out object value) ? value : null;

        static IEnumerable<object> List(IDictionary<string, object> json, string key) => (Get(json, key) as IEnumerable)?.Cast<object>() ?? new object[0];

        static double[] Numbers(object json) => ((IEnumerable)json).Cast<object>().Select(n => Convert.ToDouble(n, CultureInfo.InvariantCulture)).ToArray();

        static int[] Ints(object json) => ((IEnumerable)json).Cast<object>().Select(n => Convert.ToInt32(n, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>JSON value to property value: text, whole number (Int32), other number (double),
        /// true/false, date, or [x, y, z] (a point).</summary>
        static object FromJson(object value)
        {
            switch (value)
            {
                case decimal d: return (double)d;
                case long l: return (double)l;
                case object[] a when a.Length == 3:
                    double[] p = Numbers(a);
                    return new Point3D(p[0], p[1], p[2]);
                default: return value;
            }
        }
    }
}

// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api): models, the model-item tree and
// geometry. Items hold their geometry in local coordinates; an item's world transform is its own
// transform, then its parent's world transform, then any permanent transform override set on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Navisworks.Api.ComApi;

namespace Autodesk.Navisworks.Api
{
    public class Model
    {
        internal Model(string fileName, Units units, ModelItem root)
        {
            FileName = fileName;
            Units = units;
            RootItem = root;
            root.mModel = this;
        }

        public ModelItem RootItem { get; }
        public string FileName { get; }
        public string SourceFileName => FileName;
        public Units Units { get; }
        /// <summary>Null unless the model file gives a publish date.</summary>
        public PublishProperties PublishProperties { get; internal set; }
        /// <summary>Placement of the model in the document (its root item's transform).</summary>
        public Transform3D Transform => RootItem.Transform;
    }

    public class PublishProperties
    {
        internal PublishProperties(DateTime date) { PublishDate = date; }

        public DateTime PublishDate { get; }
    }

    public class ModelItem
    {
        internal Model mModel;
        internal ModelItem mParent;
        internal readonly List<ModelItem> mChildren = new List<ModelItem>();
        internal readonly List<ComAttribute> mAttributes = new List<ComAttribute>();
        internal readonly List<double[]> mTriangles = new List<double[]>();   // 9 coordinates each
        internal readonly List<double[]> mPoints = new List<double[]>();      // x y z, r g b (0-255), nx ny nz
        internal Transform3D mLocal = Transform3D.CreateIdentity();
        internal Transform3D mOverride;
        internal Color mColor = new Color(0.6, 0.6, 0.6);
        internal Color mOverrideColor;
        internal double? mOverrideTransparency;
        internal bool mHidden, mComposite, mInsert, mDisposed;

        internal ModelItem(string displayName, string classDisplayName)
        {
            DisplayName = displayName;
            ClassDisplayName = classDisplayName;
        }

        public string DisplayName { get; }
        public string ClassDisplayName { get; }
        public Guid InstanceGuid { get; internal set; }
        public bool IsDisposed => mDisposed;
        public bool IsHidden => mHidden;
        public bool IsComposite => mComposite;
        public bool IsInsert => mInsert;
        public bool HasGeometry => mTriangles.Count > 0 || mPoints.Count > 0;
        /// <summary>Only a model's root item has the model.</summary>
        public bool HasModel => mModel != null;
        public Model Model => mModel;
        public ModelItem Parent => mParent;
        public ModelItemEnumerableCollection Children => new ModelItemEnumerableCollection(mChildren);

        /// <summary>Parent first, up to the root.</summary>
        public ModelItemEnumerableCollection Ancestors
        {
            get
            {
                var list = new List<ModelItem>();
                for (ModelItem p = mParent; p != null; p = p.mParent)
                    list.Add(p);
                return new ModelItemEnumerableCollection(list);
            }
        }

        /// <summary>The item's own transform, relative to its parent.</summary>
        public Transform3D Transform => mLocal;
        public ModelGeometry Geometry => HasGeometry ? new ModelGeometry(this) : null;
        public PropertyCategoryCollection PropertyCategories => new PropertyCategoryCollection(mAttributes);

        public PropertyCategoryCollection GetUserFilteredPropertyCategories() => new PropertyCategoryCollection(mAttributes);

        /// <summary>Geometry of this item or, depth first, of the first item below it that has some.</summary>
        public ModelGeometry FindFirstGeometry() => SelfAndDescendants().Where(i => i.HasGeometry).Select(i => i.Geometry).FirstOrDefault();

        /// <summary>World box of all geometry in this item and below; null when there is none.</summary>
        public BoundingBox3D BoundingBox() => Bounds(SelfAndDescendants());

        internal IEnumerable<ModelItem> SelfAndDescendants()
        {
            yield return this;
            foreach (ModelItem child in mChildren)
                foreach (ModelItem item in child.SelfAndDescendants())
                    yield return item;
        }

        internal Transform3D WorldTransform()
        {
            Transform3D world = mParent == null ? mLocal : Transform3D.Multiply(mParent.WorldTransform(), mLocal);
            return mOverride == null ? world : Transform3D.Multiply(mOverride, world);
        }

        /// <summary>The item's own geometry vertices in world coordinates.</summary>
        internal IEnumerable<double[]> WorldVertices()
        {
            Transform3D world = WorldTransform();
            foreach (double[] t in mTriangles)
                for (int i = 0; i < 9; i += 3)
                    yield return world.Apply(t[i], t[i + 1], t[i + 2]);
            foreach (double[] p in mPoints)
                yield return world.Apply(p[0], p[1], p[2]);
        }

        internal static BoundingBox3D Bounds(IEnumerable<ModelItem> items)
        {
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            bool any = false;
            foreach (double[] v in items.SelectMany(i => i.WorldVertices()))
            {
                any = true;
                for (int k = 0; k < 3; k++)
                {
                    min[k] = Math.Min(min[k], v[k]);
                    max[k] = Math.Max(max[k], v[k]);
                }
            }
            return any ? new BoundingBox3D(new Point3D(min[0], min[1], min[2]), new Point3D(max[0], max[1], max[2])) : null;
        }

        /// <summary>The nearest value set on this item or an ancestor.</summary>
        internal T Inherited<T>(Func<ModelItem, T> get) where T : class
        {
            for (ModelItem i = this; i != null; i = i.mParent)
                if (get(i) != null)
                    return get(i);
            return null;
        }
    }

    public class ModelGeometry
    {
        readonly ModelItem mItem;

        internal ModelGeometry(ModelItem item) { mItem = item; }

        public PrimitiveTypes PrimitiveTypes =>
            (mItem.mTriangles.Count > 0 ? PrimitiveTypes.Triangles : PrimitiveTypes.None) |
            (mItem.mPoints.Count > 0 ? PrimitiveTypes.Points : PrimitiveTypes.None);

        /// <summary>Local to world transform of the geometry, overrides included.</summary>
        public Transform3D ActiveTransform => mItem.WorldTransform();

        /// <summary>The permanent colour override on the item or an ancestor, else the item's own colour.</summary>
        public Color PermanentColor => mItem.Inherited(i => i.mOverrideColor) ?? mItem.mColor;

        /// <summary>The permanent transparency override on the item or an ancestor (0..1), else 0.</summary>
        public double PermanentTransparency => mItem.Inherited(i => (object)i.mOverrideTransparency) is double t ? t : 0;
    }

    public class ModelItemEnumerableCollection : IEnumerable<ModelItem>
    {
        readonly IList<ModelItem> mItems;

        internal ModelItemEnumerableCollection(IList<ModelItem> items) { mItems = items; }

        /// <summary>The first item, or null when empty.</summary>
        public ModelItem First => mItems.Count > 0 ? mItems[0] : null;

        public IEnumerator<ModelItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelItemCollection : IEnumerable<ModelItem>, IDisposable
    {
        readonly List<ModelItem> mItems = new List<ModelItem>();

        public ModelItemCollection() { }

        internal ModelItemCollection(IEnumerable<ModelItem> items) { mItems.AddRange(items); }

        public void Add(ModelItem item)
        {
            if (!mItems.Contains(item))
                mItems.Add(item);
        }

        /// <summary>Replaces the contents with the document's items that are neither in the collection,
        /// nor below an item in it, nor above one (the largest such subtrees).</summary>
        public void Invert(Document document)
        {
            var selected = new HashSet<ModelItem>(mItems);
            var inverted = new List<ModelItem>();
            foreach (Model model in document.Models)
                Invert(model.RootItem, selected, inverted);
            mItems.Clear();
            mItems.AddRange(inverted);
        }

        static void Invert(ModelItem item, HashSet<ModelItem> selected, List<ModelItem> inverted)
        {
            if (selected.Contains(item))
                return;
            if (!item.SelfAndDescendants().Any(selected.Contains))
                inverted.Add(item);
            else
                foreach (ModelItem child in item.mChildren)
                    Invert(child, selected, inverted);
        }

        public IEnumerator<ModelItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }
}

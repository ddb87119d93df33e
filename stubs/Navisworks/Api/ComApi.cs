// Stand-in for the Navisworks host's COM bridge (Autodesk.Navisworks.Api.ComApi) and the host objects
// behind the interop interfaces: paths, geometry fragments that call back Triangle/Point, the camera,
// and items' attributes (property categories), which the .NET side reads back (Properties.cs).
// COM conventions kept: arrays are 1-based; vertex coord/normal are float[3], color float[4] (0..1);
// a transform's Matrix is 16 doubles, row vectors, translation in 13-15.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api.ComApi
{
    public static class ComApiBridge
    {
        public static InwOpState10 State { get; } = new ComState();

        public static InwOaPath ToInwOaPath(ModelItem item) => new ComPath(item);

        internal static Array OneBased<T>(params T[] values)
        {
            Array array = Array.CreateInstance(typeof(T), new[] { values.Length }, new[] { 1 });
            for (int i = 0; i < values.Length; i++)
                array.SetValue(values[i], i + 1);
            return array;
        }
    }

    class ComState : InwOpState10
    {
        public InwOpView CurrentView => new ComView();

        public dynamic ObjectFactory(nwEObjectType objectType, object iid = null, object arg = null)
        {
            switch (objectType)
            {
                case nwEObjectType.eObjectType_nwOaProperty: return new ComProperty();
                case nwEObjectType.eObjectType_nwOaPropertyVec: return new ComPropertyVec();
                // Only property and property-vector objects are made in this stub, and any other
                // object type throws; the host's factory makes many more kinds of COM object.
                default: throw new ArgumentException("unknown object type", nameof(objectType));
            }
        }

        public InwGUIPropertyNode GetGUIPropertyNode(InwOaPath path, bool create) => new ComPropertyNode(((ComPath)path).Item);
    }

    class ComView : InwOpView
    {
        public InwNvViewPoint ViewPoint => new ComViewPoint();
    }

    /// <summary>The active view's current camera.</summary>
    class ComViewPoint : InwNvViewPoint
    {
        public InwNvCamera Camera
        {
            get => new ComCamera(Application.ActiveDocument.ActiveView.Current);
            set
            {
                Viewpoint current = Application.ActiveDocument.ActiveView.Current;
                // Only the new camera's view direction and up vector are applied here, and its
                // position and other settings are dropped; the host applies the whole camera.
                InwLVec3f d = value.GetViewDir(), u = value.GetUpVector();
                current.mDirection = new[] { d.data1, d.data2, d.data3 };
                current.AlignUp(new Vector3D(u.data1, u.data2, u.data3));
            }
        }
    }

    class ComCamera : InwNvCamera
    {
        readonly Viewpoint mViewpoint;

        public ComCamera(Viewpoint viewpoint) { mViewpoint = viewpoint; }

        public InwLVec3f GetViewDir() => new ComVector(mViewpoint.mDirection);
        public InwLVec3f GetUpVector() => new ComVector(mViewpoint.mUp);
    }

    class ComVector : InwLVec3f, InwLPos3f
    {
        public ComVector(double[] xyz) { data1 = xyz[0]; data2 = xyz[1]; data3 = xyz[2]; }

        public double data1 { get; set; }
        public double data2 { get; set; }
        public double data3 { get; set; }
    }

    class ComBox : InwLBox3f
    {
        public InwLPos3f min_pos { get; set; }
        public InwLPos3f max_pos { get; set; }
    }

    class ComTransform : InwLTransform3f
    {
        readonly Transform3D mTransform;

        public ComTransform(Transform3D transform) { mTransform = transform; }

        public object Matrix
        {
            get
            {
                Matrix3 l = mTransform.Linear;
                Vector3D t = mTransform.Translation;
                return ComApiBridge.OneBased(l.Get(0, 0), l.Get(0, 1), l.Get(0, 2), 0.0,
                                             l.Get(1, 0), l.Get(1, 1), l.Get(1, 2), 0.0,
                                             l.Get(2, 0), l.Get(2, 1), l.Get(2, 2), 0.0,
                                             t.X, t.Y, t.Z, 1.0);
            }
        }
    }

    /// <summary>Path to an item; ArrayData is the item's index path in the active document.</summary>
    class ComPath : InwOaPath
    {
        public ComPath(ModelItem item) { Item = item; }

        public ModelItem Item { get; }

        public object ArrayData => ComApiBridge.OneBased(Application.ActiveDocument.Models.CreateIndexPath(Item).ToArray());

        /// <summary>One fragment holding the item's own geometry, none when it has no geometry.</summary>
        public InwNodeFragsColl Fragments() => new ComReadOnlyColl(Item.HasGeometry ? new[] { new ComFragment(this) } : new ComFragment[0]);
    }

    /// <summary>A read-only COM collection: an item's fragments or its attributes.</summary>
    class ComReadOnlyColl : InwNodeFragsColl, InwGUIAttributesColl
    {
        readonly IEnumerable mItems;

        public ComReadOnlyColl(IEnumerable items) { mItems = items; }

        public void Add(object item) => throw new NotSupportedException("the collection is read only");
        public IEnumerator GetEnumerator() => mItems.GetEnumerator();
    }

    class ComFragment : InwOaFragment3
    {
        readonly ComPath mPath;

        public ComFragment(ComPath path) { mPath = path; }

        public InwOaPath path => mPath;

        public InwLTransform3f GetLocalToWorldMatrix() => new ComTransform(mPath.Item.WorldTransform());

        public InwLBox3f GetWorldBox()
        {
            BoundingBox3D box = ModelItem.Bounds(new[] { mPath.Item });
            return new ComBox
            {
                min_pos = new ComVector(new[] { box.Min.X, box.Min.Y, box.Min.Z }),
                max_pos = new ComVector(new[] { box.Max.X, box.Max.Y, box.Max.Z })
            };
        }

        /// <summary>Triangle for each triangle, then Point for each point, in local coordinates;
        /// every vertex carries coord, color and normal whatever is asked for.</summary>
        public void GenerateSimplePrimitives(nwEVertexProperty vertexProperty, InwSimplePrimitivesCB callback)
        {
            ModelItem item = mPath.Item;
            ModelGeometry geometry = item.Geometry;
            Color color = geometry.PermanentColor;
            var rgba = new[] { (float)color.R, (float)color.G, (float)color.B, (float)(1 - geometry.PermanentTransparency) };
            foreach (double[] t in item.mTriangles)
            {
                double ux = t[3] - t[0], uy = t[4] - t[1], uz = t[5] - t[2];
                double vx = t[6] - t[0], vy = t[7] - t[1], vz = t[8] - t[2];
                double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                if (length > 0) { nx /= length; ny /= length; nz /= length; }
                var normal = new[] { (float)nx, (float)ny, (float)nz };
                callback.Triangle(new ComVertex(t, 0, rgba, normal), new ComVertex(t, 3, rgba, normal), new ComVertex(t, 6, rgba, normal));
            }
            foreach (double[] p in item.mPoints)
                callback.Point(new ComVertex(p, 0, new[] { (float)(p[3] / 255), (float)(p[4] / 255), (float)(p[5] / 255), 1f },
                                             new[] { (float)p[6], (float)p[7], (float)p[8] }));
        }
    }

    class ComVertex : InwSimpleVertex
    {
        readonly float[] mCoord, mColor, mNormal;

        public ComVertex(double[] values, int start, float[] color, float[] normal)
        {
            mCoord = new[] { (float)values[start], (float)values[start + 1], (float)values[start + 2] };
            mColor = color;
            mNormal = normal;
        }

        public object coord => ComApiBridge.OneBased(mCoord);
        public object color => ComApiBridge.OneBased(mColor);
        public object normal => ComApiBridge.OneBased(mNormal);
    }

    /// <summary>An item's attributes. User-defined ones are counted from 1 in the order they appear:
    /// SetUserDefined(0, …) adds one at the end, SetUserDefined(n, …) replaces the n-th.</summary>
    class ComPropertyNode : InwGUIPropertyNode2
    {
        readonly ModelItem mItem;

        public ComPropertyNode(ModelItem item) { mItem = item; }

        public InwGUIAttributesColl GUIAttributes() => new ComReadOnlyColl(mItem.mAttributes.ToList());

        public void RemoveUserDefined(int ndx) => mItem.mAttributes.Remove(UserDefined(ndx));

        public void SetUserDefined(int ndx, string user_name, string internal_name, InwOaPropertyVec props)
        {
            var attribute = new ComAttribute(internal_name, user_name, true,
                                             props.Properties().Cast<InwOaProperty>().Select(p => (ComProperty)p.Copy()));
            if (ndx == 0)
                mItem.mAttributes.Add(attribute);
            else
                mItem.mAttributes[mItem.mAttributes.IndexOf(UserDefined(ndx))] = attribute;
        }

        ComAttribute UserDefined(int ndx)
        {
            List<ComAttribute> user = mItem.mAttributes.Where(a => a.UserDefined).ToList();
            if (ndx < 1 || ndx > user.Count)
                throw new ArgumentOutOfRangeException(nameof(ndx));
            return user[ndx - 1];
        }
    }

    /// <summary>A property category of an item: internal name, name shown (ClassUserName), properties.</summary>
    class ComAttribute : InwGUIAttribute2
    {
        public ComAttribute(string name, string userName, bool userDefined, IEnumerable<ComProperty> items)
        {
            Name = name;
            ClassUserName = userName;
            UserDefined = userDefined;
            Items = items.ToList();
        }

        public string Name { get; }
        public string ClassUserName { get; }
        public bool UserDefined { get; }
        public List<ComProperty> Items { get; }

        public InwOaPropertyColl Properties() => new ComPropertyColl(Items.Select(p => p.Copy()).Cast<ComProperty>().ToList());
    }

    class ComPropertyColl : InwOaPropertyColl
    {
        readonly List<ComProperty> mItems;

        public ComPropertyColl(List<ComProperty> items) { mItems = items; }

        public int Count => mItems.Count;
        public void Add(object item) => mItems.Add((ComProperty)item);
        public IEnumerator GetEnumerator() => mItems.GetEnumerator();
    }

    class ComPropertyVec : InwOaPropertyVec
    {
        readonly List<ComProperty> mItems = new List<ComProperty>();

        public InwOaPropertyColl Properties() => new ComPropertyColl(mItems);
    }

    class ComProperty : InwOaProperty
    {
        public string name { get; set; }
        public string UserName { get; set; }
        public object value { get; set; }

        public InwOaProperty Copy() => new ComProperty { name = name, UserName = UserName, value = value };
    }
}

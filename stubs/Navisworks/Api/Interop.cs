// Stand-in for the Navisworks host's COM interop types (Autodesk.Navisworks.Api.Interop.ComApi): the
// interfaces and enums 011 calls that its embedded copy (011_NavisWorksServices/src/Autodesk/...,
// compiled into this assembly) does not declare. The host's objects behind them live in ComApi.cs.
using System.Runtime.InteropServices;

namespace Autodesk.Navisworks.Api.Interop.ComApi
{
    [ComImport, Guid("D53DCEDD-35A2-434E-858F-9E96870108C1")]
    public interface InwBase
    {
    }

    [ComImport, Guid("1FAF8610-60DB-48D3-8A80-F1AC35F027CE")]
    public interface InwLBaseVec3f : InwBase
    {
    }

    [ComImport, Guid("51181898-AF40-4C55-8A59-213D4B6BC1E0")]
    public interface InwGUIAttribute : InwBase
    {
    }

    /// <summary>The attributes (property categories) of one model item.</summary>
    [ComImport, Guid("CAD353AF-40EE-4407-BE57-6F763E0BE8AC")]
    public interface InwGUIPropertyNode : InwBase
    {
        InwGUIAttributesColl GUIAttributes();
    }

    /// <summary>Enumerates <see cref="InwOaProperty"/> objects.</summary>
    [ComImport, Guid("A54E8C9C-1C45-4499-98EA-4FABDC993E7E")]
    public interface InwOaPropertyColl : InwCollBase
    {
        int Count { get; }
    }

    [ComImport, Guid("8A904956-C204-4FA7-99E0-6A288D0C6DB4")]
    public interface InwOaPropertyVec : InwBase
    {
        InwOaPropertyColl Properties();
    }

    /// <summary>One property: internal name, name shown to the user, and a plain value.</summary>
    [ComImport, Guid("B1E821B2-9F39-41FE-9BF4-8D4501669B61")]
    public interface InwOaProperty : InwBase
    {
        string name { get; set; }
        string UserName { get; set; }
        object value { get; set; }
        InwOaProperty Copy();
    }

    /// <summary>Path to a model item; ArrayData is a 1-based int array (the item's index path).</summary>
    [ComImport, Guid("6030DC88-A6FC-43B1-A09E-253C7FDCD88A")]
    public interface InwOaPath : InwBase
    {
        object ArrayData { get; }
        /// <summary>The fragments (<see cref="InwOaFragment3"/>) of the item's own geometry.</summary>
        InwNodeFragsColl Fragments();
    }

    [ComImport, Guid("04AD1CF5-59EB-4596-8C0E-64F28BA2A7A3")]
    public interface InwOaFragment : InwBase
    {
        InwOaPath path { get; }
    }

    [ComImport, Guid("E4F6D8B8-67B6-4259-ADA5-53FEE545D50A")]
    public interface InwOaFragment3 : InwOaFragment
    {
        /// <summary>Matrix: 1-based array of 16 doubles, row vectors, translation in 13-15.</summary>
        InwLTransform3f GetLocalToWorldMatrix();
        InwLBox3f GetWorldBox();
        /// <summary>Calls back Triangle for each triangle and Point for each point, in local coordinates.</summary>
        void GenerateSimplePrimitives(nwEVertexProperty vertexProperty, InwSimplePrimitivesCB callback);
    }

    public interface InwSimplePrimitivesCB
    {
        void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3);
        void Line(InwSimpleVertex v1, InwSimpleVertex v2);
        void Point(InwSimpleVertex v1);
        void SnapPoint(InwSimpleVertex v1);
    }

    /// <summary>coord and normal: 1-based float[3]; color: 1-based float[4], 0..1 (r, g, b, a).</summary>
    [ComImport, Guid("966F4B45-0954-48AE-A484-E3173E97137F")]
    public interface InwSimpleVertex : InwBase
    {
        object coord { get; }
        object color { get; }
        object normal { get; }
    }

    [ComImport, Guid("C1F5D902-ED80-4399-9AC8-C4B40FCF3479")]
    public interface InwOpView : InwBase
    {
        InwNvViewPoint ViewPoint { get; }
    }

    [ComImport, Guid("E6BD629E-24E6-475B-A171-9296FABB0F2D")]
    public interface InwOpState10 : InwBase
    {
        InwOpView CurrentView { get; }
        /// <summary>Makes a new empty property or property vector.</summary>
        dynamic ObjectFactory(nwEObjectType objectType, object iid = null, object arg = null);
        /// <summary>The item's attributes; the object is an <see cref="InwGUIPropertyNode2"/>.</summary>
        InwGUIPropertyNode GetGUIPropertyNode(InwOaPath path, bool create);
    }

    public enum nwEVertexProperty
    {
        eNORMAL,
        eCOLOR
    }

    public enum nwEObjectType
    {
        eObjectType_nwOaProperty,
        eObjectType_nwOaPropertyVec
    }
}

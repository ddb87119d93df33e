/*
 * Declares managed views of Navisworks COM interfaces so .NET code can call the COM object model
 * through the runtime's COM interop. Each interface carries ComImport and a Guid, so casting a COM
 * object to one of them makes a QueryInterface for that identifier. Every member carries a DispId
 * and has no managed body. The declarations link up as a chain: a viewpoint exposes a camera, the
 * camera returns view and up vectors, and each vector exposes three doubles that
 * View3DInfoNavisworks reads as X, Y and Z. The collection interfaces derive from InwCollBase and
 * redeclare GetEnumerator so foreach works over COM enumerators.
 */
namespace Autodesk.Navisworks.Api.Interop.ComApi
{
    /// <summary>
    /// InwCollBase
    /// </summary>
    [System.Runtime.InteropServices.Guid("43716034-CC32-4917-9155-ED7D3B6ACEC0")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("Item")]
    public interface InwCollBase : System.Collections.IEnumerable
    {
        /// <summary>
        /// Add marshals its argument as a raw IUnknown pointer, so its managed type is just object
        /// and the COM side decides which objects it accepts. [In] means nothing is marshalled back
        /// to the caller. MethodImpl with InternalCall and Runtime marks the method as implemented
        /// by the runtime's interop layer rather than by managed code, and every member in this
        /// file uses the same pattern.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x6002000A)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Add([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object p_newVal);
    }

    /// <summary>
    /// Extends InwGUIAttribute with a properties collection, a display class name and a
    /// user-defined flag; all three are read-only from managed code, because only getters are
    /// declared.
    /// </summary>
    [System.Runtime.InteropServices.Guid("AD5C4959-032C-4CE4-9FE6-68C1089A4C07")]
    [System.Runtime.InteropServices.ComImport()]
    public interface InwGUIAttribute2 : InwGUIAttribute
    {
        /// <summary>
        /// UnmanagedType.Interface marshals the result as an interface pointer rather than a
        /// VARIANT, so callers get a typed InwOaPropertyColl without casting.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.ComApi.InwOaPropertyColl Properties();

        /// <summary>
        /// ClassUserName comes back as a COM BSTR, which the marshaler turns into a managed string;
        /// the property and its getter repeat the same DispId, as every accessor in this file does.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030003)]
        string ClassUserName
        {
            [System.Runtime.InteropServices.DispId(0x60030003)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// With no MarshalAs, a bool on a COM interface member is marshalled as VARIANT_BOOL, so
        /// the COM side's true and false map onto the managed values.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60040000)]
        bool UserDefined
        {
            [System.Runtime.InteropServices.DispId(0x60040000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// A collection of GUI attributes. DefaultMember names Item as the default member for
    /// late-bound callers, and Add comes from the InwCollBase base.
    /// </summary>
    [System.Runtime.InteropServices.Guid("93BBE079-8E92-4372-8675-46711F37FD8B")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("Item")]
    public interface InwGUIAttributesColl : InwCollBase
    {
        /// <summary>
        /// DispId -4 is the standard COM dispatch id for a collection's enumerator.
        /// EnumeratorToEnumVariantMarshaler converts the IEnumVARIANT the COM object returns into a
        /// managed IEnumerator. new hides the GetEnumerator inherited through InwCollBase, so
        /// foreach over a variable of this interface type takes this path.
        /// </summary>
        [System.Runtime.InteropServices.DispId((-4))]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler,
            MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " + "CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Second version of the property node interface: beside a redeclared GUIAttributes, it adds
    /// two index-based operations, RemoveUserDefined and SetUserDefined.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("27C88BFB-387A-4BE0-B71D-1EA1056CC281")]
    public interface InwGUIPropertyNode2 : Interop.ComApi.InwGUIPropertyNode
    {
        /// <summary>
        /// new hides the inherited member of the same name, so calls made through
        /// InwGUIPropertyNode2 use this DispId and this typed return.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new Interop.ComApi.InwGUIAttributesColl GUIAttributes();

        /// <summary>
        /// The index crosses as a plain 32-bit int by value; which entry it selects, and what
        /// happens outside the valid range, is decided by the COM object, not here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60040000)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RemoveUserDefined([System.Runtime.InteropServices.In] int ndx);

        /// <summary>
        /// Both names cross as BSTRs and props as an interface pointer; every argument is [In], so
        /// the COM side returns nothing through them.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60040001)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetUserDefined([System.Runtime.InteropServices.In] int ndx,
                            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string user_name,
                            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string internal_name,
                            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Interop.ComApi.InwOaPropertyVec props);
    }

    /// <summary>
    /// Holds two InwLPos3f values, each readable and writable, under the names min_pos and max_pos.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("9DDD7BBB-ABDB-11D4-A05E-00B0D011BBC8")]
    public interface InwLBox3f : Interop.ComApi.InwBase
    {
        /// <summary>
        /// The getter returns the stored position as an interface, so reading its data1 to data3
        /// takes further COM calls.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        Interop.ComApi.InwLPos3f min_pos
        {
            [System.Runtime.InteropServices.DispId(0x60030000)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            // The setter passes the assigned position as an interface pointer; its coordinates are
            // not unpacked on the managed side.
            [System.Runtime.InteropServices.DispId(0x60030000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Declared exactly like min_pos; only the DispId differs.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030002)]
        Interop.ComApi.InwLPos3f max_pos
        {
            [System.Runtime.InteropServices.DispId(0x60030002)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030002)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
    }

    /// <summary>
    /// A three-double position type with the same member names and DispIds as InwLVec3f, so code
    /// that reads one can read the other in the same way.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("9DDD7BAC-ABDB-11D4-A05E-00B0D011BBC8")]
    public interface InwLPos3f : Interop.ComApi.InwLBaseVec3f
    {
        /// <summary>
        /// data1, data2 and data3 need no MarshalAs, because a double crosses COM unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        double data1
        {
            [System.Runtime.InteropServices.DispId(0x60030000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(0x60030002)]
        double data2
        {
            [System.Runtime.InteropServices.DispId(0x60030002)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030002)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        /// <summary>
        /// As with data1 and data2, the setter writes straight to the COM object; no managed copy
        /// exists to keep in step.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030004)]
        double data3
        {
            [System.Runtime.InteropServices.DispId(0x60030004)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030004)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }
    }

    /// <summary>
    /// Exposes a transform's matrix as a read-only value.
    /// </summary>
    [System.Runtime.InteropServices.Guid("96E07BA0-5FDF-11D5-A06E-00B0D011BBC8")]
    [System.Runtime.InteropServices.ComImport()]
    public interface InwLTransform3f : Interop.ComApi.InwBase
    {
        /// <summary>
        /// Matrix comes back as object because UnmanagedType.Struct marshals a COM VARIANT. The
        /// caller has to inspect the runtime type of the result before using it, since nothing here
        /// fixes its shape.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        object Matrix
        {
            [System.Runtime.InteropServices.DispId(0x60030000)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// Vector type whose data1, data2 and data3 View3DInfoNavisworks copies, in that order, into
    /// the X, Y and Z of a WPF Vector3D for the view and up directions.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("2106EB10-AE4B-11D4-A05E-00B0D011BBC8")]
    public interface InwLVec3f : Interop.ComApi.InwLBaseVec3f
    {
        /// <summary>
        /// Each component's getter and setter share the property's DispId, the usual pairing for a
        /// COM property get and put.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60030000)]
        double data1
        {
            [System.Runtime.InteropServices.DispId(0x60030000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(0x60030002)]
        double data2
        {
            [System.Runtime.InteropServices.DispId(0x60030002)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
                
            [System.Runtime.InteropServices.DispId(0x60030002)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(0x60030004)]
        double data3
        {
            [System.Runtime.InteropServices.DispId(0x60030004)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            [System.Runtime.InteropServices.DispId(0x60030004)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            set;
        }
    }

    /// <summary>
    /// A collection of node fragments, built on InwCollBase in the same way as
    /// InwGUIAttributesColl.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.Guid("96E07B9D-5FDF-11D5-A06E-00B0D011BBC8")]
    public interface InwNodeFragsColl : Interop.ComApi.InwCollBase
    {
        /// <summary>
        /// This is the same enumerator redeclaration as in InwGUIAttributesColl, so foreach yields
        /// each fragment as object, and the caller must cast it.
        /// </summary>
        [System.Runtime.InteropServices.DispId((-4))]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler,
            MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " + "CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Camera queries for the view direction and the up vector; View3DInfoNavisworks calls both
    /// when it builds a View3DInfo.
    /// </summary>
    [System.Runtime.InteropServices.Guid("9DDD7BA9-ABDB-11D4-A05E-00B0D011BBC8")]
    [System.Runtime.InteropServices.ComImport()]
    public interface InwNvCamera : Interop.ComApi.InwBase
    {
        /// <summary>
        /// The result is an InwLVec3f interface pointer, so reading its three components takes
        /// three more COM calls; View3DInfoNavisworks uses the values as returned, without
        /// normalizing them.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x6003000A)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.ComApi.InwLVec3f GetViewDir();

        /// <summary>
        /// Follows the same pattern as GetViewDir; its components become the up direction handed to
        /// View3DInfo.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x6003000B)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
            MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        Interop.ComApi.InwLVec3f GetUpVector();
    }

    /// <summary>
    /// Viewpoint interface whose Camera property links it to InwNvCamera.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("9DDD7BA3-ABDB-11D4-A05E-00B0D011BBC8")]
    public interface InwNvViewPoint : Interop.ComApi.InwBase
    {
        [System.Runtime.InteropServices.DispId(0x60030006)]
        Interop.ComApi.InwNvCamera Camera
        {
            [System.Runtime.InteropServices.DispId(0x60030006)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;

            // Camera can be replaced as well as read; the setter passes the new camera as an
            // interface pointer.
            [System.Runtime.InteropServices.DispId(0x60030006)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall,
                MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
    }

}

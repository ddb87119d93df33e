/*
 * Wraps a Navisworks ModelItem so the host-element framework can read and write its properties,
 * geometry and display state. NavisworksElement holds the item and a first-seen callback, and
 * sends property reads, writes and removals to NavisworksUtilities once TryGetHostObject confirms
 * the item is present and not disposed. NavisworksModelElement builds one of these as its base
 * host element and adds model operations on top: mesh loading from COM geometry fragments, colour,
 * transparency and transform overrides on the document's Models, and zooming the active view onto
 * the item's bounding box. It can also mark items as "not a model element" through a GUID
 * property. Each operation resolves the ModelItem first and returns an empty or default result
 * when that fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using SelriLia;
using ValneZa;

using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;

using Value = ValneZa.Property.Value;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace NavisWorksServices
{
    public partial class NavisworksElement : HostElement, NavisworksElement.I
    {
        /// <summary>
        /// The wrapped item, assigned once in the constructor; it may be null, and it is checked
        /// for null and disposal on every use through TryGetHostObject.
        /// </summary>
        private readonly ModelItem mHostObject;

        /// <summary>
        /// Stores the item and the callback without checking either; a null callback only turns
        /// NotifyFirstTimeGuidHasBeenEncountered into a no-op.
        /// </summary>
        public NavisworksElement(ModelItem hostObject,
                                 Action<Guid, IHostElement, bool> iNotifyFirstTimeElementSeenThisSessionMethod)
        {
            mHostObject = hostObject;
            mNotifyFirstTimeElementSeenThisSessionMethod = iNotifyFirstTimeElementSeenThisSessionMethod;
        }

        /// <summary>
        /// Called with the element's GUID, this element, and whether that GUID was newly generated.
        /// </summary>
        Action<Guid, IHostElement, bool> mNotifyFirstTimeElementSeenThisSessionMethod;
        /// <summary>
        /// Replaces the callback given to the constructor; being private, it can only be reached
        /// from code inside this partial class.
        /// </summary>
        private void SetNotifyFirstTimeElementSeenThisSessionMethod(Action<Guid, IHostElement, bool> notifyMethod)
        {
            mNotifyFirstTimeElementSeenThisSessionMethod = notifyMethod;
        }
        
        /// <summary>
        /// Extends the read-only interface with access to the underlying ModelItem; both element
        /// classes here implement it, so callers can reach the item from either one.
        /// </summary>
        public interface I : NavisworksElement.IRO
        {
            bool TryGetHostObject(out ModelItem hostObject);
        }

        /// <summary>
        /// Succeeds only when the item is non-null and not disposed. Otherwise hostObject stays
        /// null, a contract failure names which of the two cases occurred, and false is returned.
        /// </summary>
        public bool TryGetHostObject(out ModelItem hostObject)
        {
            hostObject = null;
            if ((null != mHostObject) &&
                 !mHostObject.IsDisposed)
            {
                hostObject = mHostObject;
                return true;
            }
            else if (null != mHostObject)
            {
                CONTRACTS.Fail("host object has been disposed");
            }
            else
            {
                CONTRACTS.Fail("host object was null");
            }
            return false;
        }

        /// <summary>
        /// Returns null when the item cannot be resolved, so null means "no value available" to
        /// callers.
        /// </summary>
        public override Value.IReadOnly GetPropertyValue(Property.Key.I property)
        {
            ModelItem item;
            if (!TryGetHostObject(out item))
            {
                return null;
            }
            return NavisworksUtilities.GetPropertyValueFrom(item, property);
        }

        /// <summary>
        /// Does nothing when the item is unavailable, and a null key is silently ignored.
        /// </summary>
        public override void RemoveProperty(Property.Key.I property)
        {
            ModelItem item;
            if (!TryGetHostObject(out item))
            {
                return;
            }
            if (null != property)
            {
                NavisworksUtilities.RemoveProperty(item, property);
            }
        }

        /// <summary>
        /// Unlike RemoveProperty, a null key is passed on to NavisworksUtilities.SetPropertyOnItem
        /// without a check.
        /// </summary>
        public override void SetProperty(Property.Key.I property, Value.IReadOnly value)
        {
            ModelItem item;
            if (!TryGetHostObject(out item))
            {
                return;
            }
            NavisworksUtilities.SetPropertyOnItem(item, property, value);
        }

        /// <summary>
        /// Runs when the base class first meets this element's GUID; it is forwarded only if a
        /// callback is set.
        /// </summary>
        protected override void NotifyFirstTimeGuidHasBeenEncountered(Guid ourGuid, bool newGuidWasGenerated)
        {
            if (null != mNotifyFirstTimeElementSeenThisSessionMethod)
            {
                mNotifyFirstTimeElementSeenThisSessionMethod(ourGuid, this, newGuidWasGenerated);
            }
        }
    }

    /// <summary>
    /// A model-geometry element made of an inner NavisworksElement, which the base class holds as
    /// mHostElement, plus the owning NavisworksDocument. The document supplies the active view, the
    /// transactions and the Models collection that receives every override.
    /// </summary>
    internal class NavisworksModelElement : AHostModelElement, 
                                            NavisworksElement.I
    {
        /// <summary>
        /// Source of the active view, transactions and permanent colour, material, transparency and
        /// transform overrides.
        /// </summary>
        private readonly NavisworksDocument mDocument; 
        /// <summary>The GUID written on items that are not model elements (MarkAsUninteresting).</summary>
        private static readonly Guid mModelItemIsNotAModelElementGUID = new Guid("b3e5f0a1-7c2d-4e69-8f14-5a6d0c9e2b77");
        
        /// <summary>
        /// Null when the item is missing or disposed, and in those cases the inner element's
        /// TryGetHostObject also reports a contract failure.
        /// </summary>
        public ModelItem HostObject
        {
            get
            {
                ModelItem item = null;
                TryGetHostObject(out item);
                return item;
            }
        }

        /// <summary>
        /// Forwards to the private constructor.
        /// </summary>
        public static NavisworksModelElement Create(ModelItem hostObject, NavisworksDocument doc, Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSessionMethod)
        {
            return new NavisworksModelElement(hostObject, doc, iNotifyFirstTimeElementSeenThisSessionMethod);
        }

        /// <summary>
        /// HostElement.Notify with GeometryType.Model turns the four-argument callback into the
        /// three-argument form NavisworksElement expects, so first-seen notifications from this
        /// element carry the Model geometry type.
        /// </summary>
        private NavisworksModelElement(ModelItem iHostObject, NavisworksDocument document, Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSessionMethod) 
                : base(new NavisworksElement(iHostObject, HostElement.Notify(HostElement.GeometryType.Model, iNotifyFirstTimeElementSeenThisSessionMethod)))
        {            
            mDocument = document;
        }

        /// <summary>
        /// Delegates to the inner NavisworksElement, and returns false if the base holds any other
        /// kind of host element.
        /// </summary>
        public bool TryGetHostObject(out ModelItem hostObject)
        {
            hostObject = null;
            if (mHostElement is NavisworksElement naElement)
            {
                return naElement.TryGetHostObject(out hostObject);
            }
            return false;
        }

        /// <summary>
        /// Loads every fragment, placed in the given registration frame if one is supplied.
        /// </summary>
        protected override TriangleCollection.IndexMesh.IMeshGeometry3D vLoadMesh(RegistrationTransform? frame = default(RegistrationTransform?))  
        {
            return GetMesh(frame);
        }

        /// <summary>
        /// Gathers the item's COM geometry fragments and passes each fragment's triangles through
        /// one shared MeshGeometryCallBack, which accumulates vertices and triangle indices across
        /// fragments. It then builds an index mesh from them. It returns null only when the item
        /// cannot be resolved; when no indices or no vertices were collected, it returns an empty
        /// mesh instead.
        /// </summary>
        private TriangleCollection.IndexMesh.IMeshGeometry3D GetMesh(RegistrationTransform? frame, bool getFirstFragmentOnly = false)
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return null;               
            }
            List<Autodesk.Navisworks.Api.Interop.ComApi.InwOaFragment3> listOfFragments = NavisworksUtilities.GetGeometryFragments(hostObject, true);
            
            //call the callback that creates the geometry and passes it the points
            MeshGeometryCallBack meshGeometryCallBack = new MeshGeometryCallBack();
            // The callback's transform and bounding box are set before GenerateSimplePrimitives,
            // so each fragment is processed with its own local-to-world matrix.
            foreach (Autodesk.Navisworks.Api.Interop.ComApi.InwOaFragment3 fragment in listOfFragments)
            {
                Autodesk.Navisworks.Api.Interop.ComApi.InwLTransform3f matrix = fragment.GetLocalToWorldMatrix();
                meshGeometryCallBack.SetTransform(matrix);
                //set the BB
                meshGeometryCallBack.SetBoundingBox(fragment);
                fragment.GenerateSimplePrimitives(Autodesk.Navisworks.Api.Interop.ComApi.nwEVertexProperty.eNORMAL, meshGeometryCallBack);

                // With getFirstFragmentOnly, the loop stops after the first fragment that leaves
                // more than one index in the list. If a fragment yields one index or none, the
                // loop goes on to the next fragment.
                if (getFirstFragmentOnly &&
                    (meshGeometryCallBack.MeshTriangleIndices.Count > 1))
                {
                    break;
                }
            }

            TriangleCollection.IndexMesh.IMeshGeometry3D loadedMesh = null;

            if (meshGeometryCallBack.MeshTriangleIndices.Count > 0 &&
                meshGeometryCallBack.MeshVertices.Count > 0)
            {
                loadedMesh = TriangleCollection.IndexMesh.Create();

                IList<Point3D> transformedMeshVertices = null;
                // Vertices are transformed only for a non-identity frame. A missing frame and an
                // identity frame both reuse the callback's vertex list as it is.
                if (frame.HasValue)
                {                    
                    if (!frame.Value.IsIdentity)
                    {
                        transformedMeshVertices = frame.Value.Transform(meshGeometryCallBack.MeshVertices);
                    }
                    else
                    {
                        transformedMeshVertices = meshGeometryCallBack.MeshVertices;
                    }
                }
                else
                {
                    transformedMeshVertices = meshGeometryCallBack.MeshVertices;
                }

                loadedMesh.Positions = transformedMeshVertices;
                loadedMesh.TriangleIndices = meshGeometryCallBack.MeshTriangleIndices;
            }
            else
            {
                // An empty mesh is returned rather than null when no geometry was produced.
                loadedMesh = TriangleCollection.IndexMesh.Create();
            }

            return loadedMesh;
        }

        /// <summary>
        /// For example, DisplayName "Wall" and ClassDisplayName "Solid" give "Wall || Solid"; the
        /// result is an empty string when the item is unavailable.
        /// </summary>
        protected override string vGetDisplayName()
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return string.Empty;
            }
            return hostObject.DisplayName + " || " + hostObject.ClassDisplayName;
        }

        /// <summary>
        /// Copies the document's active viewpoint, sets its render style to Shaded, and applies it
        /// quietly to the application's active document view.
        /// </summary>
        private void ChangeRenderingModeToShaded()
        {
            Autodesk.Navisworks.Api.Interop.ComApi.InwOpState10 state = ComApiBridge.State;
            {
                //change to shaded rendering mode  so that we can see it
                Viewpoint curViewPoint = mDocument.ActiveView.CreateViewpointCopy();
                curViewPoint.RenderStyle = ViewpointRenderStyle.Shaded;
                
                Autodesk.Navisworks.Api.Application.ActiveDocument.ActiveView.CopyViewpointFrom(curViewPoint, Autodesk.Navisworks.Api.ViewChange.Quiet);
            }
        }
                
        /// <summary>
        /// Resets permanent material overrides for this item only; the item is wrapped in a
        /// one-element collection because the Models call takes a collection.
        /// </summary>
        protected override void pvRemoveElementColor()
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return;
            }
            if (null != hostObject)
            {
                ModelItemCollection itemColl = new ModelItemCollection();
                itemColl.Add(hostObject);

                mDocument.Models.ResetPermanentMaterials(itemColl);
            }
        }

        /// <summary>
        /// Converts the colour, sets it as a permanent override on this item, and then switches the
        /// view to shaded. The switch to shaded happens whenever the item resolves, even if the
        /// colour conversion gave null.
        /// </summary>
        protected override void pvSetColor(System.Drawing.Color iStatusColor)
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return;
            }
            Color color = NavisworksUtilities.GetColor(iStatusColor);

            if (null != (object)color)
            {
                ModelItemCollection itemColl =  new ModelItemCollection();
                itemColl.Add(hostObject);
                {
                    if (null != (object)itemColl)
                    {
                        mDocument.Models.OverridePermanentColor(itemColl, color);             
                    }                                    
                }
            }

            ChangeRenderingModeToShaded();
        }

        /// <summary>
        /// Reads the permanent colour of the item's first geometry. Its channels are scaled by 255
        /// and truncated, so a red of 0.5 gives (int)127.5 = 127. Black is returned when the item
        /// is unavailable.
        /// </summary>
        protected override System.Drawing.Color pvGetColor()
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return System.Drawing.Color.Black;
            }
            Color color = hostObject.FindFirstGeometry().PermanentColor;
            double red = color.R;
            double green = color.G;
            double blue = color.B;

            double factor = 255.0;
            int r = (int)(red * factor);
            int g = (int)(green * factor);
            int b = (int)(blue * factor);

            return System.Drawing.Color.FromArgb(r, g, b);
        }
               
        /// <summary>
        /// Three possible results: null when the item has no GUID, false when it carries the marker
        /// GUID written by MarkAsUninteresting, and true for any other GUID.
        /// </summary>
        internal static bool? UsePropertiesToDetermineIfAModelElement(ModelItem item)
        {
            Guid? guid = NavisworksUtilities.GetGuid(item);
            if (null == guid)
            {
                return null;
            }
            if ((guid == mModelItemIsNotAModelElementGUID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the marker GUID as a string in the GUID property, so
        /// UsePropertiesToDetermineIfAModelElement returns false for this item afterwards.
        /// </summary>
        internal static void MarkAsUninteresting(ModelItem item)
        {
            Property.Key.I property = ApplicationController.SingletonInstance.GetProperty(HostElement.GuidPropertyIdentifier);
            NavisworksUtilities.SetPropertyOnItem(item, property, Property.Value.CreateFrom(mModelItemIsNotAModelElementGUID.ToString(), null));
        }

        /// <summary>
        /// Copies X, Y and Z from a Navisworks point into a WPF Point3D.
        /// </summary>
        private static Point3D ConvertNWPoint3DToPoint3D(Autodesk.Navisworks.Api.Point3D iPoint)
        {
            return new Point3D(iPoint.X, iPoint.Y, iPoint.Z);
        }

        /// <summary>
        /// Works on a copy of the active viewpoint. It keeps the current camera position unless an
        /// override is given, and aims at the bounding-box centre with the focal distance set to
        /// the camera-to-centre distance. SetZoomLevel sizes the view extents, the up direction is
        /// aligned to +Z, and the result is copied back to the active view quietly.
        /// </summary>
        protected override void pvZoomTo(Point3D? iCameraOverride)
        {
            using (Viewpoint currentView = mDocument.ActiveView.CreateViewpointCopy())
            {
                Autodesk.Navisworks.Api.Point3D cameraPosition = currentView.Position;
                if (null != iCameraOverride)
                {
                    cameraPosition = new Autodesk.Navisworks.Api.Point3D(iCameraOverride.Value.X, iCameraOverride.Value.Y, iCameraOverride.Value.Z);
                }                

                BoundingBox boundingBox = this.BoundingBox;

                Point3D pointOfInterest = boundingBox.GetCenter();

                //convert back to system points
                using (Autodesk.Navisworks.Api.Point3D hostPointOfInterest =
                        new Autodesk.Navisworks.Api.Point3D(pointOfInterest.X, pointOfInterest.Y, pointOfInterest.Z))
                {
                    double distanceFromCamera = cameraPosition.DistanceTo(hostPointOfInterest);
                    //set the focal distance  "dist" is a variable created from measuring between points.
                    currentView.FocalDistance = distanceFromCamera;
                    
                    SetZoomLevel(currentView, cameraPosition, boundingBox);                    

                    //set the camera position, camera direction and vertical axis                         
                    currentView.Position = cameraPosition; //Note: if we need to reset cameraPosition, call currentView.PointAt(hostPointOfInterest) first.

                    //update it
                    currentView.PointAt(hostPointOfInterest);
                    // PointAt is called again after AlignUp so that the final aim is at the
                    // bounding-box centre.
                    currentView.AlignUp(new Autodesk.Navisworks.Api.Vector3D(0, 0, 1));

                    currentView.PointAt(hostPointOfInterest);                    
                }

                //make sure camera is where we expect
                CONTRACTS.Assert(currentView.Position == cameraPosition, "must be same");

                //apply the setting
                mDocument.ActiveView.CopyViewpointFrom(currentView, Autodesk.Navisworks.Api.ViewChange.Quiet);
            }
        }

        /// <summary>
        /// Builds a difference vector for every pair of bounding-box corners: n corners give
        /// n(n-1)/2 vectors, so 8 corners give 28. Each vector is projected onto global Z and onto
        /// a horizontal axis across the line of sight, and each projection is scaled by 1.2 as a
        /// margin. The larger of the two maxima becomes both extents at the focal distance.
        /// </summary>
        private static void SetZoomLevel(Viewpoint camera, Autodesk.Navisworks.Api.Point3D cameraPosition,
                                                            BoundingBox boundingBox)
        {
            List<Point3D> cornerPoints = boundingBox.GetCornerPoints();
            int tCount = cornerPoints.Count;
            List<Vector3D> vectors = new List<Vector3D>();
            for (int i = 0; i < tCount; ++i)
            {
                for (int j = i + 1; j < tCount; ++j)
                {
                    vectors.Add(cornerPoints[i] - cornerPoints[j]);
                }
            }

            double? largestZInAbs = null;
            double? largestXYInAbs = null;
            // Runs from the camera to the box centre, that is, the direction of view.
            Vector3D lookatToCamera = boundingBox.GetCenter() - new Point3D(cameraPosition.X, cameraPosition.Y, cameraPosition.Z);
            // The cross product of Z with the view direction is horizontal and at right angles to
            // the line of sight, so projecting onto it measures the width seen across the screen.
            Vector3D perpVectorToPointsAndLook = Vector3D.CrossProduct(Frame.Global.ZAxis, lookatToCamera);
            perpVectorToPointsAndLook.Normalize();

            //https://docs.microsoft.com/en-us/dotnet/api/system.windows.media.media3d.vector3d.dotproduct?view=net-5.0#System_Windows_Media_Media3D_Vector3D_DotProduct_System_Windows_Media_Media3D_Vector3D_System_Windows_Media_Media3D_Vector3D_
            foreach (Vector3D vec in vectors)
            {
                //dot product is projecting the vector onto the z 
                double dotProductZ =    Math.Abs(Vector3D.DotProduct(vec, Frame.Global.ZAxis) * 1.2);
                largestZInAbs = largestZInAbs.UpdateToLargestValue(dotProductZ);

                //after we have it aligned by the z...this will deal with the widest part of it.
                double dotProductXY = Math.Abs(Vector3D.DotProduct(vec, perpVectorToPointsAndLook) * 1.2);
                largestXYInAbs = largestXYInAbs.UpdateToLargestValue(dotProductXY);
            }
            if (largestZInAbs.HasValue && largestXYInAbs.HasValue)
            {
                //width will be biggest of the X & Y calcs                    
                double? height = largestXYInAbs;
                // The larger of the width and height maxima is kept. For example, a box 10 across
                // the view and 5 tall gives 12 and 6 after the 1.2 scaling, so both extents become
                // 12.
                height = height.UpdateToLargestValue(largestZInAbs.Value); 
                camera.SetExtentsAtFocalDistance(height.Value, height.Value); //set camera height and field of view so- all geom will be visible 
            }
            else
            {
                CONTRACTS.Fail("something not set");
            }                
        }
                
        /// <summary>
        /// Navisworks takes transparency rather than opacity, so an opacity of 0.25 is written as a
        /// transparency of 0.75.
        /// </summary>
        protected override void vSetOpacity(double opacity)
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return;
            }
            ModelItemCollection itemColl = new ModelItemCollection();
            itemColl.Add(hostObject);

            double transparency = (1.0 - opacity);
            mDocument.Models.OverridePermanentTransparency(itemColl, transparency);
        }

        /// <summary>
        /// True only when both elements resolve to ModelItems and those compare equal with ==. An
        /// element of any other type, or one whose item cannot be resolved, gives false.
        /// </summary>
        public bool HasSameHostObjectAs(IHostModelElement element)
        {
            bool retVal = false;
            if (!TryGetHostObject(out ModelItem thisItem))
            {
                return retVal;
            }

            if (element is NavisworksModelElement naEle &&
                naEle.TryGetHostObject(out ModelItem naItem))
            {
                retVal = (thisItem == naItem);
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when the item is unavailable; otherwise NavisworksUtilities.GetSourceFile
        /// supplies the file name.
        /// </summary>
        protected override string pvGetSourceFileName()
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return null;
            }
            return NavisworksUtilities.GetSourceFile(hostObject);
        }

        /// <summary>
        /// Converts the Navisworks bounding box's min and max corners into this framework's
        /// BoundingBox. Returns null when the item is unavailable or has no bounding box.
        /// </summary>
        protected override BoundingBox vDefineBoundingBox()
        {
            ModelItem hostObject;
            if (!TryGetHostObject(out hostObject))
            {
                return null;
            }
            BoundingBox3D bb = hostObject.BoundingBox();
            if (null != bb)
            {
                Point3D min = ConvertNWPoint3DToPoint3D(bb.Min);
                Point3D max = ConvertNWPoint3DToPoint3D(bb.Max);

                return new BoundingBox(min, max);
            }
            return null;
        }

        /// <summary>
        /// Opens a transaction only when none is active. A call made inside an existing transaction
        /// runs directly within it instead of opening a nested one.
        /// </summary>
        protected override bool vPushTransformToHost(RegistrationTransform value, TriangleCollection.IRO cachedMesh)
        {
            bool retVal;
            bool wasInTransaction = mDocument.IsActiveTransaction;
            if (!wasInTransaction)
            {
                using (MELROZOTransaction.I newTransaction = mDocument.BeginTransaction("Verity Transform"))
                {
                    retVal = TransformAsDesigned(value, cachedMesh);
                }
            }
            else
            {
                return TransformAsDesigned(value, cachedMesh);
            }
            return retVal;           
        }

        /// <summary>
        /// Pairs triangles by index between the untransformed mesh and the cached aligned mesh,
        /// checking at most 10 pairs, and compares their sorted edge lengths within the model-unit
        /// tolerance. The first pair that yields an alignment matrix is composed with the
        /// registration transform and applied as a permanent transform override on this item.
        /// Returns true on that first success and false otherwise.
        /// </summary>
        private bool TransformAsDesigned(RegistrationTransform value, TriangleCollection.IRO cachedMesh)
        {
            // Without a frame and with getFirstFragmentOnly set, GetMesh returns the item's
            // untransformed geometry from its first usable fragment.
            TriangleCollection.IRO asDesignedmeshFreezable = TriangleCollection.Create(this.GetMesh(default(RegistrationTransform?), true), freeze: true); //must freeze so it has the same reference March 14
            
            TriangleCollection.IRO alignedmeshFreezable = cachedMesh;
            if (null == alignedmeshFreezable)
            {
                CONTRACTS.Fail("asDesignedmehs is null");                
                return false;
            }

            //assume the triangles are clones of each other but unaligned...so find the transformations from 1 to the other            
            if (asDesignedmeshFreezable.List.Count > 0 &&
                alignedmeshFreezable.List.Count > 0)
            {                
                //use only the first few to prevent long loop times.
                int amountOfTriangles = asDesignedmeshFreezable.List.Count;         //these two lines assume the two lists contain the same triangles in the same order.
                // The count is the smaller list length capped at 10: 4 and 250 give 4, while 300
                // and 250 give 10.
                if (alignedmeshFreezable.List.Count < amountOfTriangles)
                {
                    amountOfTriangles = alignedmeshFreezable.List.Count;
                }
                if (amountOfTriangles > 10)
                {
                    amountOfTriangles = 10;
                }

                double tolInModelUnits;
                // The tolerance is null when the product has no active document, and in that case
                // no transform is applied.
                double? outputVal = GetDistanceToleranceInModelUnits();
                if (!outputVal.HasValue)
                {
                    CONTRACTS.Fail("Failed to get distance tolerance in model units.");
                    return false;
                }
                
                tolInModelUnits = outputVal.Value;

                for (int i = 0; i < amountOfTriangles; ++i)
                {
                    //We are matching the triangle in the 1st list to the one in the 2nd list with the same index, 
                        //thus they are calc'ed as sequential dict items

                    Triangle.IRO triangle1 = asDesignedmeshFreezable.List[i];
                    Triangle.IRO triangle2 = alignedmeshFreezable.List[i];

                    // The edge lengths are sorted before comparing, so the same triangle with its
                    // vertices listed in a different order still matches.
                    List<double> triangle1EdgeLengths = Triangle.GetEdgeLengths(triangle1);
                    List<double> triangle2EdgeLengths = Triangle.GetEdgeLengths(triangle2);

                    triangle2EdgeLengths.Sort();
                    triangle1EdgeLengths.Sort();

                    //assume the three points are in the same order... 
                    //  we have to take into account 3 one dimensional vectors (i.e distances) as vectors can't be guaranteed to be in sequential order.
                    int tCount = triangle1EdgeLengths.Count;
                    CONTRACTS.Assert(3 == tCount, "must the three long");
                    CONTRACTS.Assert(tCount == triangle2EdgeLengths.Count, "must be same");

                    bool foundDiffTriangle = true;
                    for (int j = 0; j < tCount; ++j)
                    {
                        if (!Constants.IsAlmostEqual(triangle2EdgeLengths[j], triangle1EdgeLengths[j], tolInModelUnits))
                        {
                            CONTRACTS.Fail("Triangle lengths should be within constant tolerance.");
                        }
                    }
                    if (foundDiffTriangle)
                    {
                        // The method returns on the first pair that gives a matrix; later pairs
                        // are tried only when that calculation yields no value.
                        Matrix3D? alignmentTransform = Triangle.CalcTransformFromTriangle1ToTriangle2(triangle1, triangle2);
                        if (alignmentTransform.HasValue)
                        {
                            Matrix3D valueTransformedMatrix = value.CalculateMatrixTransform();
                            // WPF matrices use row vectors, so alignmentTransform *
                            // valueTransformedMatrix applies the alignment first and the
                            // registration transform second.
                            Autodesk.Navisworks.Api.Transform3D transform = CreateNavisworksTransformFrom(alignmentTransform.Value * valueTransformedMatrix);

                            List<ModelItem> modelItemCollection = new List<ModelItem>();
                            modelItemCollection.Add(this.HostObject);

                            // Passed as the third argument of OverridePermanentTransform, for this
                            // one item.
                            bool mustNotBeAllChildModelItems = false;
                            mDocument.Models.OverridePermanentTransform(modelItemCollection, transform, mustNotBeAllChildModelItems);

                            return true;

                        }
                    }
                }
                //couldn't find any matching triangles.
            }
            return false;
        }

        /// <summary>
        /// Converts Constants.DistanceTolerance into the model units of the product's active
        /// document, or returns null when there is no such document.
        /// </summary>
        private double? GetDistanceToleranceInModelUnits()
        {
            IC3DDocument MELROZODoc = mDocument.GetProduct().GetActiveDocument();
            if (null != MELROZODoc)
            {
                return Constants.DistanceTolerance.GetValueIn(MELROZODoc.GetModelUnits());
            }
            return null;
        }

        /// <summary>
        /// Copies the 3x3 linear part and the offset row of the WPF matrix into a Navisworks
        /// transform. The fourth column (M14, M24, M34, M44) is not carried over, so any projective
        /// terms are dropped.
        /// </summary>
        private static Autodesk.Navisworks.Api.Transform3D CreateNavisworksTransformFrom(Matrix3D transformMatrix)
        {
            Matrix3 fromMatrix = new Matrix3(transformMatrix.M11, transformMatrix.M12, transformMatrix.M13,
                                             transformMatrix.M21, transformMatrix.M22, transformMatrix.M23,
                                             transformMatrix.M31, transformMatrix.M32, transformMatrix.M33);

            Autodesk.Navisworks.Api.Vector3D from = new Autodesk.Navisworks.Api.Vector3D(transformMatrix.OffsetX, transformMatrix.OffsetY, transformMatrix.OffsetZ);
            return new Autodesk.Navisworks.Api.Transform3D(fromMatrix, from);
        }

        /// <summary>
        /// Returns the direct children of the item returned by HostObject.
        /// </summary>
        internal ModelItemEnumerableCollection GetChildrenItems()
        {
            return HostObject.Children;
        }
    }
}

/*
 * Turns a Navisworks point cloud model item into a host scan cloud whose point sets, scanner
 * location, structured flag and spatial queries come from a pluggable point-set getter. Create
 * reads the scanner location and structured flag from the getter once and passes them to
 * ConcreteImpl, which forwards point-set and query requests to the same getter. Base wraps the
 * item in a NavisworksElement for the host layer. It derives the scan head orientation from the
 * item's rotation, a display name from the item tree, and source-file information from the nearest
 * ancestor that carries a model. CreateRCSFormat supplies a getter that builds one point set for
 * each geometry fragment of the item.
 */
using System;
using System.Collections.Generic;

using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;

using System.Windows.Media.Media3D;

using SelriLia;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource;


using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Units = ValneZa.Units;

namespace NavisWorksServices
{
    static partial class NavisworksScanCloud
    {
        /// <summary>
        /// Without a getter, the scanner location stays at the default Point3D origin and the
        /// structured flag stays null; later point-set requests then report a contract failure.
        /// </summary>
        public static I Create(
            PointSetGetter.I iPointSetGetter,
            ModelItem pointCloudModelItem, 
            string fullPathToSourceFile,
            Units units,
            Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession
            
           
            )
        {
            Point3D scannerLocation = new Point3D();
            bool? isStructuredScan = null;

            if (iPointSetGetter != null)
            {
                scannerLocation = iPointSetGetter.GetScannerLocation();
                isStructuredScan = iPointSetGetter.IsScanStructured();
            }
          
            return new ConcreteImpl(
                    iPointSetGetter,
                    pointCloudModelItem,
                    fullPathToSourceFile,
                    scannerLocation,
                    units,
                    iNotifyFirstTimeElementSeenThisSession,
                    isStructuredScan
                );
           
        }

        /// <summary>
        /// The scanner location and structured flag given here are stored in the new getter, and
        /// Create reads them straight back out of it.
        /// </summary>
        internal static I CreateRCSFormat(
            ModelItem item,
            string sourceFile,
            Point3D scannerLocationInNewUnits,
            Units units,
            Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession,
            bool? iIsStructuredScan
            )
        {
            return Create(
                    new RCSFormatPointSetGetter(item, scannerLocationInNewUnits, iIsStructuredScan),
                    item,
                    sourceFile,
                    units,
                    iNotifyFirstTimeElementSeenThisSession
                );
        }

        class ConcreteImpl : Base
        {
            private PointSetGetter.I mPointSetGetter;
            private readonly bool? mIsStructuredScan;
            public ConcreteImpl(PointSetGetter.I iPointSetGetter, ModelItem pointCloudModelItem, string fullPathToSourceFile,
                Point3D scannerLocation, Units units,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession, bool? iIsStructuredScan)
                : base(pointCloudModelItem, fullPathToSourceFile, scannerLocation, units, iNotifyFirstTimeElementSeenThisSession)
            {
                mPointSetGetter = iPointSetGetter;
                mIsStructuredScan = iIsStructuredScan;
            }

            public override bool? IsStructuredScan
            {
                get
                {
                    return mIsStructuredScan; 
                }
            }

            
            /// <summary>
            /// The item argument is ignored; the getter already holds everything it needs.
            /// </summary>
            protected override List<IHostPointSet> vGetPointSetsFromNavisworks(ModelItem iItem)
            {
                if (mPointSetGetter != null)
                {
                    return mPointSetGetter.GetPointSets();
                }
                else
                {
                    CONTRACTS.Fail("getter is null");
                    return null;
                }

            }

            /// <summary>
            /// A null result means no spatial query is available, either because there is no getter
            /// or because the getter offers none.
            /// </summary>
            protected override PointSetLoaded.Iterator.IRO vTryGetPointQueryWithIn(OrientedBoundingBox obb)
            {
                if (mPointSetGetter != null)
                {
                    return mPointSetGetter.TryGetPointQueryWithIn(obb);
                }
                else
                {
                    return null;
                }
                
            }
        }

        abstract class Base : AHostScanCloud, NavisworksElement.I, NavisworksScanCloud.I
        {

            protected abstract List<IHostPointSet> vGetPointSetsFromNavisworks(ModelItem iItem);

            /// <summary>
            /// Items with an empty display name borrow their parent's name. When the parent has two
            /// or more children, a three-digit, 1-based position is added: for example, a parent
            /// named "Scan" whose last index-path entry is 4 gives "Scan 005".
            /// </summary>
            public override string Name
            {
                get
                {
                    if (string.IsNullOrEmpty(ModelItem.DisplayName))
                    {
                        var parentModelItem = ModelItem.Parent;
                        var nameToReturn = parentModelItem.DisplayName;
                        if (this.ModelItemHasMoreThanOneChild(parentModelItem))
                        {
                            var humanReadableIndex = MakeHumanReadableIndex();
                            nameToReturn = nameToReturn + " " + humanReadableIndex.ToString("D3");
                        }

                        return nameToReturn;
                    }
                    else
                    {
                        return ModelItem.DisplayName;
                    }
                }
            }

            /// <summary>
            /// Counts by enumerating the children; the test numOfChildren - 1 &gt; 0 holds only for
            /// two or more children.
            /// </summary>
            private bool ModelItemHasMoreThanOneChild(ModelItem iModelItem )
            {
                var childrenOfParentModelItem = iModelItem.Children;
                
                var numOfChildren = 0;
                foreach (var mi in childrenOfParentModelItem)
                {
                    numOfChildren++;
                }

                if (numOfChildren - 1 > 0)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The last entry of the item's index path in the active document is its 0-based
            /// position under its parent; adding 1 makes it 1-based.
            /// </summary>
            private int MakeHumanReadableIndex()
            {
                var indexPath = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.CreateIndexPath(ModelItem);
                return indexPath[indexPath.Count - 1] + 1;
            }

            /// <summary>
            /// Recovers the item through the host element. It returns null when the element is not
            /// a NavisworksElement or no longer yields its host object, so callers must handle
            /// null.
            /// </summary>
            private ModelItem ModelItem
            {
                get
                {
                    if (!(HostElement is NavisworksElement))
                    {
                        CONTRACTS.Fail("Host element is not navisworks element.");
                        return null;
                    }

                    var navHostElement = HostElement as NavisworksElement;
                    if (null == navHostElement)
                    {
                        return null;
                    }

                    ModelItem itemToReturn;
                    if (!navHostElement.TryGetHostObject(out itemToReturn))
                    {
                        return null;
                    }

                    return itemToReturn;
                }
            }

            /// <summary>
            /// The host element is built from the item with point-cloud geometry notification, and
            /// the rest of the constructor reads the item back through ModelItem.
            /// </summary>
            public Base(ModelItem pointCloudModelItem, string fullPathToSourceFile,
                Point3D scannerLocation, Units units,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
                : base (
                    new NavisworksElement(pointCloudModelItem, ValneZa.HostElement.Notify(ValneZa.HostElement.GeometryType.PointCloud, iNotifyFirstTimeElementSeenThisSession)), //point cloud -> Element
                    scannerLocation, 
                    units,
                    fullPathToSourceFile
                    
                    )
            {
                Autodesk.Navisworks.Api.Transform3D modelItemTransform = ModelItem.Transform;
                var defaultFrame = Frame.Global;
                if (modelItemTransform == null) //default frame
                {
                    this.ScanHeadOrientation = defaultFrame;
                }
                else
                {
                    // Only the rotation part of the factored transform matters here; translation
                    // and scale are ignored for the orientation.
                    var modelItemRotation = modelItemTransform.Factor().Rotation;
                    if (!modelItemRotation.IsIdentity())
                    {

                        //extract scan angle
                        var axisAndAngle = modelItemRotation.ToAxisAndAngle();
                        var axisOfRotation = axisAndAngle.Axis;
                        // ToAxisAndAngle gives radians, while the WPF AxisAngleRotation3D below
                        // expects degrees.
                        var angleOfRotationInDegrees = axisAndAngle.Angle*180/Math.PI;

                        //we need to invert because we don't know which of them has been inverted
                        //we choose to rotate the initial unit vectors which are defined in Frame.Global
                        var axisOfRotation2 = new Vector3D(axisOfRotation.X, axisOfRotation.Y, axisOfRotation.Z);
                        // Negating the axis gives the inverse rotation, so the global X and Y axes
                        // are rotated by the inverse of the item's rotation.
                        var reverseAngle = new AxisAngleRotation3D(-1*axisOfRotation2, angleOfRotationInDegrees);
                        var invertedScanRotation = new RotateTransform3D(reverseAngle);

                        var yAxisInverted = invertedScanRotation.Transform(defaultFrame.YAxis);
                        var xAxisInverted = invertedScanRotation.Transform(defaultFrame.XAxis);

                        // The frame is placed at the scanner location, while the identity and
                        // no-transform branches use Frame.Global unchanged.
                        var frame = new Frame(scannerLocation, xAxisInverted, yAxisInverted); //invert orientation
                        ScanHeadOrientation = frame;
                    }
                    else
                    {
                        CONTRACTS.Assert(!modelItemTransform.IsRotation(), "should match");
                        this.ScanHeadOrientation = defaultFrame;
                    }
                }
            }

            protected sealed override List<IHostPointSet> vGetPointSets()
            {
                return vGetPointSetsFromNavisworks(ModelItem);
            }

            /// <summary>
            /// Fails when the item cannot be found or has been disposed, which protects the
            /// source-file helpers below from using a stale item.
            /// </summary>
            public bool TryGetHostObject(out ModelItem itemToReturn)
            {
                itemToReturn = ModelItem;
                if (itemToReturn != null && !itemToReturn.IsDisposed)
                {
                    return true;
                }
                return false;
            }

            #region source file info
            //scan instance inside sub model inside model
            private string GetSourceFileName()
            {
                ModelItem item = null;
                if (TryGetHostObject(out item))
                {
                    while (item != null)
                    {
                        // Walks up from the scan instance to the first ancestor that owns a model
                        // and returns that model's file name. It returns null if no ancestor has
                        // one.
                        if (item.HasModel) { return item.Model.FileName; }//return filename , parent file name.
                        item = item.Parent;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the file's model transform as a frame transform, or null when the item, its
            /// model or the model's transform is missing.
            /// </summary>
            private FrameTransform.I GetTransformFromFileToHost()
            {
                ModelItem item = null;
                Model model = null;
                if (TryGetHostObject(out item))
                {
                    model = NavisworksUtilities.GetModel(item);
                }
                if (model != null)
                {
                    var modelTransform = model.Transform;
                    CONTRACTS.Assert(model.FileName.ToLower().EndsWith("rcp")|| model.FileName.ToLower().EndsWith("rcs"),"Parent must be a RCP or a RCS file.");
                    if (modelTransform != null)
                    {

                        return FrameTransform.Create(
                            NavisworksUtilities.Transform3DtoMatrix3D(modelTransform)//Navisworks
                            );
                    }
                }
                return null;
            }

            protected override ScanSourceFileInfo.I vGetScanSourceFileInfo()
            {
                var sourceFileName = GetSourceFileName();
                var transform = GetTransformFromFileToHost();
                // This reads ModelItem directly, so the item must still be available here, unlike
                // the two helpers above, which tolerate a missing item.
                var instanceGuid =ModelItem.InstanceGuid.ToString() ;
                
                return ScanSourceFileInfo.Create(sourceFileName, transform, instanceGuid);
            }
            #endregion
        }
        
        /// <summary>
        /// Point-set getter for items already loaded in Navisworks. The scanner location and
        /// structured flag are fixed at construction, and spatial queries are not offered.
        /// </summary>
        class RCSFormatPointSetGetter : PointSetGetter.Base
        {
            private bool? mIsStructuredScan;
            private readonly ModelItem mItem;
            private Point3D mScannerLocation;
            public RCSFormatPointSetGetter(ModelItem pointCloudModelItem, Point3D iScannerLocation, bool? iIsStructuredScan)
                :base()
            {
                mItem = pointCloudModelItem;
                mScannerLocation = iScannerLocation;
                mIsStructuredScan = iIsStructuredScan;
            }

            #region IPointSetGetter

            protected override List<IHostPointSet> vGetPointSets()
            {
                var pointSetsLocal = new List<IHostPointSet>(); 
                // An empty list rather than null is returned when there is no item.
                if(mItem == null){return pointSetsLocal;}

                var fragments = NavisworksUtilities.GetGeometryFragments(mItem, false);
                
                //Check file type:
                var modelSourceFile = NavisworksUtilities.GetSourceFile(mItem);

                foreach(var fragment in fragments)
                {
                    // Each geometry fragment becomes its own point set, so the number of point
                    // sets equals the number of fragments returned.
                    var pointSet = new NavisworksPointSet(fragment);
                    pointSetsLocal.Add(pointSet);
                }
                
                return pointSetsLocal;
            }

            protected override Point3D vGetScannerLocation()
            {
                return mScannerLocation;
            }

            protected override bool? vIsScanStructured()
            {
                return mIsStructuredScan;
            }

            protected override PointSetLoaded.Iterator.IRO vTryGetPointQueryWithIn(OrientedBoundingBox obb)
            {
                return null;
            }

            #endregion IPointSetGetter
        }
    }
}

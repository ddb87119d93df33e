/*
 * Adapts one CloudWorx point cloud, opened through the managed bridge, to the importer's point set
 * getter. Create builds a Concrete that opens the cloud with a box side of one metre, expressed in
 * the cloud's units. It then serves two kinds of request: GetPointSets wraps each native point set
 * as a LeicaPointSet, and TryGetPointQueryWithIn turns an oriented box into a native box query.
 * PointSetManager wraps that query for ValneZa's iterator. The cloud, its point sets and its box
 * queries all share one point transform.
 */
using SelriLia;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource;
using LeicaGeosystems.CloudWorx.Interface;
using ManagedLeicaBridge;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;

namespace LeicaBridge
{
    public static partial class LeicaPointCloud
    {
        ///////////////////////////////////////////////////////////////////////////////
        public static LeicaPointCloud.I Create(string iFilenameStringFromCloudWorx, ValneZa.Units iUnitsStoredIn, Matrix3D iPointTransform)
        {
            return new Concrete(iFilenameStringFromCloudWorx, iUnitsStoredIn, iPointTransform);
        }

        /// <summary>
        /// Tells whether the native resources can be loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        internal static bool CanLoadNativeResources()
        {
            // Not inlined, so the bridge types used here are resolved only when this method runs,
            // inside the caller's try block.
            return ManagedPointCloudQuery.CanLoadNativeResources();
        }

        ///////////////////////////////////////////////////////////////////////////////
        private class Concrete
            : I,
            PointSetGetter.I
        {
            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR

            public Concrete(String iFilenameStringFromCloudWorx, ValneZa.Units iUnitsStoredIn, Matrix3D iPointTransform)
            {
                mUnits = iUnitsStoredIn;
                // Side of a 1 m box in the units the cloud is stored in; with feet this is about
                // 3.2808, with metres 1.
                double lengthInUnitsInDouble = mLengthOfSideOfBox.GetValueIn(iUnitsStoredIn);
                mProject = new ManagedPointCloud(iFilenameStringFromCloudWorx, lengthInUnitsInDouble);
                mPointTransform = iPointTransform;
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PUBLIC
            //
            //------------------------------------------------------------------------------
            #region PUBLIC

            #region PointSetGetter.IRO

            ///////////////////////////////////////////////////////////////////////////////
            public List<IHostPointSet> GetPointSets()
            {
                // Stays null without a native project; otherwise it becomes a list, possibly
                // empty, holding only the non-empty sets.
                List<IHostPointSet> pointsets = null;

                if (mProject != null)
                {
                    IList<ManagedPointSet> nativePointSets = mProject.GetPointSets();
                    pointsets = new List<IHostPointSet>();
                    foreach (ManagedPointSet ptset in nativePointSets)
                    {
                        // LeicaPointSet.Create returns null only when HasNormals is false, and
                        // HasNormals returns true.
                        var value = LeicaPointSet.Create(mProject, ptset, mPointTransform, mUnits);
                        // Sets that report themselves empty are left out of the returned list.
                        if(!value.IsEmpty())
                        {
                            pointsets.Add(value);
                        }
                    }
                }
                return pointsets;
            }

            public PointSetLoaded.Iterator.IRO TryGetPointQueryWithIn(OrientedBoundingBox obb)
            {
                DebugLogger.WriteTo("Get Point Query From Leica");


                // The corners are taken in the frame of mPointTransform, the same transform the
                // point sets apply to native points, and then passed to the native box query.
                Point3D[] cornersOfBox = MELROZOMath.GetCornersOfBoxInFrame(obb, mPointTransform);

                ValneZa.PointSetLoaded.Iterator.PointSetManager.I manager = PointSetManager.Create(mProject.CreateBoxQuery(cornersOfBox), obb, mPointTransform);

                return PointSetLoaded.Iterator.CreateInputMethod(manager);
            }

            /// <summary>
            /// Scanner position is not read from the cloud; the origin is always returned, and the
            /// scan is always reported as unstructured.
            /// </summary>
            public Point3D GetScannerLocation()
            {
                return new Point3D(0, 0, 0);
            }

            public bool? IsScanStructured()
            {
                return false;
            }

            #endregion

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PRIVATE DATA
            //
            //------------------------------------------------------------------------------
            #region PRIVATE DATA

            private ManagedPointCloud mProject;
            /// <summary>
            /// Static and shared by every cloud; only its value in one cloud's units is used, once,
            /// in the constructor.
            /// </summary>
            private static Length mLengthOfSideOfBox = new Length(1, Units.Meters());
            private ValneZa.Units mUnits;
            /// <summary>
            /// Passed to every point set and box query created from this cloud, so all of them
            /// report points in one frame.
            /// </summary>
            private Matrix3D mPointTransform;
            #endregion
        }


        ///////////////////////////////////////////////////////////////////////////////
        public static class PointSetManager
        {
            ///////////////////////////////////////////////////////////////////////////////
            public static ValneZa.PointSetLoaded.Iterator.PointSetManager.I Create(ManagedPointCloudQuery query, OrientedBoundingBox obb, Matrix3D iPointTransform)
            {
                return new Concrete(query, obb, iPointTransform);
            }

            /// <summary>
            /// Connects ValneZa's iterator to one native box query; the base class keeps the box
            /// and transform, and this class only fills lists and passes resets through.
            /// </summary>
            private class Concrete
                : ValneZa.PointSetLoaded.Iterator.PointSetManager.Base
            {
                //------------------------------------------------------------------------------
                //
                //                             CONSTRUCTOR
                //
                //------------------------------------------------------------------------------
                #region CONSTRUCTOR
                public Concrete(ManagedPointCloudQuery query, OrientedBoundingBox obb, Matrix3D iPointTransform)
                    : base(obb, iPointTransform)
                {
                    mPointCloudQuery = query;
                }
                #endregion

                //------------------------------------------------------------------------------
                //
                //                             IMPLEMENT ABSTRACT
                //
                //------------------------------------------------------------------------------
                #region IMPLEMENT ABSTRACT
                protected override void vGetDataWithinBox(int maxNumberOfPoints, System.Collections.Generic.List<Point3D> locationsToFill, List<Color> colorsToFill, List<float> intensitiesToFill, System.Collections.Generic.List<Vector3D> normalsToFill)
                {
                    DebugLogger.WriteTo("Asking for " + maxNumberOfPoints.ToString() + " from Leica");
                    // The native query fills the caller's lists, asked for at most
                    // maxNumberOfPoints; the count logged afterwards is the total size of the
                    // location list.
                    mPointCloudQuery.GetDataWithinBox(maxNumberOfPoints, locationsToFill, colorsToFill, intensitiesToFill, normalsToFill);
                    DebugLogger.WriteTo("Recieved for " + locationsToFill.Count.ToString() + " from Leica");
                }

                protected override void vReset()
                {
                    DebugLogger.WriteTo("Reset Leica");
                    // The log lines before and after bracket the native call, so a stall or
                    // failure inside it shows up between them.
                    mPointCloudQuery.Reset();
                    DebugLogger.WriteTo("Finished Reset Leica");
                }

                #endregion

                //------------------------------------------------------------------------------
                //
                //                             PRIVATE DATA
                //
                //------------------------------------------------------------------------------
                #region PRIVATE DATA

                private ManagedPointCloudQuery mPointCloudQuery;
                #endregion
            }
        }
    }
}

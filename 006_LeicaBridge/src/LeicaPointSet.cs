/*
 * Wraps one native point set as a large host point set. Create reads the set's bounding box
 * points, runs each through the point transform and builds the box that the base class is
 * constructed with. vGetData pulls a batch of native points, transforms each one the same way and
 * converts it from the stored units to the units in the load options. vReset and vDispose pass
 * through to the native set.
 */
using ValneZa;
using LeicaGeosystems.CloudWorx.Interface;
using ManagedLeicaBridge;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Media3D;

namespace LeicaBridge
{
    public static class LeicaPointSet
    {
        public static IHostPointSetLarge Create(ManagedPointCloud iProject, ManagedPointSet iPtSet, Matrix3D iPointTransform, ValneZa.Units iUnitsLocationsAreStoredIn)
        {
            SelriLia.DebugLogger.WriteTo(" point set created.");

            // The bounding box points arrive in native coordinates; transforming them puts the box
            // in the same frame as the points that vGetData returns.
            var lMgdBoundingBox = iPtSet.GetBoundingBoxPointList();
            var boundingBox = TransformBoundingBox(lMgdBoundingBox, iPointTransform);

            var value = new Concrete(iProject, iPtSet, iPointTransform, boundingBox, iUnitsLocationsAreStoredIn);

            // HasNormals returns true, so this branch is not taken and a set is returned.
            if(!value.HasNormals())
            {
                SelriLia.CONTRACTS.Fail("does not have normals, We are going to have to figure out what to do with this");
                return null;
            }
            return value;
        }

        /// <summary>
        /// Transforms the given points and builds the bounding box around them.
        /// </summary>
        /// <param name="iList"> A list of points defining the bounding box of this point set. </param>
        private static BoundingBox TransformBoundingBox(List<Point3D> iList, Matrix3D iPointTransform)
        {
            List<Point3D> listToSend = new List<Point3D>();
            // Every point is transformed on its own and the box is rebuilt around all the results,
            // rather than transforming only a min and a max corner.
            for (int i = 0; i < iList.Count(); i++)
            {
                listToSend.Add(iPointTransform.Transform(iList[i]));
            }

            return new BoundingBox(listToSend);
        }


        private class Concrete
            : HostPointSetLargeBase
        {
            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR

            public Concrete(ManagedPointCloud iProject, ManagedPointSet iPtSet, Matrix3D iPointTransform, BoundingBox iBoundingBox, ValneZa.Units iUnitsPointsAreStoredIn)
                :
                base(iBoundingBox)
            {
                mProject = iProject;
                mPointSet = iPtSet;
                mPointTransform = iPointTransform;
                mUnitsPointsAreStoredIn = iUnitsPointsAreStoredIn;
            }
            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PUBLIC
            //
            //------------------------------------------------------------------------------
            #region PUBLIC

            internal bool HasNormals()
            {
                return true;
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             IMPLEMENT ABSTRACT
            //
            //------------------------------------------------------------------------------
            #region IMPLEMENT ABSTRACT

            protected override void vGetData(int iMaxNumberOfPoints, List<Point3D> locations, List<Color> colors, List<Vector3D> normals)
            {
                // The native call needs an intensity list, but the values are not passed on; this
                // local list is thrown away afterwards.
                var lIntensities = new List<float>();
                // Get the units we are going to store things in
                var loadOptionUnits = base.LoadOptions.Units;
                mPointSet.GetData(iMaxNumberOfPoints, locations, colors, lIntensities, normals);
                SelriLia.DebugLogger.WriteTo(locations.Count.ToString() + " locations found.");

                for (int i = 0; i < locations.Count; i++)
                {

                    // Each point is transformed first, as the bounding box is, which places it in
                    // the units it is stored in, and is then converted to the load-option units.
                    Point3D transformedPoint = mPointTransform.Transform(locations[i]);
                    // For example, a native point (1,0,0) under a transform that scales by 2
                    // becomes (2,0,0) in the stored units; if those are metres and the load option
                    // is millimetres, the result is (2000,0,0).
                    locations[i] = transformedPoint.GetValueIn(loadOptionUnits, null, mUnitsPointsAreStoredIn); // Need to make sure the data is in the form we want.
                }
            }

            protected override void vReset()
            {
                mPointSet.Reset();
            }

            protected override void vDispose()
            {
                // Checked and then set to null, so a second dispose does nothing.
                if (mPointSet != null)
                {
                    mPointSet.Dispose();
                    mPointSet = null;
                }
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PRIVATE DATA
            //
            //------------------------------------------------------------------------------
            #region PRIVATE DATA

            private ManagedPointCloud mProject;
            private ManagedPointSet mPointSet;
            private Matrix3D mPointTransform;
            /// <summary>
            /// Units of the native coordinates, fixed at construction; every conversion in vGetData
            /// starts from them.
            /// </summary>
            private readonly Units mUnitsPointsAreStoredIn;
            #endregion
        }
    }
}

#region Using Directives

using System;
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Drawing;
using System.Linq;
using SelriLia;
using System.Windows.Media.Media3D;
using ValneZa;

#endregion Using Directives


namespace NavisWorksServices
{
    /// <summary>
    /// Feeds each point the host reports into a point-set builder, along with its colour and,
    /// optionally, its normal. Lines, snap points and triangles are ignored.
    /// </summary>
    class NavisworksCloudPointCallBack : InwSimplePrimitivesCB
    {
        private PointSetLoaded.Builder mPointSetBuilder;
        private Boolean mStoreNormals;

        public NavisworksCloudPointCallBack(PointSetLoaded.Builder iPointSetBuilder, Boolean storeNormals)
        {
            this.mPointSetBuilder = iPointSetBuilder;
            mStoreNormals = storeNormals;
        }

        /// <summary>
        /// The output geometry draws a line.
        /// </summary>
        /// <param name="v1">First endpoint.</param>
        /// <param name="v2">Second endpoint.</param>
        public void Line(InwSimpleVertex v1, InwSimpleVertex v2)
        {
            // currently do not collect the lines, they are really not needed 
        }

        /// <summary>
        /// The output geometry draws a point.
        /// </summary>
        /// <param name="v1">The point.</param>
        public void Point(InwSimpleVertex v1)
        {
            if (v1 == null)
            {
                // The contract failure does not return, so a null vertex still fails with an
                // exception when its members are read next.
                CONTRACTS.Fail("Got null vertex object from Navisworks.");
            }

            // for efficiency sake ... do not use property it's always a new object !!!
            // hence not v1.coord[1]
            Array coord = (Array)v1.coord;
            Int32 redVal = -1;
            Int32 greenVal = -1;
            Int32 blueVal = -1;
            
            // Four components are expected, and only 1 to 3 are used as red, green and blue. The
            // fourth is ignored.
            Array rgbColor = (Array)v1.color;

            CONTRACTS.Assert(coord.Length == 3 && rgbColor.Length == 4, 
                "Bad number of components for NW location or color.");

            // Components are scaled from 0..1 to 0..255 with truncation, for example 0.5 gives
            // 127. Any component outside 0..1 makes the point use the default colour.
            redVal = (Int32)((((float)rgbColor.GetValue(1) * 255.0f)));
            greenVal = (Int32)((((float)rgbColor.GetValue(2) * 255.0f)));
            blueVal = (Int32)((((float)rgbColor.GetValue(3) * 255.0f)));

            Color color;

            if (redVal < 0 || redVal > 255 || 
                greenVal < 0 || greenVal > 255 || 
                blueVal < 0 || blueVal > 255)
            {
                // *************************************************************************************************
                // Navisworks has no color or something went wrong
                // *************************************************************************************************
                color = ApplicationController.SingletonInstance.DefaultPointColor;
            }
            else
            {
                color = Color.FromArgb(redVal, greenVal, blueVal);
            }


            Vector3D? normal = null;
            // The normal is only read when it was requested, which saves a COM array copy per
            // point.
            if (mStoreNormals)
            {
                Array normals = (Array)v1.normal;
                normal = new Vector3D((float)normals.GetValue(1),
                                      (float)normals.GetValue(2),
                                      (float)normals.GetValue(3));
            }
            // add to the point set
            this.mPointSetBuilder.AddPoint(new Point3D((float)coord.GetValue(1), (float)coord.GetValue(2), (float)coord.GetValue(3)), color, normal);
        }

        /// <summary>
        /// The output geometry draws a point to snap to.
        /// </summary>
        /// <param name="v1">Position of the point.</param>
        public void SnapPoint(InwSimpleVertex v1)
        {
            // currently do not collect snap points , ignored
        }

        /// <summary>
        /// no triangles in point clouds, and this callback doesn't handle them
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="v3"></param>
        public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
        {
            // no triangles in point clouds
            // do not handle this in this class at all.
        }

    }
}

/*
 * Converts a Navisworks viewpoint and its COM camera into a plugin-independent View3DInfo. Create
 * gathers the focal point, position, projection type, view size at focal distance and up direction
 * from the helpers below and passes them to View3DInfo.CreateViewInfoFromNavisworksData. Where the
 * camera or viewpoint lacks a value, the helpers fall back to iLastSetInfo, and when that is null
 * too, to a fixed default or null.
 */
using System;
using System.Windows.Media.Media3D;
using SelriLia;
using ValneZa;

namespace NavisWorksServices
{
    /// <summary>
    /// Class to construct plugin independent view3DInfo from Navisworks data
    /// </summary>
    public static class View3DInfoNavisworks
    {
        /// <summary>
        /// Create View3DInfo from Navisworks Viewpoint objects.
        /// </summary>
        /// <param name="viewPoint"></param>
        /// <param name="cam"></param>
        /// <param name="iLastSetInfo">used when the view point or camera lacks data, so we just use the last set info to keep everything consistent</param>
        public static View3DInfo.I Create(Autodesk.Navisworks.Api.Viewpoint viewPoint, Autodesk.Navisworks.Api.Interop.ComApi.InwNvCamera cam, View3DInfo.I iLastSetInfo)
        {
            Point3D focalPoint = NwGetFocalPoint(viewPoint, cam, iLastSetInfo);
            Point3D position = NwGetPosition(viewPoint);
            bool isViewOrthographic = NwIsTheCurrentViewInOrthographicMode(viewPoint);
            double? focalRectangleHeight;
            double? focalRectangleWidth;
            NwGetSizeOfViewAtFocalDistanceOfCurrentViewType(viewPoint, iLastSetInfo, out focalRectangleHeight, out focalRectangleWidth);

            Vector3D upDirection = NwGetUpDirection(cam, iLastSetInfo);
            return View3DInfo.CreateViewInfoFromNavisworksData(focalPoint, position, isViewOrthographic, focalRectangleHeight, focalRectangleWidth, upDirection);
        }

        /// <summary>
        /// The focal point is the position moved distance along the view direction. Example:
        /// position (0,0,0), view direction (0,1,0) and FocalDistance 5 give (0,5,0).
        /// </summary>
        static Point3D NwGetFocalPoint(Autodesk.Navisworks.Api.Viewpoint viewPoint, Autodesk.Navisworks.Api.Interop.ComApi.InwNvCamera cam, View3DInfo.I iLastSetInfo)
        {
            Point3D outFocalPoint = new Point3D();
            Point3D workingPos = NwGetPosition(viewPoint);
            // 2 stays in use only when the viewpoint has no focal distance and no earlier info
            // exists, after CONTRACTS.Fail.
            double distance = 2;
            // Without a camera the view direction falls back, as the up direction does, to the
            // earlier info's look direction, and without that to the global Y axis, square to the
            // global Z up direction.
            Vector3D viewDirection = Frame.Global.YAxis;
            if (cam != null)
            {
                Autodesk.Navisworks.Api.Interop.ComApi.InwLVec3f dirLoc3D = (cam.GetViewDir());
                // The camera vector is used as returned, not normalized, so a non-unit vector
                // scales the distance; only the fallback from iLastSetInfo is normalized.
                viewDirection = new Vector3D(dirLoc3D.data1, dirLoc3D.data2, dirLoc3D.data3);
            }
            else if (iLastSetInfo != null)
            {
                viewDirection = iLastSetInfo.GetLookDirection();
                viewDirection.Normalize();
            }

            if (viewPoint.HasFocalDistance)
            {
                distance = viewPoint.FocalDistance;
            }
            else
            {
                if (iLastSetInfo != null)
                {
                    // The earlier distance is the length between its position and its focal point:
                    // position (0,0,10) and focal point (0,0,0) give 10.
                    distance = Point3D.Subtract(iLastSetInfo.GetPosition(), iLastSetInfo.GetFocalPoint()).Length;
                }
                else
                {
                    CONTRACTS.Fail("Last Set 3D info null");
                }
            }

            outFocalPoint.X = workingPos.X + distance * viewDirection.X;
            outFocalPoint.Y = workingPos.Y + distance * viewDirection.Y;
            outFocalPoint.Z = workingPos.Z + distance * viewDirection.Z;

            return outFocalPoint;
        }


        /// <summary>
        /// Copies a Navisworks point into a WPF Point3D, subtracting iOffset on each axis when it
        /// is given: (10,5,3) with offset (1,1,1) gives (9,4,2).
        /// </summary>
        static Point3D NwGetPosition(Autodesk.Navisworks.Api.Viewpoint viewPoint, Point3D? iOffset = null)
        {
            Autodesk.Navisworks.Api.Point3D viewpointPoint3D = viewPoint.Position;
            Point3D outPoint;

            if (iOffset != null)
            {
                outPoint = new Point3D(viewpointPoint3D.X - iOffset.Value.X, viewpointPoint3D.Y - iOffset.Value.Y, viewpointPoint3D.Z - iOffset.Value.Z);
            }
            else
            {
                outPoint = new Point3D(viewpointPoint3D.X, viewpointPoint3D.Y, viewpointPoint3D.Z);
            }

            return outPoint;
        }


        /// <summary>
        /// Each extent is read in its own try, so a failure on one still lets the other come from
        /// the viewpoint; a failed read falls back to the earlier info's size, or to null.
        /// </summary>
        static void NwGetSizeOfViewAtFocalDistanceOfCurrentViewType(Autodesk.Navisworks.Api.Viewpoint viewPoint, View3DInfo.I iLastSetInfo,
                                                             out double? focalRectangleHeight, out double? focalRectangleWidth)
        {
            try
            {
                focalRectangleWidth = viewPoint.HorizontalExtentAtFocalDistance * 1.0;
            }
            catch (Exception e)
            {
                if (iLastSetInfo != null)
                {
                    focalRectangleWidth = iLastSetInfo.GetSizeOfViewAtFocalDistance().Width;
                }
                else
                {
                    CONTRACTS.Fail(e.Message);
                    focalRectangleWidth = null;
                }
            }

            try
            {
                focalRectangleHeight = viewPoint.VerticalExtentAtFocalDistance * 1.0;
            }
            catch (Exception e)
            {
                if (iLastSetInfo != null)
                {
                    focalRectangleHeight = iLastSetInfo.GetSizeOfViewAtFocalDistance().Height;
                }
                else
                {
                    CONTRACTS.Fail(e.Message);
                    focalRectangleHeight = null;
                }
            }

            // The aspect ratio then scales one side: above 1 the width is divided by it, otherwise
            // the height is multiplied by it. Width 20 with aspect 2 gives width 10 and leaves the
            // height alone; height 10 with aspect 0.5 gives 5. An aspect of exactly 1 changes
            // nothing, and a null side stays null.
            double aspectRatio = viewPoint.AspectRatio;
            if (aspectRatio > 1)
            {
                if (focalRectangleWidth.HasValue)
                {
                    focalRectangleWidth = focalRectangleWidth / aspectRatio;
                }
            }
            else if (focalRectangleHeight.HasValue)
            {
                focalRectangleHeight = focalRectangleHeight * aspectRatio;
            }
        }

        /// <summary>
        /// Prefers the camera's up vector as returned; a null camera is reported, and the earlier
        /// info's up direction, or else global Z, is used.
        /// </summary>
        static Vector3D NwGetUpDirection(Autodesk.Navisworks.Api.Interop.ComApi.InwNvCamera iCamera, View3DInfo.I iLastSetInfo)
        {
            Vector3D upDirection;
            if (iCamera != null)
            {
                Autodesk.Navisworks.Api.Interop.ComApi.InwLVec3f upVector = iCamera.GetUpVector();
                upDirection = new Vector3D(upVector.data1, upVector.data2, upVector.data3);
            }
            else
            {
                CONTRACTS.Fail("Camera is null!");
                if (iLastSetInfo != null)
                {
                    upDirection = iLastSetInfo.GetUpDirection();
                }
                else
                {
                    CONTRACTS.Fail("last set info is null!");
                    upDirection = Frame.Global.ZAxis;
                }
            }
            return upDirection;
        }

        /// <summary>
        /// True only for Orthographic projection; any other projection value counts as not
        /// orthographic.
        /// </summary>
        static bool NwIsTheCurrentViewInOrthographicMode(Autodesk.Navisworks.Api.Viewpoint viewPoint)
        {
            if (viewPoint.Projection == Autodesk.Navisworks.Api.ViewpointProjection.Orthographic)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

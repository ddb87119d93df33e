// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api): the document's view and its camera
// (viewpoint). The stand-in draws nothing; it keeps the camera and the clipping planes, which are the
// JSON string last given to TrySetClippingPlanes.
using System;
using System.Web.Script.Serialization;

namespace Autodesk.Navisworks.Api
{
    public enum ViewpointProjection { Perspective, Orthographic }

    public enum ViewpointRenderStyle { Shaded }

    public enum ViewChange { Quiet, FitToWindow }

    public enum ViewRedrawRequests { Generate }

    public class View
    {
        readonly Document mDocument;
        string mClippingPlanes = "{\"Enabled\":false}";

        internal View(Document document) { mDocument = document; }

        internal Viewpoint Current { get; private set; } = new Viewpoint();

        public Viewpoint CreateViewpointCopy() => Current.Copy();

        /// <summary>Makes the viewpoint current; every change but a quiet one raises CurrentViewpoint.Changed.</summary>
        public void CopyViewpointFrom(Viewpoint viewpoint, ViewChange change)
        {
            Current = viewpoint.Copy();
            if (change != ViewChange.Quiet)
                mDocument.CurrentViewpoint.RaiseChanged();
        }

        /// <summary>Keeps the string when it is a JSON object.</summary>
        public bool TrySetClippingPlanes(string clippingPlanes)
        {
            try
            {
                if (!(new JavaScriptSerializer().DeserializeObject(clippingPlanes) is System.Collections.Generic.IDictionary<string, object>))
                    return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            mClippingPlanes = clippingPlanes;
            return true;
        }

        public string GetClippingPlanes() => mClippingPlanes;

        public void RequestDelayedRedraw(ViewRedrawRequests requests) { }
    }

    /// <summary>A camera: position, view direction, up direction, focal distance and the view's
    /// extents at that distance.</summary>
    public class Viewpoint : IDisposable
    {
        internal double[] mDirection = { 0, 1, 0 };
        internal double[] mUp = { 0, 0, 1 };
        double mHorizontalExtent = 8, mVerticalExtent = 6;

        public Point3D Position { get; set; } = new Point3D(0, -10, 0);
        public double FocalDistance { get; set; } = 10;
        public bool HasFocalDistance => true;
        public ViewpointProjection Projection { get; set; }
        public ViewpointRenderStyle RenderStyle { get; set; }
        public double HorizontalExtentAtFocalDistance => mHorizontalExtent;
        public double VerticalExtentAtFocalDistance => mVerticalExtent;
        /// <summary>Width over height of the view.</summary>
        public double AspectRatio => mHorizontalExtent / mVerticalExtent;

        public void SetExtentsAtFocalDistance(double horizontal, double vertical)
        {
            mHorizontalExtent = horizontal;
            mVerticalExtent = vertical;
        }

        /// <summary>Turns the camera to look at the point; the up direction is kept square to the view.</summary>
        public void PointAt(Point3D point)
        {
            double[] d = Unit(point.X - Position.X, point.Y - Position.Y, point.Z - Position.Z);
            if (d == null)
                return;
            mDirection = d;
            AlignUp(new Vector3D(mUp[0], mUp[1], mUp[2]));
        }

        /// <summary>Up becomes the part of the vector square to the view direction (ignored when parallel).</summary>
        public void AlignUp(Vector3D up)
        {
            double dot = up.X * mDirection[0] + up.Y * mDirection[1] + up.Z * mDirection[2];
            double[] u = Unit(up.X - dot * mDirection[0], up.Y - dot * mDirection[1], up.Z - dot * mDirection[2]);
            if (u != null)
                mUp = u;
        }

        internal Viewpoint Copy()
        {
            var copy = (Viewpoint)MemberwiseClone();
            copy.mDirection = (double[])mDirection.Clone();
            copy.mUp = (double[])mUp.Clone();
            return copy;
        }

        static double[] Unit(double x, double y, double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            return length < 1e-12 ? null : new[] { x / length, y / length, z / length };
        }

        public void Dispose() { }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;
using ValneZa.Messages;

namespace ValneZa
{
    /// <summary>
    /// A large point set read in batches through vGetData (the points in LoadOptions.Units, already placed);
    /// each loading starts again from the first point (vReset).
    /// </summary>
    public abstract class HostPointSetLargeBase : IHostPointSetLarge, IDisposable
    {
        protected HostPointSetLargeBase(BoundingBox iBoundingBox)
        {
            BoundingBox = iBoundingBox;
            LoadOptions = new LoadOptions();
        }

        public BoundingBox BoundingBox { get; }

        /// <summary>How the points are loaded: the loader sets the units it wants them in.</summary>
        public LoadOptions LoadOptions { get; set; }

        public bool IsEmpty()
        {
            return BoundingBox.IsEmpty();
        }

        public PointSetLoaded.Iterator.IRO GetPointSetLoaded()
        {
            vReset();
            return new PointSetLoaded.Iterator.Batches(BoundingBox, Matrix3D.Identity, null, vGetData);
        }

        public void Dispose()
        {
            vDispose();
        }

        /// <summary>Appends the next points, at most iMaxNumberOfPoints, to the (empty) lists.</summary>
        protected abstract void vGetData(int iMaxNumberOfPoints, List<Point3D> locations, List<Color> colors, List<Vector3D> normals);

        protected abstract void vReset();

        protected abstract void vDispose();
    }
}

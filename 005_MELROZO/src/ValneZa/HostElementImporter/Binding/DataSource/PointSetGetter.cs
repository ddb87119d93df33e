/*
 * Declares the reader of a scan's points, plus a base class whose public methods each forward to a
 * protected abstract v-method, so a data source supplies only the v-methods. The Leica and ReCap
 * data-source signatures return these readers from CreatePointSetGetter.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa.HostElementImporter.Binding.DataSource
{
    /// <summary>Reads a scan's points from its data source.</summary>
    public static partial class PointSetGetter
    {
        public interface IRO
        {
            List<IHostPointSet> GetPointSets();

            /// <summary>The points inside the box; null when the source has no box query.</summary>
            PointSetLoaded.Iterator.IRO TryGetPointQueryWithIn(OrientedBoundingBox iBox);

            Point3D GetScannerLocation();

            /// <summary>Null when not known.</summary>
            bool? IsScanStructured();
        }

        public interface I : IRO
        {
        }

        public abstract class Base : I
        {
            public List<IHostPointSet> GetPointSets()
            {
                return vGetPointSets();
            }

            public PointSetLoaded.Iterator.IRO TryGetPointQueryWithIn(OrientedBoundingBox iBox)
            {
                return vTryGetPointQueryWithIn(iBox);
            }

            public Point3D GetScannerLocation()
            {
                return vGetScannerLocation();
            }

            public bool? IsScanStructured()
            {
                return vIsScanStructured();
            }

            protected abstract List<IHostPointSet> vGetPointSets();

            /// <summary>
            /// obb is the box given to TryGetPointQueryWithIn; an implementation returns null when
            /// its source has no box query.
            /// </summary>
            protected abstract PointSetLoaded.Iterator.IRO vTryGetPointQueryWithIn(OrientedBoundingBox obb);

            protected abstract Point3D vGetScannerLocation();

            /// <summary>
            /// Returns null when it is not known whether the scan is structured.
            /// </summary>
            protected abstract bool? vIsScanStructured();
        }
    }
}

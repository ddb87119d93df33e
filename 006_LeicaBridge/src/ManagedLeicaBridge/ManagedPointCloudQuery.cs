using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;
using LeicaGeosystems.CloudWorx.Engine;

namespace ManagedLeicaBridge
{
    /// <summary>The points of a CloudWorx cloud inside a box, read in batches.</summary>
    public class ManagedPointCloudQuery
    {
        private readonly CwBoxQuery mQuery;

        internal ManagedPointCloudQuery(CwBoxQuery iQuery)
        {
            mQuery = iQuery;
        }

        /// <summary>True when the CloudWorx engine loads; throws when its libraries are missing.</summary>
        public static bool CanLoadNativeResources()
        {
            return CwEngine.Initialize();
        }

        /// <summary>Appends the next points inside the box, at most iMax, to the lists.</summary>
        public void GetDataWithinBox(int iMax, List<Point3D> oLocations, List<Color> oColors, List<float> oIntensities, List<Vector3D> oNormals)
        {
            var points = new List<CwPoint>();
            mQuery.TryReadNext(iMax, points);
            ManagedPointCloud.Append(points, oLocations, oColors, oIntensities, oNormals);
        }

        /// <summary>The next GetDataWithinBox starts again at the first point.</summary>
        public void Reset()
        {
            mQuery.Rewind();
        }
    }
}

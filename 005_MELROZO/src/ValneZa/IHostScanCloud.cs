using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>A scan (point cloud) in the host.</summary>
    public interface IHostScanCloud : IHostElement
    {
        string Name { get; }

        bool? IsStructuredScan { get; }

        Point3D GetScannerLocation();

        Units GetUnits();

        string GetSourceFileName();

        List<IHostPointSet> GetPointSets();

        /// <summary>The points inside the box; null when the scan has no box query.</summary>
        PointSetLoaded.Iterator.IRO TryGetPointQueryWithIn(OrientedBoundingBox iBox);
    }
}

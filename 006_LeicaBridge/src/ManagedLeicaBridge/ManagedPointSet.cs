using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;
using LeicaGeosystems.CloudWorx.Engine;
using LeicaGeosystems.CloudWorx.Interface;

namespace ManagedLeicaBridge
{
    /// <summary>One point set of a CloudWorx cloud, read in batches.</summary>
    public class ManagedPointSet : IDisposable
    {
        private CwPointSet mSet;

        internal ManagedPointSet(CwPointSet iSet)
        {
            mSet = iSet;
        }

        /// <summary>The eight corners of the set's bounds; none when the set holds no points.</summary>
        public List<Point3D> GetBoundingBoxPointList()
        {
            var value = new List<Point3D>();
            if (mSet.PointCount > 0)
            {
                CwBox3D box = mSet.Bounds;
                foreach (double x in new[] { box.Min.X, box.Max.X })
                    foreach (double y in new[] { box.Min.Y, box.Max.Y })
                        foreach (double z in new[] { box.Min.Z, box.Max.Z })
                            value.Add(new Point3D(x, y, z));
            }
            return value;
        }

        /// <summary>Appends the next points, at most iMax, to the lists.</summary>
        public void GetData(int iMax, List<Point3D> oLocations, List<Color> oColors, List<float> oIntensities, List<Vector3D> oNormals)
        {
            var points = new List<CwPoint>();
            mSet.TryReadNext(iMax, points);
            ManagedPointCloud.Append(points, oLocations, oColors, oIntensities, oNormals);
        }

        /// <summary>The next GetData starts again at the first point.</summary>
        public void Reset()
        {
            mSet.Rewind();
        }

        public void Dispose()
        {
            mSet.Dispose();
        }
    }
}

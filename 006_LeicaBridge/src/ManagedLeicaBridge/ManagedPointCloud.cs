using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using LeicaGeosystems.CloudWorx.Engine;
using LeicaGeosystems.CloudWorx.Interface;

namespace ManagedLeicaBridge
{
    /// <summary>
    /// Wraps a CloudWorx point cloud (.cwprj) of the CloudWorx engine: its point sets and box queries,
    /// in the cloud's stored units.
    /// </summary>
    public class ManagedPointCloud
    {
        private readonly CwPointCloud mCloud;

        /// <summary>iQueryBoxSideInStoredUnits is the side of the engine's query cells; this engine reads the sets in file order and needs none.</summary>
        public ManagedPointCloud(string iCloudWorxFile, double iQueryBoxSideInStoredUnits)
        {
            mCloud = CwPointCloud.Open(iCloudWorxFile);
            if (mCloud == null)
            {
                throw new ArgumentException("CloudWorx could not open the point cloud " + iCloudWorxFile);
            }
        }

        public List<ManagedPointSet> GetPointSets()
        {
            var value = new List<ManagedPointSet>();
            foreach (CwPointSet set in mCloud.GetPointSets())
            {
                value.Add(new ManagedPointSet(set));
            }
            return value;
        }

        /// <summary>A query of the points inside the box with these eight corners.</summary>
        public ManagedPointCloudQuery CreateBoxQuery(Point3D[] iCorners)
        {
            var corners = new CwDouble3D[iCorners.Length];
            for (int i = 0; i < iCorners.Length; i++)
            {
                corners[i] = new CwDouble3D(iCorners[i].X, iCorners[i].Y, iCorners[i].Z);
            }
            return new ManagedPointCloudQuery(mCloud.CreateBoxQuery(corners));
        }

        /// <summary>Appends the points to the lists, as the managed types.</summary>
        internal static void Append(List<CwPoint> iPoints, List<Point3D> oLocations, List<System.Drawing.Color> oColors, List<float> oIntensities, List<Vector3D> oNormals)
        {
            foreach (CwPoint point in iPoints)
            {
                oLocations.Add(new Point3D(point.Location.X, point.Location.Y, point.Location.Z));
                oColors.Add(System.Drawing.Color.FromArgb(point.R, point.G, point.B));
                oIntensities.Add(point.Intensity);
                oNormals.Add(new Vector3D(point.Normal.X, point.Normal.Y, point.Normal.Z));
            }
        }
    }
}

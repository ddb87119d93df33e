// Point files (.c3dvox voxel batches and the plain-write $Counter$ files) are binary streams of
// ValneZa.MELROZOStream.Output.CreateBinary: the format version (int), the number of points N
// (int), then N points, each as x, y, z (doubles, in the converter's output units), the colour
// (int, System.Drawing.Color.ToArgb) and the normal x, y, z (doubles; 0 0 0 when the scan has none).
// The voxel index (.c3VoxDef) is written by VoxelDefinition.StreamListTo (layout there); the status
// file is the JSON of PointsLoaderJsonDefinitions.PointsLoader.ScanStatusMessages.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace ValneZa.PointsLoader
{
    /// <summary>Writes the point files of the scan converter (PointsLoader.exe).</summary>
    public static partial class PointsWriter
    {
        /// <summary>PointsLoader.exe takes its request as Base64 of the UTF-8 JSON.</summary>
        public static bool ShouldUseBase64JsonString()
        {
            return true;
        }

        /// <summary>Writes the points with their colours and normals (lists of one length); the product is not needed here.</summary>
        public static void WritePoints(
            string iFileName,
            IList<Point3D> iLocations,
            IList<Color> iColors,
            IList<Vector3D> iNormals,
            Product.I iProduct)
        {
            using (SelriLia.MELROZOStream.Output.IRO writer = MELROZOStream.Output.CreateBinary(iFileName))
            {
                writer.WriteInt(iLocations.Count);
                for (int i = 0; i < iLocations.Count; i++)
                {
                    writer.WriteLocation(iLocations[i]);
                    writer.WriteInt(iColors[i].ToArgb());
                    writer.WriteVector(iNormals[i]);
                }
            }
        }
    }
}

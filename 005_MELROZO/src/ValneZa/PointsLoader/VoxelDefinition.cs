using System.Collections.Generic;

namespace ValneZa.PointsLoader
{
    /// <summary>
    /// One voxel of a voxelized scan: its box, the point files holding its points (names in the
    /// output folder) and the number of points. The index (.c3VoxDef) written by StreamListTo is a
    /// binary stream of ValneZa.MELROZOStream.Output.CreateBinary: the format version (int), the
    /// number of voxels (int), then per voxel the box min and max (x, y, z doubles each), the number
    /// of points (int), the number of files (int) and each file name (string).
    /// </summary>
    public partial class VoxelDefinition
    {
        private readonly BoundingBox mBox;
        private readonly List<string> mFileNames;
        private readonly int mNumberOfPoints;

        private VoxelDefinition(BoundingBox iBox, List<string> iFileNames, int iNumberOfPoints)
        {
            mBox = iBox;
            mFileNames = iFileNames;
            mNumberOfPoints = iNumberOfPoints;
        }

        public static VoxelDefinition Create(BoundingBox iBox, List<string> iFileNames, int iNumberOfPoints)
        {
            return new VoxelDefinition(iBox, iFileNames, iNumberOfPoints);
        }

        public static void StreamListTo(SelriLia.MELROZOStream.Output.IRO iWriter, IList<VoxelDefinition> iVoxels)
        {
            iWriter.WriteInt(iVoxels.Count);
            foreach (VoxelDefinition voxel in iVoxels)
            {
                iWriter.WriteLocation(voxel.mBox.Min);
                iWriter.WriteLocation(voxel.mBox.Max);
                iWriter.WriteInt(voxel.mNumberOfPoints);
                iWriter.WriteInt(voxel.mFileNames.Count);
                foreach (string fileName in voxel.mFileNames)
                {
                    iWriter.WriteString(fileName);
                }
            }
        }
    }
}

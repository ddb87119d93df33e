using System.Collections.Generic;

namespace ValneZa.PointsLoaderJsonDefinitions.PointsLoader
{
    /// <summary>
    /// The request PointsLoader.exe takes (JSON, Base64 on the command line). Units are names as
    /// ValneZa.Units.FromName takes them (Meters, Centimeters, Millimeters, Feet, Inches).
    /// </summary>
    public class ScanConversionRequest
    {
        /// <summary>The scan (.rcs) or project (.rcp) and the id of the scan in it (empty: all its points).</summary>
        public string InputFile { get; set; }
        public string ScanId { get; set; }
        public string LogFile { get; set; }
        public string StatusFile { get; set; }
        public string OutputPath { get; set; }
        /// <summary>Voxelize: the index name (name.c3VoxDef); else the point file name with $Counter$.</summary>
        public string OutputFileName { get; set; }
        public bool Voxelize { get; set; }
        public string OutputUnits { get; set; }
        /// <summary>Default: the scan's own units.</summary>
        public string InputUnits { get; set; }
        /// <summary>16 numbers (Matrix3D order, row vectors) applied after the unit conversion; default identity.</summary>
        public List<double> Transform { get; set; }
        /// <summary>Keeps only the scan points p with Min &lt;= FilterBox.Transform(p) &lt;= Max (scan units, as the scan stores them).</summary>
        public RequestBox FilterBox { get; set; }
        /// <summary>Voxelize: the box cut into voxels, in output units; default the box holding the scan's bounds taken through the unit conversion and Transform.</summary>
        public RequestBox VoxelBox { get; set; }
        /// <summary>Plain write: keeps only the points inside this box placed by its Transform (output units).</summary>
        public RequestBox OrientedBox { get; set; }
    }
}

using System.Collections.Generic;

namespace ValneZa.PointsLoaderJsonDefinitions.PointsLoader
{
    /// <summary>A box of a ScanConversionRequest: min and max corners (x, y, z) and an optional transform (16 numbers).</summary>
    public class RequestBox
    {
        public List<double> Min { get; set; }
        public List<double> Max { get; set; }
        public List<double> Transform { get; set; }
    }
}

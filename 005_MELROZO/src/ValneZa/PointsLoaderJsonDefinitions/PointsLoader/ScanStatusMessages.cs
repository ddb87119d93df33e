using System.Collections.Generic;

namespace ValneZa.PointsLoaderJsonDefinitions.PointsLoader
{
    /// <summary>The status file of PointsLoader.exe (JSON): its warnings and errors.</summary>
    public class ScanStatusMessages
    {
        public List<string> Warning { get; set; } = new List<string>();
        public List<string> Error { get; set; } = new List<string>();
    }
}

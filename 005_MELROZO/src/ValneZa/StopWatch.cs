using System.Diagnostics;

namespace ValneZa
{
    /// <summary>Measures a run time.</summary>
    public partial class StopWatch
    {
        private readonly Stopwatch mWatch = new Stopwatch();

        public void Start()
        {
            mWatch.Restart();
        }

        /// <summary>Stops and gives the elapsed time as text; iWriteToDebugLog also writes it to the debug log.</summary>
        public string StopAndReport(bool iWriteToDebugLog)
        {
            mWatch.Stop();
            string report = mWatch.Elapsed.ToString();
            if (iWriteToDebugLog)
            {
                SelriLia.DebugLogger.WriteTo("Run time: " + report);
            }
            return report;
        }

        public double GetElapsedTimeInSeconds()
        {
            return mWatch.Elapsed.TotalSeconds;
        }
    }
}

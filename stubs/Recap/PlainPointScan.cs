// Stand-in for the ReCap SDK (scan .rcs and project .rcp files) that 010's native layer reads.
// It opens a scan in the plain point format described in stubs/README.md, gives its bounds, unit
// name, scanner origin and structured flag, and reads its points one by one. Other stand-ins that
// read the same format (Navisworks, CloudWorx) can reference this library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RecapStandIn
{
    /// <summary>One point of a scan: position, colour (0-255) and normal (zero when the file has none).</summary>
    public struct PlainPoint
    {
        public double X, Y, Z;
        public byte R, G, B;
        public double NX, NY, NZ;
    }

    /// <summary>
    /// The points of one scan id (or of the whole file when the id is null or empty) in a plain point
    /// file. Opening reads the file once for the bounds; lines that do not follow the format are
    /// skipped there and reported by the point reader.
    /// </summary>
    public sealed class PlainPointScan
    {
        public string FileName { get; private set; }
        public string ScanId { get; private set; }
        public string UnitName { get; private set; }
        public bool IsStructured { get; private set; }
        public double[] Origin { get; private set; }
        public double[] Min { get; private set; }
        public double[] Max { get; private set; }
        public long PointCount { get; private set; }
        /// <summary>The ids of the selected scans, in file order, each once.</summary>
        public List<string> ScanIds { get; private set; }
        private byte[] mContents;

        /// <summary>Null when the file cannot be read or holds no scan with this id.</summary>
        public static PlainPointScan Open(string iFileName, string iScanId)
        {
            if (!File.Exists(iFileName))
                return null;
            return Open(new PlainPointScan { FileName = iFileName, ScanId = iScanId });
        }

        /// <summary>The same for a file's contents held in memory.</summary>
        public static PlainPointScan Open(byte[] iContents, string iScanId)
        {
            return iContents == null ? null : Open(new PlainPointScan { mContents = iContents, ScanId = iScanId });
        }

        private static PlainPointScan Open(PlainPointScan scan)
        {
            scan.UnitName = "Meters";
            scan.Min = new double[3];
            scan.Max = new double[3];
            scan.ScanIds = new List<string>();
            bool found = false, allStructured = true;
            using (var reader = scan.OpenPoints())
            {
                PlainPoint p;
                while (reader.TryReadLine(out p, true))
                {
                    if (!reader.LineIsPoint)
                        continue;
                    double[] xyz = { p.X, p.Y, p.Z };
                    for (int i = 0; i < 3; i++)
                    {
                        scan.Min[i] = scan.PointCount == 0 ? xyz[i] : Math.Min(scan.Min[i], xyz[i]);
                        scan.Max[i] = scan.PointCount == 0 ? xyz[i] : Math.Max(scan.Max[i], xyz[i]);
                    }
                    scan.PointCount++;
                }
                foreach (var section in reader.SectionsSeen)
                {
                    found = true;
                    allStructured &= section.Structured;
                    if (!scan.ScanIds.Contains(section.Id))
                        scan.ScanIds.Add(section.Id);
                    if (scan.Origin == null)
                        scan.Origin = section.Origin;
                }
                if (reader.UnitName != null)
                    scan.UnitName = reader.UnitName;
            }
            if (!found)
                return null;
            scan.IsStructured = allStructured;
            return scan;
        }

        /// <summary>A new reader over the points of this scan, from the first.</summary>
        public PointReader OpenPoints()
        {
            return mContents != null ? new PointReader(new StreamReader(new MemoryStream(mContents)), ScanId) : new PointReader(FileName, ScanId);
        }
    }

    /// <summary>Reads the points of one scan id in file order.</summary>
    public sealed class PointReader : IDisposable
    {
        internal class Section
        {
            public string Id;
            public bool Structured;
            public double[] Origin = new double[3];
        }

        private StreamReader mReader;
        private readonly string mScanId;
        private Section mCurrent = new Section { Id = "0" };
        private int mLineNumber;
        internal readonly List<Section> SectionsSeen = new List<Section>();
        internal string UnitName;
        internal bool LineIsPoint;

        public PointReader(string iFileName, string iScanId)
            : this(new StreamReader(iFileName), iScanId)
        {
        }

        internal PointReader(StreamReader iReader, string iScanId)
        {
            mReader = iReader;
            mScanId = iScanId;
        }

        private bool Selected(Section iSection)
        {
            return string.IsNullOrEmpty(mScanId) || iSection.Id == mScanId;
        }

        /// <summary>
        /// The next point of the scan; false at the end of the file. A line that does not follow the
        /// format throws FormatException.
        /// </summary>
        public bool TryReadPoint(out PlainPoint oPoint)
        {
            while (TryReadLine(out oPoint, false))
            {
                if (LineIsPoint)
                    return true;
            }
            return false;
        }

        internal bool TryReadLine(out PlainPoint oPoint, bool iSkipBadLines)
        {
            oPoint = new PlainPoint { R = 255, G = 255, B = 255 };
            LineIsPoint = false;
            string line = mReader == null ? null : mReader.ReadLine();
            if (line == null)
                return false;
            mLineNumber++;
            string[] items = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            double[] v = new double[items.Length];
            int numbers = 0;
            for (int i = 0; i < items.Length; i++)
                if (double.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    numbers++;
            if (items.Length == 0)
                return true;
            if (items.Length == 2 && items[0] == "units")
                UnitName = items[1];
            else if (items.Length == 2 && items[0] == "scan")
                Note(mCurrent = new Section { Id = items[1] });
            else if (items.Length == 1 && items[0] == "structured")
                mCurrent.Structured = true;
            else if (items.Length == 4 && items[0] == "origin" && numbers == 3)
                mCurrent.Origin = new[] { v[1], v[2], v[3] };
            else if (numbers == items.Length && (numbers == 3 || ((numbers == 6 || numbers == 9) && IsColour(v[3]) && IsColour(v[4]) && IsColour(v[5]))))
            {
                if (!Selected(mCurrent))
                    return true;
                Note(mCurrent);
                oPoint.X = v[0]; oPoint.Y = v[1]; oPoint.Z = v[2];
                if (numbers >= 6)
                {
                    oPoint.R = (byte)v[3]; oPoint.G = (byte)v[4]; oPoint.B = (byte)v[5];
                }
                if (numbers == 9)
                {
                    oPoint.NX = v[6]; oPoint.NY = v[7]; oPoint.NZ = v[8];
                }
                LineIsPoint = true;
            }
            else if (!iSkipBadLines)
                throw new FormatException("line " + mLineNumber + ": not a line of the plain point format");
            return true;
        }

        private static bool IsColour(double iValue)
        {
            return iValue >= 0 && iValue <= 255;
        }

        private void Note(Section iSection)
        {
            if (Selected(iSection) && !SectionsSeen.Contains(iSection))
                SectionsSeen.Add(iSection);
        }

        public void Dispose()
        {
            if (mReader != null)
                mReader.Dispose();
            mReader = null;
        }
    }
}

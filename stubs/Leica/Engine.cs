// Stand-in for the Leica CloudWorx point cloud engine that 006's ManagedLeicaBridge wraps: opens a .cwprj
// point cloud (plain point format, see stubs/README.md; read through the ReCap stand-in's reader), gives
// one point set per scan id with its bounds, reads a set's points in batches, and answers box queries:
// the points of every set inside the convex box spanned by eight corners (in any order). Coordinates are
// the file's, in its stored units. The format has no intensities: they are 0.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LeicaGeosystems.CloudWorx.Interface;
using RecapStandIn;

namespace LeicaGeosystems.CloudWorx.Engine
{
    public struct CwPoint
    {
        public CwDouble3D Location;
        public byte R, G, B;
        public float Intensity;
        public CwDouble3D Normal;
    }

    public static class CwEngine
    {
        /// <summary>Loads the engine and its reader; throws when a library of it is missing.</summary>
        public static bool Initialize()
        {
            RuntimeHelpers.RunClassConstructor(typeof(PlainPointScan).TypeHandle);
            return true;
        }
    }

    public sealed class CwPointCloud
    {
        private readonly string mFileName;
        private readonly List<string> mScanIds;

        private CwPointCloud(string iFileName, List<string> iScanIds)
        {
            mFileName = iFileName;
            mScanIds = iScanIds;
        }

        /// <summary>Null when the file is missing or holds no scan.</summary>
        public static CwPointCloud Open(string iFileName)
        {
            PlainPointScan all = PlainPointScan.Open(iFileName, null);
            return all == null ? null : new CwPointCloud(iFileName, all.ScanIds);
        }

        public List<CwPointSet> GetPointSets()
        {
            var sets = new List<CwPointSet>();
            foreach (string id in mScanIds)
                sets.Add(new CwPointSet(PlainPointScan.Open(mFileName, id)));
            return sets;
        }

        public CwBoxQuery CreateBoxQuery(CwDouble3D[] iCorners)
        {
            return new CwBoxQuery(GetPointSets(), iCorners);
        }
    }

    /// <summary>The points of one scan, read in file order.</summary>
    public sealed class CwPointSet : IDisposable
    {
        private PlainPointScan mScan;
        private PointReader mReader;
        private bool mAtEnd;

        internal CwPointSet(PlainPointScan iScan)
        {
            mScan = iScan;
        }

        public long PointCount
        {
            get { return mScan.PointCount; }
        }

        public CwBox3D Bounds
        {
            get { return new CwBox3D { Min = new CwDouble3D(mScan.Min[0], mScan.Min[1], mScan.Min[2]), Max = new CwDouble3D(mScan.Max[0], mScan.Max[1], mScan.Max[2]) }; }
        }

        /// <summary>Appends the next points, at most iMax; false when there are none left.</summary>
        public bool TryReadNext(int iMax, List<CwPoint> oPoints)
        {
            int read = 0;
            PlainPoint p;
            while (read < iMax && !mAtEnd)
            {
                if (mReader == null)
                    mReader = mScan.OpenPoints();
                if (mReader.TryReadPoint(out p))
                {
                    oPoints.Add(new CwPoint { Location = new CwDouble3D(p.X, p.Y, p.Z), R = p.R, G = p.G, B = p.B, Normal = new CwDouble3D(p.NX, p.NY, p.NZ) });
                    read++;
                }
                else
                {
                    mAtEnd = true;
                    Close();
                }
            }
            return read > 0;
        }

        /// <summary>The next read starts again at the first point.</summary>
        public void Rewind()
        {
            Close();
            mAtEnd = false;
        }

        public void Dispose()
        {
            Close();
            mAtEnd = true;
        }

        private void Close()
        {
            if (mReader != null)
                mReader.Dispose();
            mReader = null;
        }
    }

    /// <summary>The points of all sets inside a box, set after set.</summary>
    public sealed class CwBoxQuery
    {
        private readonly List<CwPointSet> mSets;
        private readonly List<double[]> mFaces = new List<double[]>();
        private readonly double mTolerance;
        private int mSet;

        internal CwBoxQuery(List<CwPointSet> iSets, CwDouble3D[] iCorners)
        {
            mSets = iSets;
            // Every plane through three corners with all corners on one side bounds the box: a point is
            // inside when it is on that side of each (within a small tolerance).
            double size = 0;
            foreach (var c in iCorners)
                size = Math.Max(size, Math.Max(Math.Abs(c.X), Math.Max(Math.Abs(c.Y), Math.Abs(c.Z))));
            double tolerance = mTolerance = 1e-9 * Math.Max(1, size);
            for (int i = 0; i < iCorners.Length; i++)
                for (int j = i + 1; j < iCorners.Length; j++)
                    for (int k = j + 1; k < iCorners.Length; k++)
                    {
                        CwDouble3D a = iCorners[i], b = iCorners[j], c = iCorners[k];
                        double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                        double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                        double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                        if (length <= tolerance * tolerance)
                            continue;
                        double[] face = { nx / length, ny / length, nz / length, -(nx * a.X + ny * a.Y + nz * a.Z) / length };
                        bool below = true, above = true;
                        foreach (var corner in iCorners)
                        {
                            double d = Distance(face, corner);
                            below &= d <= tolerance;
                            above &= d >= -tolerance;
                        }
                        if (below)
                            mFaces.Add(face);
                        else if (above)
                            mFaces.Add(new[] { -face[0], -face[1], -face[2], -face[3] });
                    }
        }

        private static double Distance(double[] iFace, CwDouble3D iPoint)
        {
            return iFace[0] * iPoint.X + iFace[1] * iPoint.Y + iFace[2] * iPoint.Z + iFace[3];
        }

        private bool Contains(CwDouble3D iPoint)
        {
            foreach (double[] face in mFaces)
                if (Distance(face, iPoint) > mTolerance)
                    return false;
            return mFaces.Count > 0;
        }

        /// <summary>Appends the next points inside the box, at most iMax; false when there are none left.</summary>
        public bool TryReadNext(int iMax, List<CwPoint> oPoints)
        {
            int read = 0;
            var batch = new List<CwPoint>();
            while (read < iMax && mSet < mSets.Count)
            {
                batch.Clear();
                if (!mSets[mSet].TryReadNext(1, batch))
                {
                    mSet++;
                    continue;
                }
                if (Contains(batch[0].Location))
                {
                    oPoints.Add(batch[0]);
                    read++;
                }
            }
            return read > 0;
        }

        /// <summary>The next read starts again at the first point.</summary>
        public void Rewind()
        {
            foreach (var set in mSets)
                set.Rewind();
            mSet = 0;
        }
    }
}

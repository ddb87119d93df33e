using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using ManagedPointsLoader;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource;

namespace NavisWorksServices
{
    /// <summary>
    /// The ReCap importer: registered with the importer manager, it has the host's factory make the
    /// ReCap binder (HostElementImporterBinderRecap) around a creator whose point-set getter reads
    /// the scan file through the ReCap reader (ManagedPointsLoader).
    /// </summary>
    public static class HostElementImporterRecap
    {
        private static readonly Concrete sSingleton = new Concrete();

        /// <summary>Registers the importer; the manager keeps it once however often this is called.</summary>
        public static void Initialize()
        {
            ValneZa.HostElementImporter.Manager.Register(sSingleton);
        }

        private class Concrete : ValneZa.HostElementImporter.Base
        {
            protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateBinder(ValneZa.HostElementImporter.Factory.IRO iFactory)
            {
                return iFactory.CreateRecapScan(new Creator());
            }
        }

        private class Creator : ValneZa.HostElementImporter.Binding.DataSource.RecapSignature.Base
        {
            /// <summary>
            /// Null when the file holds no readable scan. The points are in the file's coordinates,
            /// which the point transform takes into the host's (its units included).
            /// </summary>
            protected override PointSetGetter.I vCreatePointSetGetter(string iFileName, Units iUnits, Matrix3D iPointTransform)
            {
                ManagedRecapScan scan = ManagedRecapScan.CreateScan(iFileName, null);
                return scan.IsNotNull() ? new Getter(scan, iPointTransform) : null;
            }
        }

        /// <summary>All the file's points as one point set; a box query keeps the points inside the box.</summary>
        private class Getter : PointSetGetter.Base
        {
            private const int BATCH_SIZE = 100000;
            private readonly ManagedRecapScan mScan;
            private readonly Matrix3D mPointTransform;

            public Getter(ManagedRecapScan iScan, Matrix3D iPointTransform)
            {
                mScan = iScan;
                mPointTransform = iPointTransform;
            }

            protected override List<IHostPointSet> vGetPointSets()
            {
                List<Point3D> corners = mScan.GetBoundingBox().GetCornerPoints().Select(mPointTransform.Transform).ToList();
                var box = new BoundingBox(new Point3D(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)),
                    new Point3D(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)));
                return new List<IHostPointSet> { new PointSet(this, box) };
            }

            protected override PointSetLoaded.Iterator.IRO vTryGetPointQueryWithIn(OrientedBoundingBox obb)
            {
                return PointSetLoaded.Iterator.CreateSimple(Read(null, obb));
            }

            protected override Point3D vGetScannerLocation()
            {
                return mPointTransform.Transform(mScan.GetScannerLocation());
            }

            protected override bool? vIsScanStructured()
            {
                return mScan.IsAStructuredScan();
            }

            /// <summary>The points (in the host's coordinates) inside iWithin, all when it is null; reading stops at a corrupt batch.</summary>
            internal PointSetLoaded Read(BoundingBox iBox, OrientedBoundingBox iWithin)
            {
                var builder = new PointSetLoaded.Builder(iBox);
                builder.SetTransformationMatrix(mPointTransform);
                using (PointBatchIterator iterator = ManagedRecapReader.CreatePointIterator(mScan, null, BATCH_SIZE))
                {
                    while (iterator.IsOpen())
                    {
                        using (ManagedPointNodeCollection batch = iterator.GetNextBatch())
                        {
                            if (batch == null)
                            {
                                break;
                            }
                            IList<Point3D> locations = batch.GetLocations();
                            IList<System.Drawing.Color> colors = batch.GetColors();
                            IList<Vector3D> normals = batch.GetNormals();
                            for (int i = 0; i < locations.Count; i++)
                            {
                                if (iWithin == null || iWithin.Contains(mPointTransform.Transform(locations[i])))
                                {
                                    builder.AddPoint(locations[i], colors[i], normals[i]);
                                }
                            }
                        }
                    }
                }
                return builder.Create();
            }
        }

        private class PointSet : HostPointSetBase
        {
            private readonly Getter mGetter;

            public PointSet(Getter iGetter, BoundingBox iBoundingBox) : base(iBoundingBox)
            {
                mGetter = iGetter;
            }

            protected override PointSetLoaded.Iterator.IRO vGetPointSetLoaded()
            {
                return PointSetLoaded.Iterator.CreateSimple(mGetter.Read(BoundingBox, null));
            }
        }
    }
}

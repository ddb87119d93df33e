/*
 * Keeps track of points that fall outside a bounding box and raises a contract failure at the end
 * of a read when they reach a tenth of the points read. Error is an immutable record of one point
 * and its box. The ErrorManager singleton keeps a running count, fed by
 * IncreasePointsOutsideBoundingBoxCount, and only the last Error passed to ReportError.
 * ReportErrorIfNecessary is called once per read with the total number of points. Whenever the
 * count is non-zero, ReportError must have been called before that, because the failure message
 * reads the last stored error.
 */
using System.Windows.Media.Media3D;
using SelriLia;
using ValneZa;

namespace PointsLoader
{
    public static class PointsOutsideBoundingBox
    {
        public static class Error
        {
            public interface IRO
            {
                Point3D GetPointInfo();
                BoundingBox GetBoxInfo();
            }

            public interface I : IRO
            {
            }


            /// <summary>
            /// Both values are set only in the constructor and are returned unchanged.
            /// </summary>
            private class Concrete : I, IRO
            {
                private Point3D mPoint;
                private BoundingBox mBoundingBox;

                public Concrete(Point3D iPoint ,BoundingBox iBoundingBox)
                {
                    mPoint = iPoint;
                    mBoundingBox = iBoundingBox;
                }

                public Point3D GetPointInfo()
                {
                    return mPoint;
                }

                public BoundingBox GetBoxInfo()
                {
                    return mBoundingBox;
                }
            }


            public static I Create(Point3D iPoint, BoundingBox iBoundingBox)
            {
                return new Concrete(iPoint, iBoundingBox);
            }
        }


        /// <summary>
        /// Process-wide singleton; the count is reset after each read's report, so each read is
        /// measured on its own.
        /// </summary>
        public static class ErrorManager
        {
            public interface IRO
            {
            }


            public interface I : IRO
            {
                void ReportError(Error.IRO iErrorInfo);
                void ReportErrorIfNecessary(int numberOfPoints);
                void IncreasePointsOutsideBoundingBoxCount();
            }


            /// <summary>
            /// Created on the first GetSingleton call and kept for the rest of the process.
            /// </summary>
            private static I sManagerSingleton;

            private static void Initialize()
            {
                if (sManagerSingleton == null)
                {
                    sManagerSingleton = new Concrete();
                }
            }

            public static I GetSingleton()
            {
                Initialize();
                return sManagerSingleton;
            }

            private class Concrete : I, IRO
            {
                /// <summary>
                /// Points counted since the last ReportErrorIfNecessary; set back to zero there.
                /// </summary>
                private int mNumberOfPointsOutsideBoundingBox;

                /// <summary>
                /// Only the most recent error is kept, because each ReportError overwrites it. It
                /// is not cleared when the count is reset.
                /// </summary>
                private Error.IRO mLastPointOutsideBoundingBoxError;

                public Concrete()
                {
                }

                public void ReportError(Error.IRO iErrorInfo)
                {
                    mLastPointOutsideBoundingBoxError = iErrorInfo;               
                }

                /// <summary>
                /// Example: 150 outside out of 1000 gives 0.15, which reaches 0.1 and fails; 99 out
                /// of 1000 gives 0.099 and passes. The test is inclusive, so exactly 100 out of
                /// 1000 also fails. A total of zero or less skips the division, but the count is
                /// still reset.
                /// </summary>
                public void ReportErrorIfNecessary(int numberOfPoints)
                {
                    if (0 < numberOfPoints)
                    {
                        ErrorManager.GetSingleton();
                        double ratio = ((double)mNumberOfPointsOutsideBoundingBox / (double)numberOfPoints);
                        if (.1 <= ratio)
                        {
                            Point3D point = mLastPointOutsideBoundingBoxError.GetPointInfo();
                            BoundingBox box = mLastPointOutsideBoundingBoxError.GetBoxInfo();

                            System.Text.StringBuilder sb = new System.Text.StringBuilder();

                            sb.Append("More than 10% of the points falling outside of the bounding box: ");
                            sb.Append("Last point falling outside of bounding box: " + point.ToString());
                            sb.Append("  Bounding box Min: " + box.Min.ToString());
                            sb.Append("  Bounding box Max: " + box.Max.ToString() );
                            CONTRACTS.Fail(sb.ToString());
                          
                        }
                    }
                    mNumberOfPointsOutsideBoundingBox = 0;
                }

                public void IncreasePointsOutsideBoundingBoxCount()
                {
                    mNumberOfPointsOutsideBoundingBox++;
                }
            }
        }

    }
}

/*
 * Reads one scan, opened by ManagedRecapScan when the reader is created. IsNotNull reports whether
 * the scan is open. Read pulls filtered points in batches of at most BATCH_SIZE, wraps each batch
 * as a PointNodeCollection with unit conversion and transform applied, and passes it to the
 * handler. It then closes the handler, runs the outside-box check over the total points read and
 * logs throughput. Dispose releases the scan, after which IsNotNull returns false.
 */
using System;
using System.Text;
using ManagedPointsLoader;
using ValneZa;

namespace PointsLoader
{
    public static class Recap
    {
        public static class Reader
        {
            private class Concrete : I, IRO, IDisposable
            {
                private const int BATCH_SIZE = 1000000;
                private ManagedRecapScan mScan;

                /// <summary>
                /// The scan may come back null; callers are expected to check IsNotNull before
                /// using the other members.
                /// </summary>
                public Concrete(string iInputFileName, string iScanSourceFileId)
                {
                    mScan = ManagedRecapScan.CreateScan(iInputFileName, iScanSourceFileId);
                }

                public BoundingBox GetBoundingBox()
                {
                    return mScan.GetBoundingBox();
                }

                /// <summary>
                /// False both when the scan was never created and after Dispose has set mScan to
                /// null.
                /// </summary>
                public bool IsNotNull()
                {
                    if(mScan == null)
                    {
                        return false;
                    }

                    return mScan.IsNotNull();
                }

                public void Read(
                    ManagedFilterBase iFilter,
                    Units iInputUnits,
                    Units iOutputUnits,
                    PointNodeHandler.I ioWriter,
                    System.Windows.Media.Media3D.Matrix3D iTransform)
                {
                    PointBatchIterator iterator = ManagedRecapReader.CreatePointIterator(mScan, iFilter, BATCH_SIZE);

                    StopWatch stopWatch = new StopWatch();
                    stopWatch.Start();

                    int numberOfPointsRead = 0;

                    while (iterator.IsOpen())
                    {
                        // The managed batch is disposed at the end of each pass, but the wrapped
                        // collection still reads colors and normals from it. So the handler has to
                        // use those inside Handle and not keep the collection for later.
                        using (ManagedPointNodeCollection pointNodeCollection = iterator.GetNextBatch())
                        {
                            // A null batch is treated as a corrupt file: logging, an error status
                            // entry and an exit from the loop. Points read so far still count, and
                            // Close still runs.
                            if (pointNodeCollection == null)
                            {
                                Logger.WriteToLog("Scan file is corrupted. Abort...");
                                StatusMessageBuilder.AddToMessage(StatusMessageBuilder.ERROR_MESSAGE_TYPE, "scan file corrupted");
                                break;
                            }

                            PointNodeCollection.I pointCollection = PointNodeCollection.Create(
                                pointNodeCollection,
                                iTransform,
                                iInputUnits,
                                iOutputUnits);

                            ioWriter.Handle(pointCollection);

                            // Counts the transformed locations of each batch; this total is the
                            // denominator for the outside-box ratio.
                            numberOfPointsRead += pointCollection.GetLocations().Count;
                        }
                    }

                    // Called exactly once, after the loop, whether it ended normally or on a
                    // corrupt batch.
                    ioWriter.Close();

                    string runTimeString = stopWatch.StopAndReport(false);
                    double durationInSeconds = stopWatch.GetElapsedTimeInSeconds();
                    // Example: 2,000,000 points in 4 seconds gives 500,000 points per second. The
                    // division is done in double, so zero elapsed time does not throw.
                    double pointsPerSecond = numberOfPointsRead / durationInSeconds;

                    PointsOutsideBoundingBox.ErrorManager.GetSingleton().ReportErrorIfNecessary(numberOfPointsRead);

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Run Time: " + runTimeString);
                    sb.AppendLine("Points per second:" + pointsPerSecond.ToString("N0"));
                    Logger.WriteToLog(sb.ToString());
                }

                #region IDisposable Support

                /// <summary>
                /// Makes Dispose idempotent; later calls do nothing.
                /// </summary>
                private bool disposedValue = false;

                /// <summary>
                /// The disposing flag is not read; the scan is released and cleared either way.
                /// </summary>
                protected virtual void Dispose(bool disposing)
                {
                    if (!disposedValue)
                    {
                        if (mScan != null)
                        {
                            mScan.Dispose();
                            mScan = null;
                        }

                        disposedValue = true;
                    }
                }
              
                // This code added to correctly implement the disposable pattern.
                public void Dispose()
                {
                    // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
                    Dispose(true);
                }
                #endregion

                /// <summary>
                /// Needs an open scan; call it only after IsNotNull returns true.
                /// </summary>
                public string GetUnitTypeInMELROZOName()
                {
                    return mScan.GetUnitTypeInMELROZOName();
                }

                public bool IsAStructuredScan()
                {
                    return mScan.IsAStructuredScan();
                }
            }

            public interface IRO : IDisposable
            {
                BoundingBox GetBoundingBox();

                bool IsNotNull();
            }

            public interface I : IRO, IDisposable
            {
                void Read(
                    ManagedFilterBase filter,
                    Units iInputUnits,
                    Units iOutputUnits,
                    PointNodeHandler.I writer,
                    System.Windows.Media.Media3D.Matrix3D iTransform);

                string GetUnitTypeInMELROZOName();
                bool IsAStructuredScan();
            }


            /// <summary>
            /// Opens the scan at once; dispose the returned reader to release it.
            /// </summary>
            public static I Create(
                string iInputFileName, 
                string iScanSourceFileId)
            {
                return new Concrete(iInputFileName, iScanSourceFileId);
            }
        }
    }
}

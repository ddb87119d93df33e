/*
 * Routes streams of point collections, each point a location, color and normal, to files on disk
 * in one of two ways. The Writer handler either writes each incoming collection straight to its
 * own counter-numbered file or, once an oriented box is set, keeps only the points inside that box
 * and accumulates them until more than 260,000 are held, then writes them as one file and flushes
 * any remainder on close. The Voxelizer handler divides a bounding box into a grid of roughly 2 m
 * cells and buffers points per cell, spilling cells to numbered batch files as memory counts grow.
 * On close it flushes every cell, then writes one definition file describing each cell's box,
 * files and total point count; points outside the grid are counted and reported instead of stored.
 */
namespace PointsLoader {
  using System;
  using System.Linq;
  using System.IO;
  using System.Collections.Generic;

  using Math = System.Math;

  using System.Windows.Media.Media3D;
  using System.Drawing;
  
  using ValneZa;
  using CONTRACTS = SelriLia.CONTRACTS;
  using VoxelDefinition = ValneZa.PointsLoader.VoxelDefinition;

  public static class Verity {
    public static partial class Writer {
      public interface IRO { }
      /// <summary>
      /// Writer contract: besides being a point node handler, it can write collections directly,
      /// take an optional box filter, and be closed to push out buffered points.
      /// </summary>
      public interface I : IRO, PointNodeHandler.I {
        /**Close and empty out any points;
        */
        void Close();
        void Write(PointNodeCollection.IRO iPointCollection);
        void AddBoundingBoxToFilter(OrientedBoundingBox obb);
      }

      /// <summary>
      /// The output path is the folder and the template must carry the file counter macro; each
      /// file written replaces that macro with the current counter value.
      /// </summary>
      public static I Create(string iOutputPath, string iOutputNameTemplate) {
        return new Concrete(iOutputPath, iOutputNameTemplate);
      }

      /// <summary>
      /// Writer implementation. Without a box filter it writes one file per Write call; with one it
      /// buffers filtered points in mInternalCollection across calls.
      /// </summary>
      class Concrete : PointNodeHandler.Base, I {
        string mOutputNameTemplate;
        string mOutputPath;
        /// <summary>
        /// Counter for file names: starts at 0 and goes up by one after each file handed to
        /// PointNodeCollection.WriteToFile, so the first file gets "0", the next "1".
        /// </summary>
        int mCounter;
        /// <summary>
        /// Filter box; null means no filtering. Setting it changes the behavior of every later
        /// Write, not of points already written.
        /// </summary>
        OrientedBoundingBox mOBB;

        /// <summary>
        /// Buffered points that passed the box filter, or null when nothing is pending. It may be
        /// the very collection built by one filter pass, adopted rather than copied.
        /// </summary>
        PointNodeCollection.I mInternalCollection;
        /// <summary>
        /// Flush threshold for the filtered path; a file is written only when the buffer strictly
        /// exceeds this count, so a file can hold far more if one incoming batch is large.
        /// </summary>
        static int sMaxPointsToPutInFile = 260000;

        public Concrete(string iOutPutPath, string iOutputNameTemplate) {
          mOutputNameTemplate = iOutputNameTemplate;
          mOutputPath = iOutPutPath;
        }

        /// <summary>
        /// Close forces out whatever the filter path still buffers, even a handful of points; with
        /// no filter set the buffer is null and nothing happens.
        /// </summary>
        override protected void vClose() {
          FlushIfNeeded(true);
        }
        /// <summary>
        /// Chooses the path per call, so a box added between calls only affects collections written
        /// after it.
        /// </summary>
        public void Write(PointNodeCollection.IRO iPointCollection) {
          if(mOBB == null) {
            WriteToFile(iPointCollection);
          } else {
            ProcessCollectionUsingOBB(iPointCollection);
          }
        }

        /// <summary>
        /// Builds the target name from the template and counter; the counter only advances when a
        /// non-empty name was produced and the write was issued.
        /// </summary>
        void WriteToFile(PointNodeCollection.IRO iPointCollection) {
          string filename = GetFileNameToWriteTo();
          if(String.IsNullOrEmpty(filename) == false) {
            PointNodeCollection.WriteToFile(iPointCollection, Path.Combine(mOutputPath, filename));
            mCounter++;
          } else {
            CONTRACTS.Fail("empty filename");
          }
        }

        /// <summary>
        /// Walks the three parallel lists by the location count, so colors and normals are expected
        /// to have at least as many entries as locations. The filtered collection is created lazily
        /// on the first point inside the box; if no point passes, null is passed on and only the
        /// flush check runs.
        /// </summary>
        void ProcessCollectionUsingOBB(PointNodeCollection.IRO iPointCollection) {
          IList<Point3D> locations = iPointCollection.GetLocations();
          IList<System.Drawing.Color> colors = iPointCollection.GetColors();
          IList<Vector3D> normals = iPointCollection.GetNormals();

          int size = locations.Count;

          PointNodeCollection.I filteredCollection = null;
          for(int i = 0; i < size; i++) {
            Point3D loc = locations[i];
            if(mOBB.Contains(loc) == true) {
              if(filteredCollection == null) {
                filteredCollection = PointNodeCollection.CreateEmpty();
              }
              Color c = colors[i];
              Vector3D n = normals[i];
              filteredCollection.Add(ref loc, ref c, ref n);
            }
          }
          AddToInternalCollectionAndFlushToDiskIfNeeded(filteredCollection);
        }

        /// <summary>
        /// Null or empty filter results are skipped, but the flush check still runs each time, so a
        /// big buffer gets written even on a call that added nothing.
        /// </summary>
        void AddToInternalCollectionAndFlushToDiskIfNeeded(PointNodeCollection.I filteredCollection) {
          if(filteredCollection != null) {
            if(filteredCollection.GetSize() > 0) {
              if(mInternalCollection == null) {
                mInternalCollection = filteredCollection;
              } else {
                // Appends the new points into the buffer; the first non-empty result became the
                // buffer itself above.
                mInternalCollection.Add(filteredCollection);
              }
            }
          }
          FlushIfNeeded();
        }

        /// <summary>
        /// A null argument counts as no force. Forced flushes write any non-empty buffer; otherwise
        /// the buffer is written only above sMaxPointsToPutInFile, e.g. 250,000 buffered then
        /// 20,000 added gives 270,000 and triggers a file, while 255,000 stays in memory.
        /// </summary>
        void FlushIfNeeded(bool? iForceFlush = null) {
          bool forceFlush = false;
          if(iForceFlush != null) {
            forceFlush = (bool)iForceFlush;
          }

          if(mInternalCollection != null) {
            int numberOfPointsInCollection = mInternalCollection.GetSize();
            if(numberOfPointsInCollection > 0) {
              bool okToWrite = false;
              if(forceFlush) {
                okToWrite = true;
              } else {
                if(numberOfPointsInCollection > sMaxPointsToPutInFile) {
                  okToWrite = true;
                } else {
                  CONTRACTS.Assert(okToWrite == false, "do not write");
                }
              }
              if(okToWrite) {
                WriteToFile(mInternalCollection);
                // Dropping the buffer after writing means the next filtered point starts a new
                // collection and the next file gets the advanced counter.
                mInternalCollection = null;
              } else {
                CONTRACTS.Assert(mInternalCollection.GetSize() < sMaxPointsToPutInFile, "must be smaller");
              }
            }
          }
        }

        /// <summary>
        /// Replaces the counter macro with mCounter as text; if the template has no such macro the
        /// template itself is returned unchanged after the contract failure.
        /// </summary>
        string GetFileNameToWriteTo() {
          string toReturn;
          if(FilenameWithMacros.TryReplaceFileCounterMacro(mOutputNameTemplate, mCounter.ToString(), out toReturn) == true) {
            return toReturn;
          } else {
            CONTRACTS.Fail("macro was not replaced");
            return mOutputNameTemplate;
          }
        }

        public void AddBoundingBoxToFilter(OrientedBoundingBox obb) {
          mOBB = obb;
        }

        /// <summary>
        /// Handler entry point: every collection delivered to this handler goes through the same
        /// Write logic as direct calls.
        /// </summary>
        protected override void vHandle(PointNodeCollection.I pointCollection) {
          Write(pointCollection);
        }
      }

      /// <summary>
      /// Factory for a handler that sorts points into a grid of cell files inside a given box. The
      /// box may be in different units than the incoming points; both unit choices are passed
      /// through to the manager.
      /// </summary>
      public static class Voxelizer {
        public static PointNodeHandler.I Create(string iOutPutPath
          , string iFileName
          , Units iIncomingPointsAreIn
          , BoundingBox iBoxToVoxelizeFrom, Units iBoxUnits) {
          return new Concrete(iOutPutPath
            , iFileName
            , iIncomingPointsAreIn
            , iBoxToVoxelizeFrom
            , iBoxUnits
            );
        }

        /// <summary>
        /// Voxelizer handler. It forwards each point to the VoxelManager one at a time and, on
        /// close, finalizes files in a fixed order.
        /// </summary>
        class Concrete : PointNodeHandler.Base {
          /// <summary>
          /// Name of the definition file written on close; it is also the base from which every
          /// cell's batch file names are generated.
          /// </summary>
          string mFileName;
          VoxelManager.I mVoxelManager;
          string mOutputPath;

          public Concrete(string iOutPutPath
              , string iFileName
              , Units iIncomingPointsAreIn
              , BoundingBox iBoxToVoxelizeFrom, Units iBoxUnits) {
            mFileName = iFileName;
            mOutputPath = iOutPutPath;
            VoxelManager.VoxelFilenameTemplate voxelFilenameTemplate = new VoxelManager.VoxelFilenameTemplate(mOutputPath, mFileName);          
            mVoxelManager = VoxelManager.Create(iIncomingPointsAreIn
              , iBoxToVoxelizeFrom
              , iBoxUnits
              , voxelFilenameTemplate
              );
          }

          /// <summary>
          /// Order matters: cells only report a definition once they have written at least one
          /// file, so flushing all cells first makes every cell holding points appear in the
          /// definition file.
          /// </summary>
          protected override void vClose() {
            FlushAllVoxels();
            WriteVoxelizationFile();
          }

          /// <summary>
          /// Unpacks the collection into parallel lists and stores point by point, since each point
          /// may land in a different cell.
          /// </summary>
          protected override void vHandle(PointNodeCollection.I pointCollection) {
            int size = pointCollection.GetSize();
            IList<Point3D> locations = pointCollection.GetLocations();
            IList<System.Drawing.Color> colors = pointCollection.GetColors();
            IList<Vector3D> normals = pointCollection.GetNormals();
            for(int i = 0; i < size; i++) {
              Point3D loc = locations[i];
              Color c = colors[i];
              Vector3D n = normals[i];
              Store(ref loc, ref c, ref n);
            }
          }

          /// <summary>
          /// Writes a binary stream of cell definitions to output path plus file name; if no cell
          /// ever wrote a file, no definition file is created at all.
          /// </summary>
          void WriteVoxelizationFile() {
            IList<VoxelDefinition> list = mVoxelManager.GetListOfVoxelDefinitions();
            if(list.Count > 0) {
              using(SelriLia.MELROZOStream.Output.IRO voxDef = ValneZa.MELROZOStream.Output.CreateBinary(Path.Combine(mOutputPath, mFileName))) {
                VoxelDefinition.StreamListTo(voxDef, list);
              }
            }
          }

          void FlushAllVoxels() {
            mVoxelManager.FlushAllVoxelsToDisk();
          }
          
          void Store(ref Point3D point3D, ref Color color, ref Vector3D vector3D) {
            mVoxelManager.Store(ref point3D, ref color, ref vector3D);
          }
        }

        public static partial class VoxelManager {
          public interface IRO { }
          public interface I : IRO {
            void Store(ref Point3D point3D, ref Color color, ref Vector3D vector3D);
            void FlushAllVoxelsToDisk();
            IList<VoxelDefinition> GetListOfVoxelDefinitions();
          }

          /// <summary>
          /// The box is given in iBoxUnits while points arrive in iIncomingPointsAreIn; the manager
          /// converts the grid edges into point units once at construction.
          /// </summary>
          public static I Create(Units iIncomingPointsAreIn, BoundingBox iBoxToMakeSubVoxelsFrom, Units iBoxUnits, VoxelFilenameTemplate iTemplate) {
            return new Concrete(iIncomingPointsAreIn, iBoxToMakeSubVoxelsFrom, iBoxUnits, iTemplate);
          }

          /// <summary>
          /// Holds one AxisIndexer per axis and a sparse nested dictionary of cells keyed by the x,
          /// y and z bin indices.
          /// </summary>
          class Concrete : I {
            /// <summary>
            /// Target cell edge length; the actual bin width per axis is the box extent divided by
            /// a rounded bin count, so it is only near 2 m.
            /// </summary>
            static Length sDefaultLengthOfVoxelSize = new Length(2, Units.Meters());
            BoundingBox mOriginalBox;
            readonly Units mBoxUnits;
            readonly Units mIncomingPointUnits;

            AxisIndexer[] mAxisIndexers = new AxisIndexer[3];
            /// <summary>
            /// Sparse map: first key is the x bin, then y, then z. Levels exist only for cells that
            /// have received a point.
            /// </summary>
            Dictionary<int, Dictionary<int, Dictionary<int, Voxel>>> mVoxels = new Dictionary<int, Dictionary<int, Dictionary<int, Voxel>>>();

            /// <summary>
            /// Every this many stored points the manager checks all cells for flushing.
            /// </summary>
            const int MAXIMUM_NUMBER_OF_POINTS_TO_PROCESS_BEFORE_FLUSHING = 1000000;
            /// <summary>
            /// A cell holding at least this many points in memory is flushed during a check.
            /// </summary>
            const int MAXIMUM_NUMBER_OF_POINTS_A_VOXEL_CAN_HAVE_BEFORE_FLUSHING = 1000000;
            /// <summary>
            /// Cap on the total buffered across all cells after per-cell flushing; above it, the
            /// largest cells are flushed until the excess is cleared.
            /// </summary>
            const int MAXIMUM_NUMBER_OF_POINTS_ALLOWED_IN_MEMORY = 20000000;
            int mPointsProcessedSinceLastFlush;
            int mTotalPointsProcessed;

            VoxelFilenameTemplate mFilenameTemplate;

            public Concrete(Units iIncomingPointsAreIn, BoundingBox iBoxToMakeSubVoxelsFrom, Units iBoxUnits, VoxelFilenameTemplate iFilenameTemplate) {
              mIncomingPointUnits = iIncomingPointsAreIn;
              // The box is slightly enlarged before the grid is built so points lying on its faces
              // still fall inside.
              mOriginalBox = ModifyBox(iBoxToMakeSubVoxelsFrom);
              mBoxUnits = iBoxUnits;
              mFilenameTemplate = iFilenameTemplate;

              CreateVoxelStructure();
            }

            /// <summary>
            /// Grows the box by 0.01% of its largest absolute center coordinate on every side. For
            /// a center at (5000, 200, 10) the growth is 0.5; a box centered at the origin is not
            /// grown.
            /// </summary>
            static BoundingBox ModifyBox(BoundingBox boundingBoxForVoxel) {
              double maxValue = 0;
              foreach(double coordinate in boundingBoxForVoxel.GetCenter().GetArrayOfValues()) {
                double growth = Math.Abs(coordinate * 0.0001);
                if(growth > maxValue) {
                  maxValue = growth;
                }
              }
              return boundingBoxForVoxel.GrowBoundsBy(maxValue);
            }

            void CreateVoxelStructure() {
              SetUpVoxelIndices();
            }

            /// <summary>
            /// Builds one indexer per axis. The bin count is the extent divided by the 2 m length
            /// in box units, rounded and at least 1; a 9 m extent gives 4.5, which Math.Round's
            /// default to-even rounding makes 4 bins of 2.25 m, and a 0.8 m extent gives 1 bin.
            /// </summary>
            void SetUpVoxelIndices() {
              Vector3D range = Point3D.Subtract(mOriginalBox.Max, mOriginalBox.Min);
              if(CONTRACTS.ON) {
                Vector3D l111 = new Vector3D(1, 1, 1);
                // Sanity check only: the extents summed over the three axes must not be negative
                // beyond tolerance.
                CONTRACTS.Assert(Vector3D.DotProduct(range, l111) > -1 * Constants.FloatingPointTolerance, "must be positive");
              }
            
              double[] min = mOriginalBox.Min.GetArrayOfValues();
              double[] max = mOriginalBox.Max.GetArrayOfValues();
              double[] rangeValues = range.GetArrayOfValues();
            
              double defaultLengthOfVoxelSizeInBoxUnits = sDefaultLengthOfVoxelSize.GetValueIn(mBoxUnits);
              for(int i = 0; i < 3; i++) {
                double numberOfBins = Math.Round(rangeValues[i] / defaultLengthOfVoxelSizeInBoxUnits);
                if(numberOfBins < 1) {
                  numberOfBins = 1;
                }
                // Bin counts come from box units, but the indexer's start and end are converted to
                // point units so incoming points can be binned without conversion.
                mAxisIndexers[i] = new AxisIndexer(ConvertFromBoxUnitToPointUnit(min[i]), ConvertFromBoxUnitToPointUnit(max[i]), (int)numberOfBins);
              }
            }

            /// <summary>
            /// Wraps the value as a length in box units and reads it back in the incoming points'
            /// units.
            /// </summary>
            double ConvertFromBoxUnitToPointUnit(double iValueInBoxUnit) {
              Length l = new Length(iValueInBoxUnit, mBoxUnits);
              return l.GetValueIn(mIncomingPointUnits);
            }

            /// <summary>
            /// Flushes every existing cell; cells with nothing in memory write nothing.
            /// </summary>
            public void FlushAllVoxelsToDisk() {
              foreach(var voxel in GatherAllVoxels()) {
                voxel.Flush();
              }
            }

            /// <summary>
            /// Flattens the three dictionary levels into one list of cells, in dictionary
            /// enumeration order.
            /// </summary>
            List<Voxel> GatherAllVoxels() {
              List<Voxel> voxelsInList = new List<Voxel>();
              foreach(KeyValuePair<int, Dictionary<int, Dictionary<int, Voxel>>> voxelDim in mVoxels) {
                foreach(KeyValuePair<int, Dictionary<int, Voxel>> voxelDim2 in voxelDim.Value) {
                  foreach(KeyValuePair<int, Voxel> voxelDim3 in voxelDim2.Value) {
                    voxelsInList.Add(voxelDim3.Value);
                  }
                }
              }
              return voxelsInList;
            }

            /// <summary>
            /// Points outside the grid are reported in TryFindIndices and dropped; only stored
            /// points count toward the periodic check, which then resets its counter.
            /// </summary>
            public void Store(ref Point3D location, ref Color color, ref Vector3D vector3D) {

              int[] voxelIndices = TryFindIndices(location);
              if(voxelIndices != null) {
                CreateVoxelIfNotThere(voxelIndices);

                Store(voxelIndices, ref location, ref color, ref vector3D);

                mPointsProcessedSinceLastFlush++;
                mTotalPointsProcessed++;
                if(mPointsProcessedSinceLastFlush >= MAXIMUM_NUMBER_OF_POINTS_TO_PROCESS_BEFORE_FLUSHING) {
                  CheckAllVoxelsForNeedToFlush();
                  mPointsProcessedSinceLastFlush = 0;
                }
              }
            }

            /// <summary>
            /// Two phases. First each cell at or above 1,000,000 buffered points is flushed and the
            /// remaining in-memory points are summed. If that sum still exceeds 20,000,000, cells
            /// are grouped by their in-memory count and flushed largest first until the flushed
            /// total exceeds the excess.
            /// </summary>
            void CheckAllVoxelsForNeedToFlush() {
              List<Voxel> voxelsInList = GatherAllVoxels();

              int numberOfPointsInMemory = 0;
              foreach(var voxel in voxelsInList) {
                int pointsLeftInMemory;
                voxel.FlushIfHasMorePointsThan(MAXIMUM_NUMBER_OF_POINTS_A_VOXEL_CAN_HAVE_BEFORE_FLUSHING, out pointsLeftInMemory);
                numberOfPointsInMemory += pointsLeftInMemory;
              }

              if(numberOfPointsInMemory > MAXIMUM_NUMBER_OF_POINTS_ALLOWED_IN_MEMORY) {
                // Example: 21,500,000 still in memory gives an excess of 1,500,000; flushing cells
                // of 900,000 and then 700,000 reaches 1,600,000, which is greater, so the loop
                // stops there.
                int tooManyPoints = numberOfPointsInMemory - MAXIMUM_NUMBER_OF_POINTS_ALLOWED_IN_MEMORY;
                int numberOfPointsInNewMemory = 0;

                // Groups cells by in-memory count so cells with equal counts are flushed together
                // in one key step.
                var colNumOfPoints_toVoxel = new Dictionary<int, List<Voxel>>();
                foreach(Voxel voxel in voxelsInList) {
                  int numberOfPoints = voxel.GetNumberOfPointsInMemory();
                  if(colNumOfPoints_toVoxel.ContainsKey(numberOfPoints) == false) {
                    colNumOfPoints_toVoxel.Add(numberOfPoints, new List<Voxel> { voxel });
                  } else {
                    colNumOfPoints_toVoxel[numberOfPoints].Add(voxel);
                  }
                }
                List<int> sortedColNumOfPoints = colNumOfPoints_toVoxel.Keys.ToList();
                sortedColNumOfPoints.Sort();

                if(CONTRACTS.ON) {
                  if(sortedColNumOfPoints.Count > 1) {
                    CONTRACTS.Assert(sortedColNumOfPoints.First() <= sortedColNumOfPoints.Last(), "must be ascending");
                  }
                }
                // Walks the sorted counts from the largest down; the inner break leaves one group
                // early and the outer break ends the walk once enough points were flushed.
                for(int i = sortedColNumOfPoints.Count - 1; i >= 0; i--) {
                  int key = sortedColNumOfPoints[i];
                  List<Voxel> voxelationsWithThatNumOfPoints = colNumOfPoints_toVoxel[key];
                  foreach(var voxel in voxelationsWithThatNumOfPoints) {
                    CONTRACTS.Assert(voxel.GetNumberOfPointsInMemory() == key, "must be same");
                    voxel.Flush();
                    CONTRACTS.Assert(voxel.GetNumberOfPointsInMemory() == 0, "must be empty");

                    numberOfPointsInNewMemory += key;
                    if(numberOfPointsInNewMemory > tooManyPoints) {
                      break;
                    }
                  }
                  if(numberOfPointsInNewMemory > tooManyPoints) {
                    break;
                  }
                }

                if(CONTRACTS.ON) {
                  int test = 0;
                  foreach(var voxel in voxelsInList) {
                    test += voxel.GetNumberOfPointsInMemory();
                  }
                  CONTRACTS.Assert(test < MAXIMUM_NUMBER_OF_POINTS_ALLOWED_IN_MEMORY, "must have reduced");
                }
              }
            }

            /// <summary>
            /// Expects the three dictionary levels to exist already, which CreateVoxelIfNotThere
            /// guarantees when called first.
            /// </summary>
            void Store(int[] voxelIndices, ref Point3D location, ref Color color, ref Vector3D vector3D) {
              mVoxels[voxelIndices[0]][voxelIndices[1]][voxelIndices[2]].Add(ref location, ref color, ref vector3D);
            }

            /// <summary>
            /// Creates missing levels in x, y, z order; each step indexes into the level made by
            /// the one before, so the order cannot change. A new cell gets its box and an
            /// identifier of zero-padded indices, e.g. indices 3, 12, 0 give "0003_0012_0000_".
            /// </summary>
            void CreateVoxelIfNotThere(int[] voxelIndices) {
              for(int i = 0; i < 3; i++) {
                int indexToCreateIfNotThere = voxelIndices[i];

                switch(i) {
                  case 0:
                    if(mVoxels.ContainsKey(indexToCreateIfNotThere) == false) {
                      mVoxels[indexToCreateIfNotThere] = new Dictionary<int, Dictionary<int, Voxel>>();
                    }
                    break;
                  case 1:
                    if(mVoxels[voxelIndices[0]].ContainsKey(indexToCreateIfNotThere) == false) {
                      mVoxels[voxelIndices[0]][indexToCreateIfNotThere] = new Dictionary<int, Voxel>();
                    }

                    break;
                  case 2:
                    if(mVoxels[voxelIndices[0]][voxelIndices[1]].ContainsKey(indexToCreateIfNotThere) == false) {
                      BoundingBox boundingBoxForVoxel = GetBoundingBoxFor(voxelIndices);
                      string Identifier = string.Empty;
                      for(int j = 0; j < 3; j++) {
                        Identifier += voxelIndices[j].ToString("D4") + "_";
                      }

                      mVoxels[voxelIndices[0]][voxelIndices[1]][indexToCreateIfNotThere] = new Voxel(Identifier, boundingBoxForVoxel, mFilenameTemplate);
                    }
                    break;
                }
              }
            }

            /// <summary>
            /// The cell box spans bottom to top of each axis bin, in point units since the indexers
            /// were built in those units.
            /// </summary>
            BoundingBox GetBoundingBoxFor(int[] voxelIndices) {
              double[] bottom = new double[3];
              double[] top = new double[3];
              for(int i = 0; i < 3; i++) {
                bottom[i] = mAxisIndexers[i].GetBottomOfBin(voxelIndices[i]);
                top[i] = mAxisIndexers[i].GetTopOfBin(voxelIndices[i]);
              }

              Point3D p1 = new Point3D(bottom[0], bottom[1], bottom[2]);
              Point3D p2 = new Point3D(top[0], top[1], top[2]);
              return new BoundingBox(p1, p2);
            }

            /// <summary>
            /// Bins each coordinate in turn; on the first axis outside the grid the point is
            /// counted once and reported to the shared error manager with the grid box, and null
            /// tells the caller to drop it.
            /// </summary>
            int[] TryFindIndices(Point3D point3D) {
              PointsOutsideBoundingBox.ErrorManager.I em = PointsOutsideBoundingBox.ErrorManager.GetSingleton();    
              double[] locationToFind = point3D.GetArrayOfValues();
              int[] toReturn = new int[3];
              for(int i = 0; i < 3; i++) {
                int? index = mAxisIndexers[i].TryGetIndexOf(locationToFind[i]);
                if(index == null) {
                  em.IncreasePointsOutsideBoundingBoxCount();
                  
                  em.ReportError(PointsOutsideBoundingBox.Error.Create(point3D, mOriginalBox));

                  return null;
                }
                toReturn[i] = (int)index;
              }

              return toReturn;
            }

            /// <summary>
            /// Cells that never wrote a file return null and are left out, so this is only complete
            /// after FlushAllVoxelsToDisk.
            /// </summary>
            public IList<VoxelDefinition> GetListOfVoxelDefinitions() {
              List<Voxel> allVoxels = GatherAllVoxels();
              List<VoxelDefinition> voxelDefinitions = new List<VoxelDefinition>();
              foreach(var voxel in allVoxels) {
                VoxelDefinition voxelDefinition = voxel.CreateVoxelDefinition();
                if(voxelDefinition != null) {
                  voxelDefinitions.Add(voxelDefinition);
                }
              }  
              return voxelDefinitions;
            }
          }

          /// <summary>
          /// One grid cell: buffers points in memory and writes them to successive batch files
          /// whose names it remembers for its definition.
          /// </summary>
          class Voxel {
            BoundingBox mBoundingBoxForVoxel;
            VoxelFilenameTemplate mFileNameTemplate;
            readonly string mIdentifier;
            /// <summary>
            /// Batch number inserted in each file name; it advances after each written file, giving
            /// 0, 1, 2 for a cell flushed three times.
            /// </summary>
            int mBatchCounter;

            PointNodeCollection.I mCollection = PointNodeCollection.CreateEmpty();
            List<string> mFilenamesWrittenTo = new List<string>();
            /// <summary>
            /// Total points ever added to this cell, including those already written; unlike
            /// mCollection it is never reset, which is why the equality check in Add holds only
            /// before the first flush.
            /// </summary>
            int mNumberOfPointsInVoxel;

            public Voxel(string Identifier, BoundingBox boundingBoxForVoxel, VoxelFilenameTemplate iFileNameTemplate) {
              mBoundingBoxForVoxel = boundingBoxForVoxel;
              mIdentifier = Identifier;
              mFileNameTemplate = iFileNameTemplate;
            }

            internal void Add(ref Point3D location, ref Color color, ref Vector3D vector3D) {
              CONTRACTS.Assert(mBoundingBoxForVoxel.Contains(location), "must be in box");

              ++mNumberOfPointsInVoxel;
              mCollection.Add(ref location, ref color, ref vector3D);

              if(CONTRACTS.ON) {
                if(mFilenamesWrittenTo.Count == 0) {
                  CONTRACTS.Assert(mNumberOfPointsInVoxel == mCollection.GetSize(), "must be same");
                }
              }
            }

            /// <summary>
            /// The definition pairs the cell box with every file written and the total point count;
            /// null when nothing has been written yet.
            /// </summary>
            internal VoxelDefinition CreateVoxelDefinition() {
              if(mFilenamesWrittenTo.Count > 0) {
                return VoxelDefinition.Create(mBoundingBoxForVoxel, mFilenamesWrittenTo, mNumberOfPointsInVoxel);
              }
              return null;
            }

            /// <summary>
            /// Empty buffers are skipped, so no empty file is made. If no name can be built, the
            /// points stay in memory and the batch number does not advance.
            /// </summary>
            internal void Flush() {
              if(mCollection.GetSize() > 0) {
                string fileName;
                if(mFileNameTemplate.TryGetFilename(mIdentifier, mBatchCounter.ToString(), out fileName)) {
                  mFilenamesWrittenTo.Add(fileName);
                  string pathToFileNameToWrite = Path.Combine(mFileNameTemplate.GetPath(), fileName);
                  PointNodeCollection.WriteToFile(mCollection, pathToFileNameToWrite);

                  mCollection = PointNodeCollection.CreateEmpty();
                  mBatchCounter++;
                } else {
                  CONTRACTS.Fail("filename was not valid");
                }
              }
            }

            /// <summary>
            /// The threshold is inclusive: a cell with exactly the limit is flushed. The out value
            /// is what remains buffered afterwards, 0 after a successful flush.
            /// </summary>
            public void FlushIfHasMorePointsThan(int iMaxNumberOfPointInMemory, out int oPointsLeftInMemory) {
              if(GetNumberOfPointsInMemory() >= iMaxNumberOfPointInMemory) {
                Flush();
              }
              oPointsLeftInMemory = GetNumberOfPointsInMemory();
            }

            internal int GetNumberOfPointsInMemory() {
              return mCollection.GetSize();
            }
          }

          /// <summary>
          /// Maps one coordinate axis onto equal-width bins between a start and end value.
          /// </summary>
          class AxisIndexer {
            double mScaleStart;
            double mScaleEnd;

            int mNumberOfBins;

            double mBinWidth;

            public AxisIndexer(double scaleStart, double scaleEnd, int iNumberOfBins) {
              mScaleStart = scaleStart;
              mScaleEnd = scaleEnd;
              mNumberOfBins = iNumberOfBins;

              // Bin width in the same units as start and end; with start 0, end 9 and 4 bins it is
              // 2.25.
              mBinWidth = (mScaleEnd - mScaleStart) / mNumberOfBins;
            }

            /// <summary>
            /// Values outside start and end give null. Inside, the bin is the floor of the offset
            /// over the width, with results at or past the bin count pulled back to the last bin,
            /// so the end value itself lands in the last bin: 9 with width 2.25 gives 4, returned
            /// as 3.
            /// </summary>
            internal int? TryGetIndexOf(double iValueToBin) {
              int? toReturn = null;

              if(iValueToBin < mScaleStart) {
                toReturn = null;
              } else if(iValueToBin > mScaleEnd) {
                toReturn = null;
              } else {
                int tempToReturn = (int)Math.Floor((iValueToBin - mScaleStart) / mBinWidth);

                if(tempToReturn < 0) {
                  toReturn = 0;
                } else if(tempToReturn > mNumberOfBins) {
                  toReturn = mNumberOfBins - 1;
                } else if(tempToReturn == mNumberOfBins) {
                  toReturn = tempToReturn - 1;
                } else {
                  toReturn = tempToReturn;
                }
              }
              return toReturn;
            }

            /// <summary>
            /// Bottom edge of bin iIndex; valid indices run from 0 to the bin count minus one.
            /// </summary>
            internal double GetBottomOfBin(int iIndex) {
              CONTRACTS.Assert(iIndex >= 0, "must be positive");
              CONTRACTS.Assert(iIndex < mNumberOfBins, "must be within range");
              return mScaleStart + mBinWidth * iIndex;
            }

            internal double GetTopOfBin(int iIndex) {
              return GetBottomOfBin(iIndex) + mBinWidth;
            }
          }

          /// <summary>
          /// Builds per-cell batch file names from the definition file name and knows the output
          /// folder they go in.
          /// </summary>
          public class VoxelFilenameTemplate {
            string mFilenameToWriteTo;
            string mOutPutPath;
            const string VOXELID_MACRO = "$VoxelID$";
            const string BATCHID_MACRO = "$BatchID$";

            /// <summary>
            /// Strips a trailing ".c3VoxDef" from the given name, then appends the cell and batch
            /// macros and the ".c3dvox" extension, so "scan.c3VoxDef" becomes
            /// "scan$VoxelID$_$BatchID$.c3dvox".
            /// </summary>
            public VoxelFilenameTemplate(string iOutPutPath, string iFilenameToGenerateNamesFrom) {
              string tempFileName = null;
              if(iFilenameToGenerateNamesFrom.EndsWith(".c3VoxDef")) {
                int idx = iFilenameToGenerateNamesFrom.LastIndexOf(".c3VoxDef");
                tempFileName = iFilenameToGenerateNamesFrom.Remove(idx);
              } else {
                tempFileName = iFilenameToGenerateNamesFrom;
              }

              tempFileName += VOXELID_MACRO;
              tempFileName += "_";
              tempFileName += BATCHID_MACRO;
              tempFileName += ".c3dvox";

              mFilenameToWriteTo = tempFileName;
              mOutPutPath = iOutPutPath;
            }

            /// <summary>
            /// Replaces the cell macro first and the batch macro second; the out name is set only
            /// if both replacements succeed, and false from either leaves it null.
            /// </summary>
            internal bool TryGetFilename(string iVoxelID, string iBatchID, out string oFileToWriteTo) {
              CONTRACTS.Assert(mFilenameToWriteTo.Contains(VOXELID_MACRO), "must contain voxel id macro");
              CONTRACTS.Assert(mFilenameToWriteTo.Contains(BATCHID_MACRO), "must contain batch id macro");

              oFileToWriteTo = null;
              string filenameWithVoxelID;
              bool worked = FilenameWithMacros.TryReplaceMacro(mFilenameToWriteTo, VOXELID_MACRO, iVoxelID, out filenameWithVoxelID);
              if(worked) {
                string filename;
                worked = FilenameWithMacros.TryReplaceMacro(filenameWithVoxelID, BATCHID_MACRO, iBatchID, out filename);
                if(worked) {
                  oFileToWriteTo = filename;
                }
              }
              return worked;
            }

            internal string GetPath() {
              return mOutPutPath;
            }
          }
        }
      }
    }
  }
}

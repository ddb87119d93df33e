/*
 * Holds batches of points (locations, colors and normals) behind interface I, where PImpl forwards
 * every call to a BaseImpl it can swap out. Create wraps one managed batch in a read-only
 * ManagedFin, whose locations are converted to output units and transformed once, when it is
 * built, while colors and normals are read from the managed batch on each call. The first Add on a
 * read-only collection copies its current contents into a new Addable, which keeps three growable
 * lists, and swaps it in, so appending works from then on. CreateEmpty starts with an Addable.
 * WriteToFile hands the three lists to PointsWriter.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;
using SelriLia;
using ValneZa;
using ManagedPointsLoader;

namespace PointsLoader
{
    public static class PointNodeCollection
    {
        /// <summary>
        /// Read-only view of a collection. In an Addable the three lists always have the same
        /// length, one entry per point, so index i refers to the same point in each.
        /// </summary>
        public interface IRO
        {
            IList<Point3D> GetLocations();
            IList<Color> GetColors();
            IList<Vector3D> GetNormals();
            int GetSize();
        }

        public interface I : IRO
        {
            /// <summary>
            /// Appends one point. The arguments are structs passed by ref; Addable stores copies of
            /// them in its lists.
            /// </summary>
            void Add(ref Point3D location, ref Color color, ref Vector3D vector3D);
            /// <summary>
            /// Appends every entry of another collection's three lists; a null collection adds
            /// nothing.
            /// </summary>
            void Add(I filteredCollection);
        }


        /// <summary>
        /// Keeps the public object the same while its storage changes from read-only to addable
        /// underneath it.
        /// </summary>
        private class PImpl : I, IRO
        {
            /// <summary>
            /// Starts as whatever Create or CreateEmpty passed in, and is replaced at most once, by
            /// the first Add on a read-only impl.
            /// </summary>
            private BaseImpl mImpl;

            public PImpl(BaseImpl iImpl)
            {
                mImpl = iImpl;
            }

            public void Add(I filteredCollection)
            {
                if(!mImpl.CanBeAddedTo())
                {
                    SwapImplForAnAddableImpl();
                }

                mImpl.Add(filteredCollection);
            }

            /// <summary>
            /// Order matters: newImpl.Add(this) runs while mImpl is still the old impl, so the copy
            /// reads the old points. Assigning mImpl first would make it read the new, empty lists,
            /// and the old contents would be lost.
            /// </summary>
            private void SwapImplForAnAddableImpl()
            {
                BaseImpl newImpl = CreateAddableCollectionBase();

                newImpl.Add(this);
                mImpl = newImpl;
            }

            public void Add(ref Point3D location, ref Color color, ref Vector3D vector3D)
            {
                if (!mImpl.CanBeAddedTo())
                {
                    SwapImplForAnAddableImpl();
                }

                mImpl.Add(ref location, ref color, ref vector3D);
            }

            public IList<Color> GetColors()
            {
                return mImpl.GetColors();
            }

            public IList<Point3D> GetLocations()
            {
                return mImpl.GetLocations();
            }

            public IList<Vector3D> GetNormals()
            {
                return mImpl.GetNormals();
            }

            public int GetSize()
            {
                return mImpl.GetSize();
            }
        }


        /// <summary>
        /// Template base: the public methods only forward to the v-methods, and both Add overloads
        /// run them only when mCanBeAddedTo is set, calling CONTRACTS.Fail otherwise. PImpl checks
        /// CanBeAddedTo before adding, so that Fail branch is not reached through PImpl.
        /// </summary>
        private abstract class BaseImpl 
        {
            /// <summary>
            /// Fixed in the constructor; each subclass passes its own constant.
            /// </summary>
            private bool mCanBeAddedTo;

            protected abstract int vGetSize();
            protected abstract IList<Vector3D> vGetNormals();
            protected abstract IList<Point3D> vGetLocations();
            protected abstract IList<Color> vGetColors();

            protected abstract void vAdd(ref Point3D location, ref Color color, ref Vector3D vector3D);

            protected abstract void vAdd(I filteredCollection);

            public BaseImpl(bool iCanBeAddedTo)
            {
                mCanBeAddedTo = iCanBeAddedTo;
            }

            public void Add(I filteredCollection)
            {
                if(mCanBeAddedTo)
                {
                    vAdd(filteredCollection);
                }
                else
                {
                    CONTRACTS.Fail("can't add to this!");
                }
            }

            public void Add(ref Point3D location, ref Color color, ref Vector3D vector3D)
            {
                if (mCanBeAddedTo)
                {
                    vAdd(ref location, ref color, ref vector3D);
                }
                else
                {
                    CONTRACTS.Fail("can't add to this!");
                }
            }

            public IList<Color> GetColors()
            {
                return vGetColors();
            }

            public IList<Point3D> GetLocations()
            {
                return vGetLocations();
            }

            public IList<Vector3D> GetNormals()
            {
                return vGetNormals();
            }

            public int GetSize()
            {
                return vGetSize();
            }

            internal bool CanBeAddedTo()
            {
                return mCanBeAddedTo;
            }
        }

        /// <summary>
        /// Read-only view over one managed batch.
        /// </summary>
        private class ManagedFin : BaseImpl
        {
            /// <summary>
            /// Kept so that colors and normals can be read from it on each call, without being
            /// copied or transformed.
            /// </summary>
            private ManagedPointNodeCollection mManagedPointCollection;
            /// <summary>
            /// Locations already in output units and moved by the transform; computed once in the
            /// constructor.
            /// </summary>
            private IList<Point3D> mPointLocations;
            private const bool CANBEADDEDTO = false;

            public ManagedFin(
                ManagedPointNodeCollection iManagedPointCollection,
                Matrix3D iTransform,
                Units iInputUnits,
                Units iOutputUnits) : base(CANBEADDEDTO)
            {
                mManagedPointCollection = iManagedPointCollection;

                // Done eagerly, so GetLocations and GetSize don't redo the conversion for each
                // call.
                mPointLocations = TransformToVerityFrameAndUnits(
                    iTransform, 
                    iInputUnits,
                    iOutputUnits);
            }

            protected override IList<Color> vGetColors()
            {
                return mManagedPointCollection.GetColors();
            }

            protected override IList<Point3D> vGetLocations()
            {
                return mPointLocations;
            }

            protected override IList<Vector3D> vGetNormals()
            {
                return mManagedPointCollection.GetNormals();
            }

            /// <summary>
            /// Each point is first converted from input to output units with GetValueIn and only
            /// then multiplied by the matrix, so any translation in the matrix is read in output
            /// units.
            /// </summary>
            private IList<Point3D> TransformToVerityFrameAndUnits(
                Matrix3D iTransform,
                Units iInputUnits,
                Units iOutputUnits)
            {
                IList<Point3D> transformedLocations = new List<Point3D>();

                IList<Point3D> locations = mManagedPointCollection.GetLocations();

                // A null location list stays null rather than becoming empty; WriteToFile relies
                // on this to skip writing.
                if (locations == null)
                {
                    transformedLocations = null;
                }
                else
                {
                    foreach (Point3D pointFileLoc in locations)
                    {
                        Point3D convertedLocation = pointFileLoc.GetValueIn(iOutputUnits, null, iInputUnits);

                        transformedLocations.Add(iTransform.Transform(convertedLocation));
                    }
                }

                return transformedLocations;
            }

            protected override int vGetSize()
            {
                return mPointLocations.Count;
            }

            /// <summary>
            /// Reached only if a caller bypasses PImpl, because PImpl swaps to an Addable before
            /// adding.
            /// </summary>
            protected override void vAdd(ref Point3D location, ref Color color, ref Vector3D vector3D)
            {
                CONTRACTS.Fail("should not be here");
            }

            protected override void vAdd(I filteredCollection)
            {
                CONTRACTS.Fail("should not be here");
            }
        }


        /// <summary>
        /// Owns its three lists and grows them in step, one entry per list for each point added.
        /// </summary>
        private class Addable : BaseImpl
        {
            private const bool CANBEADDEDTO = true;

            private List<Point3D> mLocations = new List<Point3D>();
            private List<Color> mColors = new List<Color>();
            private List<Vector3D> mNormals = new List<Vector3D>();

            public Addable()
                : base(CANBEADDEDTO)
            {

            }

            /// <summary>
            /// Appends the other collection's lists in the same order, which keeps the three lists
            /// aligned if the source lists are aligned.
            /// </summary>
            protected override void vAdd(I filteredCollection)
            {
                if(filteredCollection != null)
                {
                    mLocations.AddRange(filteredCollection.GetLocations());
                    mColors.AddRange(filteredCollection.GetColors());
                    mNormals.AddRange(filteredCollection.GetNormals());
                }
            }

            protected override void vAdd(ref Point3D location, ref Color color, ref Vector3D vector3D)
            {
                mLocations.Add(location);
                mColors.Add(color);
                mNormals.Add(vector3D);
            }

            protected override IList<Color> vGetColors()
            {
                return mColors;
            }

            protected override IList<Point3D> vGetLocations()
            {
                return mLocations;
            }

            protected override IList<Vector3D> vGetNormals()
            {
                return mNormals;
            }

            /// <summary>
            /// The location count stands for the point count, since all three lists grow together.
            /// </summary>
            protected override int vGetSize()
            {
                return mLocations.Count;
            }
        }

        /// <summary>
        /// Wraps one managed batch; the unit conversion and the transform run here, inside the
        /// ManagedFin constructor.
        /// </summary>
        public static I Create(
            ManagedPointNodeCollection iManagedPointCollection, 
            Matrix3D iTransform,
            Units iInputUnits,
            Units iOutputUnits)
        {
            return new PImpl(
                new ManagedFin(
                    iManagedPointCollection, iTransform, iInputUnits, iOutputUnits));
        }

        /// <summary>
        /// Starts directly with an Addable, so the first Add does not need a swap.
        /// </summary>
        internal static I CreateEmpty()
        {
            return new PImpl(CreateAddableCollectionBase());
        }

        private static BaseImpl CreateAddableCollectionBase()
        {
            return new Addable();
        }


        /// <summary>
        /// Writes locations, colors and normals to the file through PointsWriter. If the locations
        /// are null, nothing is written, and colors and normals are asserted to be null too.
        /// </summary>
        public static void WriteToFile(IRO iPointCollection, string filename)
        {
            IList<Point3D> locations = iPointCollection.GetLocations();
            IList<Color> colors = iPointCollection.GetColors();
            IList<Vector3D> normals = iPointCollection.GetNormals();

            if(locations != null)
            {
                ValneZa.PointsLoader.PointsWriter.WritePoints(
                    filename, locations, colors, normals, null);
            }
            else
            {
                CONTRACTS.Assert(colors == null, "must also be null");
                CONTRACTS.Assert(normals == null, "must also be null");
            }
        }
    }
}

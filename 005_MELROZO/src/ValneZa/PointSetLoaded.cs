using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>Points read from a scan: locations with their colours and (optional) normals.</summary>
    public partial class PointSetLoaded
    {
        private readonly List<Point3D> mLocations;
        private readonly List<Color> mColors;
        private readonly List<Vector3D?> mNormals;

        private PointSetLoaded(List<Point3D> iLocations, List<Color> iColors, List<Vector3D?> iNormals, BoundingBox iBoundingBox)
        {
            mLocations = iLocations;
            mColors = iColors;
            mNormals = iNormals;
            BoundingBox = iBoundingBox;
        }

        /// <summary>The box the points were read in.</summary>
        public BoundingBox BoundingBox { get; }

        public IList<Point3D> GetLocations()
        {
            return mLocations;
        }

        /// <summary>Collects points; each is moved by the transformation matrix as it is added.</summary>
        public class Builder
        {
            private readonly BoundingBox mBoundingBox;
            private readonly List<Point3D> mLocations = new List<Point3D>();
            private readonly List<Color> mColors = new List<Color>();
            private readonly List<Vector3D?> mNormals = new List<Vector3D?>();
            private Matrix3D mTransformation = Matrix3D.Identity;

            public Builder(BoundingBox iBoundingBox)
            {
                mBoundingBox = iBoundingBox;
            }

            public void SetTransformationMatrix(Matrix3D iTransformation)
            {
                mTransformation = iTransformation;
            }

            public void AddPoint(Point3D iLocation, Color iColor, Vector3D? iNormal)
            {
                mLocations.Add(mTransformation.Transform(iLocation));
                mColors.Add(iColor);
                mNormals.Add(iNormal.HasValue ? mTransformation.Transform(iNormal.Value) : (Vector3D?)null);
            }

            public PointSetLoaded Create()
            {
                return new PointSetLoaded(mLocations, mColors, mNormals, mBoundingBox);
            }
        }

        /// <summary>Hands out loaded points batch by batch.</summary>
        public static partial class Iterator
        {
            public interface IRO
            {
                /// <summary>The next batch of points; null when there are no more.</summary>
                PointSetLoaded TryGetNext();
            }

            /// <summary>One batch: the whole point set.</summary>
            public static IRO CreateSimple(PointSetLoaded iPointSet)
            {
                return new Simple(iPointSet);
            }

            private class Simple : IRO
            {
                private PointSetLoaded mPointSet;

                public Simple(PointSetLoaded iPointSet)
                {
                    mPointSet = iPointSet;
                }

                public PointSetLoaded TryGetNext()
                {
                    PointSetLoaded next = mPointSet;
                    mPointSet = null;
                    return next;
                }
            }

            /// <summary>The most points asked of a source at once.</summary>
            private const int BATCH_SIZE = 100000;

            /// <summary>
            /// The points a source appends to (empty) lists, at most BATCH_SIZE per batch, placed by the
            /// transform, in the bounds; the start runs before the first batch.
            /// </summary>
            internal class Batches : IRO
            {
                private readonly BoundingBox mBounds;
                private readonly Matrix3D mTransform;
                private readonly Action<int, List<Point3D>, List<Color>, List<Vector3D>> mGetData;
                private Action mStart;

                public Batches(BoundingBox iBounds, Matrix3D iTransform, Action iStart, Action<int, List<Point3D>, List<Color>, List<Vector3D>> iGetData)
                {
                    mBounds = iBounds;
                    mTransform = iTransform;
                    mStart = iStart;
                    mGetData = iGetData;
                }

                public PointSetLoaded TryGetNext()
                {
                    if (mStart != null)
                    {
                        mStart();
                        mStart = null;
                    }
                    var locations = new List<Point3D>();
                    var colors = new List<Color>();
                    var normals = new List<Vector3D>();
                    mGetData(BATCH_SIZE, locations, colors, normals);
                    if (locations.Count == 0)
                    {
                        return null;
                    }
                    var builder = new Builder(mBounds);
                    builder.SetTransformationMatrix(mTransform);
                    for (int i = 0; i < locations.Count; i++)
                    {
                        builder.AddPoint(locations[i], colors[i], normals[i]);
                    }
                    return builder.Create();
                }
            }
        }
    }
}

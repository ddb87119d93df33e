using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    public partial class PointSetLoaded
    {
        public static partial class Iterator
        {
            /// <summary>
            /// The points of a box query in batches, from the first: each batch placed by the manager's point
            /// transform, in the box's bounds.
            /// </summary>
            public static IRO CreateInputMethod(PointSetManager.I iManager)
            {
                var bounds = new BoundingBox(new List<Point3D>(MELROZOMath.GetCornersOfBoxInFrame(iManager.Box, Matrix3D.Identity)));
                return new Batches(bounds, iManager.PointTransform, iManager.Reset,
                                   (maxNumberOfPoints, locations, colors, normals) => iManager.GetDataWithinBox(maxNumberOfPoints, locations, colors, new List<float>(), normals));
            }

            /// <summary>A source of the points inside a box, in the source's own frame.</summary>
            public static class PointSetManager
            {
                public interface IRO
                {
                    OrientedBoundingBox Box { get; }

                    /// <summary>Places the source's points in the host.</summary>
                    Matrix3D PointTransform { get; }
                }

                public interface I : IRO
                {
                    /// <summary>Appends the next points inside the box, at most iMaxNumberOfPoints.</summary>
                    void GetDataWithinBox(int iMaxNumberOfPoints, List<Point3D> locations, List<Color> colors, List<float> intensities, List<Vector3D> normals);

                    /// <summary>The next GetDataWithinBox starts again at the first point.</summary>
                    void Reset();
                }

                public abstract class Base : I
                {
                    protected Base(OrientedBoundingBox iBox, Matrix3D iPointTransform)
                    {
                        Box = iBox;
                        PointTransform = iPointTransform;
                    }

                    public OrientedBoundingBox Box { get; }

                    public Matrix3D PointTransform { get; }

                    public void GetDataWithinBox(int iMaxNumberOfPoints, List<Point3D> locations, List<Color> colors, List<float> intensities, List<Vector3D> normals)
                    {
                        vGetDataWithinBox(iMaxNumberOfPoints, locations, colors, intensities, normals);
                    }

                    public void Reset()
                    {
                        vReset();
                    }

                    protected abstract void vGetDataWithinBox(int maxNumberOfPoints, List<Point3D> locationsToFill, List<Color> colorsToFill, List<float> intensitiesToFill, List<Vector3D> normalsToFill);

                    protected abstract void vReset();
                }
            }
        }
    }
}
